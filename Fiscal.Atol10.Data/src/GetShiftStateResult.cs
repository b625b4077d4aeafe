namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние смены.
    /// </summary>
    public class GetShiftStateResult
    {
        /// <summary>
        ///     Состояние смены.
        /// </summary>
        public ShiftStatus ShiftStatus { get; set; }
    }
}
