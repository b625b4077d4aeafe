namespace Fiscal.Data
{
    /// <summary>
    /// Currently reports only shift state; it is the payload of GetStatus.
    /// </summary>
    public class Status
    {
        public Status(bool sessionOpened)
        {
            SessionOpened = sessionOpened;
        }

        /// <summary>
        /// Является ли смена открытой
        /// </summary>
        public bool SessionOpened { get; }
    }
}
