namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Открытие денежного ящика
    /// </summary>
    public class OpenMoneyBox
    {
        /// <summary>
        ///     Тип операции – Открытие денежного ящика
        /// </summary>
        public string Type => "openCashDrawer";
    }
}
