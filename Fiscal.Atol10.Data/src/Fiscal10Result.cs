namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Результат выполнения
    /// </summary>
    public class Fiscal10Result
    {
        /// <summary>
        ///     Параметры фискального документа
        /// </summary>
        public FiscalParams FiscalParams { get; set; }

        /// <summary>
        ///     Предупреждения
        /// </summary>
        public FiscalWarnings Warnings { get; set; }
    }
}
