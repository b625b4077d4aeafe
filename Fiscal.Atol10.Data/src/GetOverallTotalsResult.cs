namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Сводные итоги
    /// </summary>
    public class GetOverallTotalsResult
    {
        /// <summary>
        ///     Сводные итоги
        /// </summary>
        public OverallTotals OverallTotals { get; set; }
    }
}
