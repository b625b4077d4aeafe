namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     результат
    /// </summary>
    public class GetKktSettingsResult
    {
        /// <summary>
        ///     Ключ
        /// </summary>
        public int Key { get; set; }

        /// <summary>
        ///     Значение
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        ///     Код ошибки
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        ///     Описание ошибки
        /// </summary>
        public string ErrorDescription { get; set; }
    }
}
