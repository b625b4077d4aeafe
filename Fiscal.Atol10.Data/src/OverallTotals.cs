namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Сводные итоги
    /// </summary>
    public class OverallTotals
    {
        /// <summary>
        ///     Чеки
        /// </summary>
        public OverallTotalsReceipts Receipts { get; set; }
    }

    /// <summary>
    ///     Чеки
    /// </summary>
    public class OverallTotalsReceipts
    {
        /// <summary>
        ///     Чеки покупки
        /// </summary>
        public OverallTotalsReceiptType Buy { get; set; }

        /// <summary>
        ///     Чеки возврата покупки
        /// </summary>
        public OverallTotalsReceiptType BuyReturn { get; set; }

        /// <summary>
        ///     Чеки продажи
        /// </summary>
        public OverallTotalsReceiptType Sell { get; set; }

        /// <summary>
        ///     Чеки возврата продажи
        /// </summary>
        public OverallTotalsReceiptType SellReturn { get; set; }
    }

    /// <summary>
    ///     Чеки
    /// </summary>
    public class OverallTotalsReceiptType
    {
        /// <summary>
        ///     Сумма по чекам в копейках
        /// </summary>
        public decimal Sum { get; set; }

        /// <summary>
        ///     Сводные итоги с типами расчетов
        /// </summary>
        public OverallTotalsPayment Payments { get; set; }
    }

    /// <summary>
    ///     Сводные итоги с типами расчетов
    /// </summary>
    public class OverallTotalsPayment
    {
        /// <summary>
        ///     Сумма расчетов наличными
        /// </summary>
        public decimal Cash { get; set; }

        /// <summary>
        ///     Сумма безналичных расчетов
        /// </summary>
        public decimal Electronically { get; set; }

        /// <summary>
        ///     Сумма расчетов третьим способом
        /// </summary>
        public decimal Credit { get; set; }

        /// <summary>
        ///     Сумма расчетов четвертым способом
        /// </summary>
        public decimal Prepaid { get; set; }

        /// <summary>
        ///     Сумма расчетов пятым способом
        /// </summary>
        public decimal Other { get; set; }
    }
}
