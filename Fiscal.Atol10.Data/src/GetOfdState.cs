namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние обмена с ОФД
    /// </summary>
    public class GetOfdState
    {
        /// <summary>
        ///     Тип задания – Состояние обмена с ОФД
        /// </summary>
        public string Type => "ofdExchangeStatus";
    }
}
