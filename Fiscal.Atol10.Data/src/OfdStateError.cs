namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Ошибка
    /// </summary>
    public class OfdStateError
    {
        /// <summary>
        ///     Код ошибки
        /// </summary>
        public long Code { get; set; }

        /// <summary>
        ///     Описание ошибки
        /// </summary>
        public string Description { get; set; }
    }
}
