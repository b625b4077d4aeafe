namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние ККТ
    /// </summary>
    public class DeviceStatus
    {
        /// <summary>
        ///     Блокировка ККТ
        /// </summary>
        public bool Blocked { get; set; }

        /// <summary>
        ///     Крышка
        /// </summary>
        public bool CoverOpened { get; set; }

        /// <summary>
        ///     Текущее дата и время
        /// </summary>
        public string CurrentDateTime { get; set; }

        /// <summary>
        ///     Фискальный режим ККТ
        /// </summary>
        public bool Fiscal { get; set; }

        /// <summary>
        ///     Режим фискального накопителя
        /// </summary>
        public bool FnFiscal { get; set; }

        /// <summary>
        ///     Наличие ФН
        /// </summary>
        public bool FnPresent { get; set; }

        /// <summary>
        ///     Наличие бумаги
        /// </summary>
        public bool PaperPresent { get; set; }

        /// <summary>
        ///     Денежный ящик
        /// </summary>
        public bool CashDrawerOpened { get; set; }

        /// <summary>
        ///     Состояние смены
        /// </summary>
        public Shift Shift { get; set; }
    }
}
