namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Информация о денежном ящике
    /// </summary>
    public class GetMoneyBoxState
    {
        /// <summary>
        ///     Тип задания – Информация о денежном ящике
        /// </summary>
        public string Type => "getCashDrawerStatus";
    }
}
