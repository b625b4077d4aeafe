namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние ККТ
    /// </summary>
    public class GetKktState
    {
        /// <summary>
        ///     Тип задания – Состояние ККТ
        /// </summary>
        public string Type => "getDeviceStatus";
    }
}
