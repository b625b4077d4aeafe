using System.Collections.Generic;

namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Элемент чека
    /// </summary>
    public class CheckElement
    {
        #region  Блок текста

        /// <summary>
        ///     Тип элемента чека
        /// </summary>
        public CheckElementType Type { get; set; }

        /// <summary>
        ///     Выводимый текст (до 255 знаков)
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        ///     Способ выравнивания блока текста на чеке (влево, центр, вправо)
        /// </summary>
        public CheckElementAlignment Alignment { get; set; }

        /// <summary>
        ///     Режим печати текста: перенос/обрезка
        /// </summary>
        public CheckElementWrap Wrap { get; set; }

        /// <summary>
        ///     Шрифт (1 или 2)
        /// </summary>
        public int Font { get; set; }

        /// <summary>
        ///     Двойная ширина символа
        /// </summary>
        public bool DoubleWidth { get; set; }

        /// <summary>
        ///     Двойная высота символа
        /// </summary>
        public bool DoubleHeight { get; set; }

        #endregion

        #region  Блок штрихкода EAN13

        /// <summary>
        ///     Штриходое для печати
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        ///     Тип штрихкода
        /// </summary>
        public BarcodeType BarcodeType { get; set; }

        /// <summary>
        ///     Ширина точки: <para />
        ///     0 - минимальный размер для длины кода <para />
        ///     1 - 300% длины кода <para />
        ///     2 - 500% длины кода <para />
        ///     3 - 800% длины кода
        /// </summary>
        public int Scale { get; set; }

        /// <summary>
        ///     Высота в пикселах
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        ///     Флаг печати штриходда в текстовом виде под штрихкодом
        /// </summary>
        public bool PrintText { get; set; }

        #endregion

        #region  Блок печати горизонтальной линии

        #endregion

        #region  Блок печати наложений

        /// <summary>
        ///     Наложения для чтения невидимых штриходов
        /// </summary>
        public List<Overlay> Overlay { get; set; }

        #endregion

        #region  Блок печати регистрации

        /// <summary>
        ///     Название товара или услуги
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Цена за единицу
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        ///     Количество/вес
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        ///     Стоимость данной позиции с учетом количества/веса, скидок и наценок
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        ///     Скидка на позиции
        /// </summary>
        public decimal InfoDiscountAmount { get; set; }

        /// <summary>
        ///     Номер отдела
        /// </summary>
        public int Department { get; set; }

        /// <summary>
        ///     Единица измерения
        /// </summary>
        public string MeasurementUnit { get; set; }

        /// <summary>
        ///     Поштучное указание количества в чеке
        /// </summary>
        public bool Piece { get; set; }

        /// <summary>
        ///     – Тип оплаты (способ расчета)
        /// </summary>
        public PaymentMethod PaymentMethod { get; set; }

        /// <summary>
        ///     – Предмет оплаты
        /// </summary>
        public PaymentObject PaymentObject { get; set; }

        /// <summary>
        ///     – Код товара
        /// </summary>
        public ProductCode NomenclatureCode { get; set; }

        /// <summary>
        ///     – Код маркировки
        /// </summary>
        public MarkingCode MarkingCode { get; set; }

        /// <summary>
        ///     Ставка НДС
        /// </summary>
        public Tax Tax { get; set; }

        /// <summary>
        ///     Информация о поставщике
        /// </summary>
        public Supplier SupplierInfo { get; set; }

        /// <summary>
        ///     Дополнительный реквизит предмета расчета
        /// </summary>
        public string AdditionalAttribute { get; set; }

        /// <summary>
        ///     Печать дополнительного реквизита предмета расчета
        /// </summary>
        public bool AdditionalAttributePrint { get; set; }

        /// <summary>
        ///     Компонента суммы чека с НДС по тегу 1300 (сумма акцизов)
        /// </summary>
        public double ExciseSum { get; set; }

        /// <summary>
        ///     Код страны происхождения товара
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        ///     Номер таможенной декларации
        /// </summary>
        public string CustomsDeclaration { get; set; }

        #endregion

        #region  Блок печати картинки из хранилища

        /// <summary>
        ///     Номер печатаемой картинки
        /// </summary>
        public int PictureNumber { get; set; }

        #endregion
    }
}
