namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Информация о ККТ
    /// </summary>
    public class GetKktInfo
    {
        /// <summary>
        ///     Тип задания – Информация о ККТ
        /// </summary>
        public string Type => "getDeviceInfo";
    }
}
