namespace Fiscal.Data
{
    /// <summary>
    /// Immutable apart from IsExcisable; all values are taken as given, with no check that NetPrice
    /// matches UnitPrice minus Discount.
    /// </summary>
    public sealed class ReceiptPosition
    {
        /// <summary>
        /// Arguments are stored unchanged. Null barcodes or strings are kept as null, and the array
        /// is kept by reference, so a caller who later changes it also changes this position.
        /// </summary>
        public ReceiptPosition(decimal quantity, decimal unitPrice, decimal netPrice, string name, decimal discount, TaxNumber taxNumber, string[] barcodes, string article, string markingCode, bool isExcisable, bool printBarcode, int productMeasureValue)
        {
            Quantity = quantity;
            UnitPrice = unitPrice;
            NetPrice = netPrice;
            Name = name;
            Discount = discount;
            TaxNumber = taxNumber;
            Barcodes = barcodes;
            Article = article;
            MarkingCode = markingCode;
            IsExcisable = isExcisable;
            PrintBarcode = printBarcode;
            ProductMeasureValue = productMeasureValue;
        }

        /// <summary>
        /// Количество
        /// </summary>
        public decimal Quantity { get; }

        /// <summary>
        /// NetPrice является ценой после применения скидки
        /// </summary>
        public decimal NetPrice { get; }

        /// <summary>
        /// UnitPrice является ценой без учета скидки
        /// </summary>
        public decimal UnitPrice { get; }

        /// <summary>
        /// Наименование продукта
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Its unit, sum or percent, is not recorded here; callers must agree on it with UnitPrice
        /// and NetPrice.
        /// </summary>
        public decimal Discount { get; }

        /// <summary>
        /// Номер налога
        /// </summary>
        public TaxNumber TaxNumber { get; }

        /// <summary>
        /// Штрих-коды
        /// </summary>
        public string[] Barcodes { get; }

        /// <summary>
        /// Код продукта (артикул)
        /// </summary>
        public string Article { get; }

        /// <summary>
        /// Код маркировки
        /// </summary>
        public string MarkingCode { get; }

        /// <summary>
        /// Является ли подакцизным?
        /// </summary>
        public bool IsExcisable { get; set; }

        /// <summary>
        /// Печатать штрихкод?
        /// </summary>
        public bool PrintBarcode { get; }

        /// <summary>
        /// Единица измерения
        /// </summary>
        public int ProductMeasureValue { get; }
    }
}
