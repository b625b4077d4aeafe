namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Продолжение печати документа
    /// </summary>
    public class ContinuePrint
    {
        /// <summary>
        ///     Тип операции – Продолжение печати документа
        /// </summary>
        public string Type => "continuePrint";
    }
}
