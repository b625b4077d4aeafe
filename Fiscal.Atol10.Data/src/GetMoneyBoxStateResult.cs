namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Информация о денежном ящике
    /// </summary>
    public class GetMoneyBoxStateResult
    {
        /// <summary>
        ///     Наличность
        /// </summary>
        public Counters Counters { get; set; }

        /// <summary>
        ///     Состояние
        /// </summary>
        public CashDrawerStatus CashDrawerStatus { get; set; }
    }
}
