namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Информация о ККТ
    /// </summary>
    public class GetKktInfoResult
    {
        /// <summary>
        ///     Информация о кассе.
        /// </summary>
        public DeviceInfo DeviceInfo { get; set; }
    }
}
