using System;

namespace Fiscal.Data
{
    /// <summary>
    /// Carries one payload per driver family; normally only the block for the active driver is
    /// filled and the others stay null.
    /// </summary>
    public sealed class ReceiptCorrectionData
    {
        /// <summary>
        /// Null propagation makes the whole sum null if Lanvarel is null, and any arithmetic or
        /// comparison with null yields null, which &lt;= 0 treats as false. So when only Atol is
        /// set the result is always false, and VikiPrint amounts are never checked. Example: with
        /// Lanvarel null the method reports not empty no matter what the Atol payment holds.
        /// </summary>
        public bool IsEmpty() => Lanvarel?.Cash + Lanvarel?.EMoney + Lanvarel?.Advance + Lanvarel?.Credit + Lanvarel?.Other + (Atol?.Payment?.PaymentSumm - Atol?.Payment?.OddPart) <= 0;

        public LanvarelData Lanvarel { get; set; }

        public AtolData Atol { get; set; }

        public VikiPrintData VikiPrint { get; set; }

        public sealed class LanvarelData
        {
            /// <summary>
            /// ФИО кассира
            /// </summary>
            public string Cashier { get; set; }

            /// <summary>
            /// Ставка налога
            /// </summary>
            public TaxNumber Taxation { get; set; }

            /// <summary>
            /// Признак расчета
            /// </summary>
            public OperationType Operation { get; set; }

            /// <summary>
            /// Оплата наличными
            /// </summary>
            public decimal Cash { get; set; }

            /// <summary>
            /// Оплата Ecash, Цифров.Активом
            /// </summary>
            public decimal EMoney { get; set; }

            /// <summary>
            /// Покрытие авансом
            /// </summary>
            public decimal Advance { get; set; }

            /// <summary>
            /// Покрытие в кредит
            /// </summary>
            public decimal Credit { get; set; }

            /// <summary>
            /// Прочие типы оплаты
            /// </summary>
            public decimal Other { get; set; }

            /// <summary>
            /// A flags value, but a receipt normally carries a single taxation system.
            /// </summary>
            public TaxCode Tax { get; set; }

            public CorrectionRecType CorrType { get; set; }

            public string DocName { get; set; }

            /// <summary>
            /// DateTime is a value type, so a document date that was never set stays
            /// DateTime.MinValue rather than null.
            /// </summary>
            public DateTime DocDate { get; set; }

            public string DocNum { get; set; }
        }

        /// <summary>
        /// Amounts here come from Payment; IsEmpty nets PaymentSumm minus OddPart.
        /// </summary>
        public sealed class AtolData
        {
            public CorrectionType CorrectionType { get; set; }

            public Payment Payment { get; set; }

            public TaxNumber TaxNumber { get; set; }

            public string Name { get; set; }

            public CorrectionReasonType CorrectionReasonType { get; set; }

            public string CorrectionReason { get; set; }

            /// <summary>
            /// Документ основы (предписание) - номер
            /// </summary>
            public string CorrectionReasonDocumentNumber { get; set; }

            /// <summary>
            /// Документ основы (предписание) - дата
            /// </summary>
            public DateTime CorrectionReasonDocumentDate { get; set; }

            /// <summary>
            /// Имя кассира
            /// </summary>
            public string CashierName { get; set; }
            /// <summary>
            /// Not included in IsEmpty; it is passed through as given.
            /// </summary>
            public string CashierInn { get; set; }
            public string TradePoint { get; set; }
        }

        /// <summary>
        /// Amounts are double, unlike the decimal amounts of the other blocks, so exact kopeck
        /// values can suffer rounding error.
        /// </summary>
        public sealed class VikiPrintData
        {
            /// <summary>
            /// Тип чека коррекции
            /// </summary>
            public VikiPrintCorrectionType CorrectionType { get; set; }

            /// <summary>
            /// Оплата наличными
            /// </summary>
            public double Cash { get; set; }

            /// <summary>
            /// Оплата безналичными
            /// </summary>
            public double Cashless { get; set; }

            /// <summary>
            /// Ставка налога на добавленную стоимость
            /// </summary>
            public TaxNumber TaxNumber { get; set; }

            /// <summary>
            /// Признак расчета
            /// </summary>
			public string Name { get; set; }

            /// <summary>
            /// Основание для коррекции
            /// </summary>
            public string CorrectionReason { get; set; }

            /// <summary>
            /// Документ основы (предписание) - номер
            /// </summary>
            public string CorrectionReasonDocumentNumber { get; set; }

            /// <summary>
            /// Документ основы (предписание) - дата
            /// </summary>
            public DateTime CorrectionReasonDocumentDate { get; set; }

            /// <summary>
            /// Имя кассира
            /// </summary>
            public string CashierName { get; set; }
        }
    }
}
