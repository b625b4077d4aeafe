namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Открытие смены
    /// </summary>
    public class OpenShift
    {
        /// <summary>
        ///     Тип операции – Открытие смены
        /// </summary>
        public string Type => "openShift";

        /// <summary>
        ///     Сформировать и отправить отчет об открытии смены в ОФД
        /// </summary>
        public bool Electronically { get; set; }
    }
}
