namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние смены
    /// </summary>
    public class GetShiftState
    {
        /// <summary>
        ///     Тип задания – Состояние смены
        /// </summary>
        public string Type => "getShiftStatus";
    }
}
