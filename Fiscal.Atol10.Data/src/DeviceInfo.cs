namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Информация о кассе.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        ///     Версия конфигурации
        /// </summary>
        public string ConfigurationVersion { get; set; }

        /// <summary>
        ///     Версия ФФД
        /// </summary>
        public string FfdVersion { get; set; }

        /// <summary>
        ///     Версия прошивки
        /// </summary>
        public int FirmwareVersion { get; set; }

        /// <summary>
        ///     Версия ФФД ФН
        /// </summary>
        public string FnFfdVersion { get; set; }

        /// <summary>
        ///     Модель
        /// </summary>
        public int Model { get; set; }

        /// <summary>
        ///     Название модели
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        ///     Длина строки с учетом межбуквенного интервала в символах
        /// </summary>
        public int ReceiptLineLength { get; set; }

        /// <summary>
        ///     Длина строки с учетом межбуквенного интервала в точках
        /// </summary>
        public int ReceiptLineLengthPix { get; set; }

        /// <summary>
        ///     Серийный номер ККТ
        /// </summary>
        public string Serial { get; set; }
    }
}
