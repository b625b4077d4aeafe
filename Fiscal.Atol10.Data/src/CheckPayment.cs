using System.Collections.Generic;

namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Расчет
    /// </summary>
    public class CheckPayment
    {
        /// <summary>
        ///     Тип расчета
        /// </summary>
        public CheckPaymentType Type { get; set; }

        /// <summary>
        ///     Сумма итога
        /// </summary>
        public decimal Sum { get; set; }

        /// <summary>
        ///     Составные блоки чека
        /// </summary>
        public List<PrintItem> PrintItems { get; set; }
    }
}
