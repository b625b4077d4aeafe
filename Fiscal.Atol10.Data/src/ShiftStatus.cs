namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние смены.
    /// </summary>
    public class ShiftStatus
    {
        /// <summary>
        ///     Максимальное количество часов до признания смены просроченной
        /// </summary>
        public string ExpiredTime { get; set; }

        /// <summary>
        ///     Номер открытой смены. Если смена закрыта, параметр равен 0
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        ///     Состояние смены (открыта или закрыта)
        /// </summary>
        public Shift Status { get; set; }
    }
}
