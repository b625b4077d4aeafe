namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Параметры фискального документа
    /// </summary>
    public class FiscalParams
    {
        /// <summary>
        ///     Итоговая сумма чека
        /// </summary>
        public decimal Total { get; set; }

        /// <summary>
        ///     Номер ФД
        /// </summary>
        public int FiscalDocumentNumber { get; set; }

        /// <summary>
        ///     Фискальный признак документа – двухбуквенный код системы налогообложения + шестибуквенный код
        ///     фискального признака
        /// </summary>
        public string FiscalDocumentSign { get; set; }

        /// <summary>
        ///     Дата и время формирования документа
        /// </summary>
        public string FiscalDocumentDateTime { get; set; }

        /// <summary>
        ///     Номер смены
        /// </summary>
        public int ShiftNumber { get; set; }

        /// <summary>
        ///     Номер ФН
        /// </summary>
        public string FnNumber { get; set; }

        /// <summary>
        ///     Регистрационный номер
        /// </summary>
        public string RegistrationNumber { get; set; }

        /// <summary>
        ///     Количество чеков за смену
        /// </summary>
        public int ReceiptsCount { get; set; }

        /// <summary>
        ///     Адрес сайта ФНС
        /// </summary>
        public string FnsUrl { get; set; }
    }
}
