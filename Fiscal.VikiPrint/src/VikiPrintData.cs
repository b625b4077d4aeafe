namespace Fiscal.VikiPrint
{
    using Newtonsoft.Json;
    using System.Runtime.InteropServices;

    public class VikiPrintData
    {
    	/// <summary>
    	/// Text shown when the printer cannot be reached; it is a message, not a numeric code, so
    	/// it never passes through the result-code mapping.
    	/// </summary>
    	public const string VIKI_PRINT_NO_CONNECTION = "Нет связи с ВИКИ"; 
    	
    	// Таймаут для get_status
		public const int VIKI_GET_STATUS_TIMEOUT = 7000;
        /*
         * Общая структура для возврата ошибок, либо данных
         */
        public struct MData
        {
            /// <summary>
            /// Raw printer result code; zero means success under the same rule the extensions use.
            /// </summary>
            public int errCode;
            /// <summary>
            /// The array is marshalled inline with exactly 256 bytes, so a managed array of any
            /// other length will not match the native layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] data;
            /// <summary>
            /// Only the first dataLength bytes of data carry meaning; the rest of the 256-byte
            /// buffer is padding.
            /// </summary>
            public int dataLength; //размер данных
        }

        /// <summary>
        /// The year is a full int such as 2024, while every other field must fit in a byte.
        /// </summary>
        public struct PLDateTime
        {
            public int year; //номер года
            public byte month; // номер месяца (начиная с 1)
            public byte day; // номер дня в месяце (начиная с 1)
            public byte hours; // часы
            public byte minutes; // минуты
            public byte seconds; // секунды
        }

        public struct PLDate
        {
            public int year; //номер года
            public byte month; // номер месяца (начиная с 1)
            public byte day; // номер дня в месяце (начиная с 1)
        }

        public struct PLTime
        {
            public byte hours; // часы
            public byte minutes; // минуты
            public byte seconds; // секунды
        }

        public enum VikiPrintDiscountType
        {
            DISCOUNT_TYPE_PERCENT = 0, // Тип скидки в процентах
            DISCOUNT_TYPE_ABSOLUTE = 1 // Тип скидки в рублях
        }

        public enum VikiPrintDocumentType
        {
            DOC_TYPE_SERVICE = 1, // Тип документа - СЛУЖЕБНЫЙ
            DOC_TYPE_SALE = 2, //  Тип документа - ПРОДАЖА
            DOC_TYPE_RETURN = 3, // Тип документа - ВОЗВРАТ ПРОДАЖИ
            DOC_TYPE_INCOME = 4, // Тип документа - ВНЕСЕНИЕ В ККТ
            DOC_TYPE_OUTCOME = 5, // Тип документа - ВЫПЛАТА ИЗ ККТ
            DOC_TYPE_BUY = 6, // Тип документа - ПОКУПКА
            DOC_TYPE_ANNULATE = 7 // Тип документа - АННУЛИРОВАНИЕ
        }

        public enum VikiPrintPaymentType
        {
            PAYMENT_TYPE_CASH = 0, // НАЛИЧНЫМИ
            PAYMENT_TYPE_CASHLESS = 1, // БЕЗНАЛИЧНЫМИ
            /// <summary>
            /// Values 2, 4, 5 and 7 are not defined here, so a cast from a printer value may
            /// produce an unnamed member.
            /// </summary>
            PAYMENT_TYPE_ADVANCE = 3, // ПРЕДОПЛАТА (АВАНС)
            PAYMENT_TYPE_CREDIT = 6, // КРЕДИТ
            PAYMENT_TYPE_OTHER = 8,
        }

        public enum VikiPrintTaxType
        {
            /// <summary>
            /// Only these four rates exist on the printer side, so pharmacy and second no-tax
            /// variants are folded into them by ToVikiPrintTaxType.
            /// </summary>
            Tax18 = 0, // НДС 18%
            Tax10 = 1, // НДС 10%
            Tax0 = 2, // НДС 0%
            TaxNo = 3 // НДС не облагается	
        }
    }
}
