namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Сводные итоги
    /// </summary>
    public class GetOverallTotals
    {
        /// <summary>
        ///     Тип задания – Блок сводных итогов
        /// </summary>
        public string Type => "getOverallTotals";
    }
}
