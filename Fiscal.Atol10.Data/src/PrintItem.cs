namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Печатный элемент
    /// </summary>
    public class PrintItem
    {
        /// <summary>
        ///     Тип элемента
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        ///     Текст
        /// </summary>
        public string Text { get; set; }
    }
}
