namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Наложение штрихкода
    /// </summary>
    public class Overlay
    {
        /// <summary>
        ///     Тип наложения
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        ///     Текст наложения
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        ///     Выравнивание
        /// </summary>
        public string Alignment { get; set; }
    }
}
