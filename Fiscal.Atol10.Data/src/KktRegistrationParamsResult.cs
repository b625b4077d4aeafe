namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Регистрационные параметры ККТ
    /// </summary>
    public class KktRegistrationParamsResult
    {
        /// <summary>
        ///     Информация об организации.
        /// </summary>
        public OrganizationInfo Organization { get; set; }

        /// <summary>
        ///     Параметры ККТ.
        /// </summary>
        public KktParams Device { get; set; }

        /// <summary>
        ///     Параметры подключения к ОФД.
        /// </summary>
        public OfdParams Ofd { get; set; }
    }
}
