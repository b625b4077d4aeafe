namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Регистрационные параметры ККТ
    /// </summary>
    public class GetKktRegistrationParams
    {
        /// <summary>
        ///     Тип задания – Регистрационные параметры ККТ
        /// </summary>
        public string Type => "getRegistrationInfo";
    }
}
