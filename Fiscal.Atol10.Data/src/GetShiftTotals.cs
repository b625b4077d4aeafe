namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Итоги смены
    /// </summary>
    public class GetShiftTotals
    {
        /// <summary>
        ///     Тип задания – Итоги смены
        /// </summary>
        public string Type => "getShiftTotals";
    }
}
