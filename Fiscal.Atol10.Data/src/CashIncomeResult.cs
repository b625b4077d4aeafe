namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Результат внесения наличных
    /// </summary>
    public class CashIncomeResult
    {
        /// <summary>
        ///     Сумма наличных
        /// </summary>
        public double CashSum { get; set; }
    }
}
