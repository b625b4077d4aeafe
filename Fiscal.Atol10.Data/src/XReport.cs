namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     X-отчет
    /// </summary>
    public class XReport
    {
        /// <summary>
        ///     Тип операции – X-отчет
        /// </summary>
        public string Type => "reportX";
    }
}
