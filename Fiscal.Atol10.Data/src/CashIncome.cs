using System;
using System.Collections.Generic;

namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Внесение наличных
    /// </summary>
    public class CashIncome
    {
        /// <summary>
        ///     Тип операции - Внесение
        /// </summary>
        public string Type => "cashIn";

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
