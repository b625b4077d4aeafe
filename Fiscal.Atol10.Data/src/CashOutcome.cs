using System;
using System.Collections.Generic;

namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Выемка наличных
    /// </summary>
    public class CashOutcome
    {
        /// <summary>
        ///     Тип операции - Выемка
        /// </summary>
        public string Type => "cashOut";

        /// <summary>
        ///     Оператор
        /// </summary>
        public Cashier Operator { get; set; }

        /// <summary>
        ///     Сумма
        /// </summary>
        public decimal CashSum { get; set; }

        /// <summary>
        ///     Функциональные блоки, печать на чековой ленте
        /// </summary>
        public List<CheckElement> PreItems { get; set; }

        /// <summary>
        ///     Функциональные блоки, печать на чековой ленте
        /// </summary>
        public List<CheckElement> PostItems { get; set; }
    }
}
