namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние ККТ
    /// </summary>
    public class GetKktStateResult
    {
        /// <summary>
        ///     Состояние ККТ
        /// </summary>
        public DeviceStatus DeviceStatus { get; set; }
    }
}
