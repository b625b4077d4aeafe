namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние ящика
    /// </summary>
    public class CashDrawerStatus
    {
        /// <summary>
        ///     Открыт ли ящик
        /// </summary>
        public bool CashDrawerOpened { get; set; }
    }
}
