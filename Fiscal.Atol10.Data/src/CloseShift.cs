using System.Collections.Generic;

namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Закрытие смены
    /// </summary>
    public class CloseShift
    {
        /// <summary>
        ///     Тип операции – Закрытие смены
        /// </summary>
        public string Type => "closeShift";

        /// <summary>
        ///     Оператор
        /// </summary>
        public Cashier Operator { get; set; }

        /// <summary>
        ///     Функциональные блоки, печать на чековой ленте
        /// </summary>
        public List<CheckElement> PreItems { get; set; }

        /// <summary>
        ///     Функциональные блоки, печать на чековой ленте
        /// </summary>
        public List<CheckElement> PostItems { get; set; }

        /// <summary>
        ///     Сформировать и отправить отчет о закрытии смены в ОФД
        /// </summary>
        public bool Electronically { get; set; }
    }
}
