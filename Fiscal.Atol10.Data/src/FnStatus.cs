namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние ФН
    /// </summary>
    public class FnStatus
    {
        /// <summary>
        ///     Номер последнего ФД
        /// </summary>
        public int FiscalDocumentNumber { get; set; }

        /// <summary>
        ///     Номер последнего фискального чека
        /// </summary>
        public int FiscalReceiptNumber { get; set; }

        /// <summary>
        ///     Предупреждения
        /// </summary>
        public FnStatusWarnings Warnings { get; set; }
    }

    /// <summary>
    ///     Предупреждения
    /// </summary>
    public class FnStatusWarnings
    {
        /// <summary>
        ///     Критическая ошибка
        /// </summary>
        public bool CriticalError { get; set; }

        /// <summary>
        ///     Переполнение памяти ФН
        /// </summary>
        public bool MemoryOverflow { get; set; }

        /// <summary>
        ///     Требуется замена ФН
        /// </summary>
        public bool NeedReplacement { get; set; }

        /// <summary>
        ///     Превышено время ожидания ответа ОФД
        /// </summary>
        public bool OfdTimeout { get; set; }

        /// <summary>
        ///     Исчерпан ресурс хранения
        /// </summary>
        public bool ResourceExhausted { get; set; }
    }
}
