namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Наличность
    /// </summary>
    public class Counters
    {
        /// <summary>
        ///     количество наличных денег в денежном ящике
        /// </summary>
        public decimal CashSum { get; set; }
    }
}
