namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Закрытие ФН. Закрывается текущий ФН. После закрытия ФН смена закрывается автоматически.
    ///     На следующей операции ФН либо регистрируется, либо открывается архив
    /// </summary>
    public class CloseFn
    {
        /// <summary>
        ///     Тип операции – Закрытие ФН
        /// </summary>
        public string Type => "closeArchive";

        /// <summary>
        ///     Оператор
        /// </summary>
        public Cashier Operator { get; set; }

        /// <summary>
        ///     Сформировать и отправить отчет о закрытии ФН в ОФД
        /// </summary>
        public bool Electronically { get; set; }
    }
}
