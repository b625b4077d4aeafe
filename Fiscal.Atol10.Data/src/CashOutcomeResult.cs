namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Результат выемки наличных
    /// </summary>
    public class CashOutcomeResult
    {
        /// <summary>
        ///     Сумма наличных
        /// </summary>
        public double CashSum { get; set; }
    }
}
