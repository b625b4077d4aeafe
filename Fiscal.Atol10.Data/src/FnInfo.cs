namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Информация о текущем состоянии ФН
    /// </summary>
    public class FnInfo
    {
        /// <summary>
        ///     Серийный номер
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        ///     Количество проведенных регистраций
        /// </summary>
        public int NumberOfRegistrations { get; set; }

        /// <summary>
        ///     Осталось перерегистраций
        /// </summary>
        public int RegistrationsRemaining { get; set; }

        /// <summary>
        ///     Дата окончания срока действия ФН
        /// </summary>
        public string ValidityDate { get; set; }

        /// <summary>
        ///     Версия ФФД ККЕ
        /// </summary>
        public string FfdVersion { get; set; }

        /// <summary>
        ///     Версия ФФД ФН
        /// </summary>
        public string FnFfdVersion { get; set; }

        /// <summary>
        ///     В состоянии готовности к фискализации
        /// </summary>
        public FnLivePhase LivePhase { get; set; }

        /// <summary>
        ///     Cостояние предупреждений ФН
        /// </summary>
        public FnInfoWarnings Warnings { get; set; }
    }

    /// <summary>
    ///     состояние предупреждений ФН
    /// </summary>
    public class FnInfoWarnings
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
