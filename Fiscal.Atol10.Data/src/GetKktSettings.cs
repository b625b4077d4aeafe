using System.Collections.Generic;

namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Настройки ККТ
    /// </summary>
    public class GetKktSettings
    {
        /// <summary>
        ///     Тип задания – Чтение настроек ККТ
        /// </summary>
        public string Type => "getDeviceParameters";

        /// <summary>
        ///     Ключи настроек для чтения
        /// </summary>
        public List<int> Keys { get; set; }
    }
}
