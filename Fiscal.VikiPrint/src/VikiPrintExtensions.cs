/*
 * Converts values between the generic fiscal layer and the VikiPrint driver's own types. Integer
 * result codes become VikiPrintResult objects with a hex-style label and a Russian message, and
 * ToFiscalResult then turns those into a FiscalResult, so a raw code usually passes through
 * VikiPrintResult() and then ToFiscalResult(). DateTime values are split into the PLDateTime,
 * PLDate and PLTime structs, and TaxNumber and PaymentType are mapped onto VikiPrint enum values.
 * All members are stateless static extension methods, so no call order or shared state is
 * involved.
 */
namespace Fiscal.VikiPrint
{
    using Data;

    public static class VikiPrintExtensions
    {
        /// <summary>
        /// Looks the code up in one switch and builds a VikiPrintResult from a success flag, the
        /// raw code, a label and a message. The message interpolates the code in decimal while the
        /// label is hex, so 0x41 gives label "41h" and a message starting "Ошибка 65:". Codes with
        /// no case, such as 0x0D, 0x13 or 0x53, fall to the default branch.
        /// </summary>
        public static VikiPrintResult VikiPrintResult(this int result)
        {
            switch (result)
            {
                // Zero is the only code that produces Success true; every other branch passes
                // false.
                case 0x00:
                    return new VikiPrintResult(true, result, "00h", $"{result}: Успешно");

                // 1 - 31 – Группа ошибок ККТ
                case 0x01:
                    return new VikiPrintResult(false, result, "01h", $"Ошибка {result}: Функция невыполнима при данном статусе ККТ");

                case 0x02:
                    return new VikiPrintResult(false, result, "02h", $"Ошибка {result}: В команде указан неверный номер функции");

                case 0x03:
                    return new VikiPrintResult(false, result, "03h", $"Ошибка {result}: Некорректный формат или параметр команды");

                case 0x04:
                    return new VikiPrintResult(false, result, "04h", $"Ошибка {result}: Переполнение буфера коммуникационного порта");

                case 0x05:
                    return new VikiPrintResult(false, result, "05h", $"Ошибка {result}: Таймаут при передаче байта информации");

                case 0x06:
                    return new VikiPrintResult(false, result, "06h", $"Ошибка {result}: В протоколе указан неверный пароль");

                case 0x07:
                    return new VikiPrintResult(false, result, "07h", $"Ошибка {result}: Ошибка контрольной суммы в команде");

                case 0x08:
                    return new VikiPrintResult(false, result, "08h", $"Ошибка {result}: Конец бумаги");

                case 0x09:
                    return new VikiPrintResult(false, result, "09h", $"Ошибка {result}: Принтер не готов");

                case 0x0A:
                    return new VikiPrintResult(false, result, "0Ah", $"Ошибка {result}: Текущая смена больше 24 часов / Установка даты времени больше чем на 24 часа");

                case 0x0B:
                    return new VikiPrintResult(false, result, "0Bh", $"Ошибка {result}: Разница во времени ККТ и в команде начала работы, больше 8 минут");

                case 0x0C:
                    return new VikiPrintResult(false, result, "0Ch", $"Ошибка {result}: Вводимая дата более ранняя, чем дата последней фискальной операции");

                case 0x0E:
                    return new VikiPrintResult(false, result, "0Eh", $"Ошибка {result}: Отрицательный результат");

                case 0x0F:
                    return new VikiPrintResult(false, result, "0Fh", $"Ошибка {result}: Для выполнения команды необходимо закрыть смену");

                case 0x10:
                    return new VikiPrintResult(false, result, "10h", $"Ошибка {result}: Нет данных в журнале");

                case 0x11:
                    return new VikiPrintResult(false, result, "11h", $"Ошибка {result}: Ошибка при работе с SD-картой");

                case 0x12:
                    return new VikiPrintResult(false, result, "12h", $"Ошибка {result}: Ошибка посылки данных в ОФД");

                // 32 и далее – Группа фатальных ошибок ККТ
                case 0x20:
                    // 0x20 is the only fatal code with its own case, so 33 to 64 otherwise end in
                    // the default branch.
                    return new VikiPrintResult(false, result, "20h", $"Ошибка {result}: Фатальная ошибка ККТ. Причины возникновения данной ошибки можно уточнить в ”Статусе фатальных ошибок ККТ”");

                // 65 - 96 – Группа ошибок ФН
                case 0x41:
                    return new VikiPrintResult(false, result, "41h", $"Ошибка {result}: Некорректный формат или параметр команды ФН");

                case 0x42:
                    return new VikiPrintResult(false, result, "42h", $"Ошибка {result}: Некорректное состояние ФН (Может помочь перезагрузка принтера чеков по питанию)");

                case 0x43:
                    return new VikiPrintResult(false, result, "43h", $"Ошибка {result}: Ошибка ФН. (Может помочь перезагрузка принтера чеков по питанию либо ФН подлежит замене)");

                case 0x44:
                    return new VikiPrintResult(false, result, "44h", $"Ошибка {result}: Ошибка КС (Криптографического сопроцессора) в составе ФН. (Может помочь перезагрузка принтера чеков по питанию либо ФН подлежит замене)");

                case 0x45:
                    return new VikiPrintResult(false, result, "45h", $"Ошибка {result}: Исчерпан временной ресурс использования ФН (ФН подлежит замене)");

                case 0x46:
                    return new VikiPrintResult(false, result, "46h", $"Ошибка {result}: ФН переполнен (ФН подлежит замене)");

                case 0x47:
                    return new VikiPrintResult(false, result, "47h", $"Ошибка {result}: Неверные дата или время");

                case 0x48:
                    return new VikiPrintResult(false, result, "48h", $"Ошибка {result}: Нет запрошенных данных");

                case 0x49:
                    return new VikiPrintResult(false, result, "49h", $"Ошибка {result}: Некорректные параметры команды");

                case 0x50:
                    return new VikiPrintResult(false, result, "50h", $"Ошибка {result}: Превышен размер данных TLV");

                case 0x51:
                    return new VikiPrintResult(false, result, "51h", $"Ошибка {result}: Нет транспортного соединения");

                case 0x52:
                    return new VikiPrintResult(false, result, "52h", $"Ошибка {result}: Исчерпан ресурс КС (ФН подлежит замене)");

                case 0x54:
                    return new VikiPrintResult(false, result, "54h", $"ВАЖНО! Свяжитесь со службой поддержки! Ошибка {result}: Исчерпана память хранения документов для ОФД");

                case 0x55:
                    return new VikiPrintResult(false, result, "55h", $"ВАЖНО! Свяжитесь со службой поддержки! Ошибка {result}: Время нахождения в очереди самого старого сообщения на выдачу более 30 календарных дней");

                case 0x56:
                    return new VikiPrintResult(false, result, "56h", $"Ошибка {result}: Продолжительность смены ФН более 24 часов");

                case 0x57:
                    return new VikiPrintResult(false, result, "57h", $"Ошибка {result}: Разница более чем в 5 минут от разницы, определенной по внутреннему таймеру ФН");
                // 97, 98 и 99 – Группа ошибок ККТ с ФН, возникающих на стороне ККТ и стороне ФН

                case 0x60:
                    return new VikiPrintResult(false, result, "60h", $"Ошибка {result}: Неверное сообщение от ОФД");

                case 0x61:
                    return new VikiPrintResult(false, result, "61h", $"Ошибка {result}: Нет связи с ФН (Необходимо проверить подключение ФН)");

                case 0x62:
                    return new VikiPrintResult(false, result, "62h", $"Ошибка {result}: Ошибка обмена с ФН (Необходимо проверить подключение ФН)");

                case 0x63:
                    return new VikiPrintResult(false, result, "63h", $"Ошибка {result}: Слишком длинная команда для посылки в ФН");
                // 1007 – Нет подключенного ВИКИ

                case 1007:
                    // This case value is decimal 1007, unlike the hex literals above, and the
                    // message points the user at the configured port.
                    return new VikiPrintResult(false, result, "1007h", $"Ошибка {result}: Нет подключенного ВИКИ. Проверьте установленный порт в настройках");

                default:
                    // Unknown codes keep the raw value in ErrorCode but get the label "-1h" and a
                    // generic message.
                    return new VikiPrintResult(false, result, "-1h", $"Неизвестная ошибка: {result}");
            }
        }

        /// <summary>
        /// On success the whole VikiPrintResult is handed to FiscalResult.Ok. On failure the raw
        /// ErrorCode is reduced to a ResultCode and passed to FiscalResult.Fail, together with the
        /// raw code and the Russian description, so callers keep the device's exact code and text.
        /// </summary>
        public static FiscalResult ToFiscalResult(this VikiPrintResult vikiPrintResult)
        {
            return vikiPrintResult.Success
                ? FiscalResult.Ok(vikiPrintResult)
                : FiscalResult.Fail(GetVikiPrintResultCode(vikiPrintResult.ErrorCode),
                    vikiPrintResult.ErrorCode, vikiPrintResult.Description);
        }

        /// <summary>
        /// Collapses every raw code into two outcomes: 0 gives Ok, and anything else gives
        /// OtherError, including 1007, negative numbers and codes unknown to VikiPrintResult().
        /// Callers that need the specific device error must read the raw code rather than this
        /// ResultCode.
        /// </summary>
        public static ResultCode GetVikiPrintResultCode(this int rawResultCore)
        {
            if (rawResultCore == 0)
                return ResultCode.Ok;

            return ResultCode.OtherError;
        }

        /// <summary>
        /// Copies each DateTime component into the struct field by field. Month and day are already
        /// 1-based in DateTime, as the struct expects, so no offset is applied. Convert.ToByte
        /// cannot overflow here because the components never exceed 59, 31, 12 or 23. Year stays an
        /// int. Milliseconds and DateTimeKind are dropped, and no time-zone conversion takes place,
        /// so 14:07:09.850 on day 5 of month 3 becomes hours 14, minutes 7, seconds 9, day 5, month
        /// 3.
        /// </summary>
        public static VikiPrintData.PLDateTime ToPLDateTime(this System.DateTime dateTime)
        {
            var result = new VikiPrintData.PLDateTime();
            result.day = System.Convert.ToByte(dateTime.Day);
            result.hours = System.Convert.ToByte(dateTime.Hour);
            result.minutes = System.Convert.ToByte(dateTime.Minute);
            result.month = System.Convert.ToByte(dateTime.Month);
            result.seconds = System.Convert.ToByte(dateTime.Second);
            result.year = dateTime.Year;
            return result;
        }

        /// <summary>
        /// Works the same way as ToPLDateTime but keeps only year, month and day; the time of day
        /// is discarded.
        /// </summary>
        public static VikiPrintData.PLDate ToPLDate(this System.DateTime dateTime)
        {
            var result = new VikiPrintData.PLDate();
            result.day = System.Convert.ToByte(dateTime.Day);
            result.month = System.Convert.ToByte(dateTime.Month);
            result.year = dateTime.Year;
            return result;
        }

        /// <summary>
        /// Keeps only hours, minutes and seconds; the date and any fractional seconds are
        /// discarded.
        /// </summary>
        public static VikiPrintData.PLTime ToPLTime(this System.DateTime dateTime)
        {
            var result = new VikiPrintData.PLTime();
            result.hours = System.Convert.ToByte(dateTime.Hour);
            result.minutes = System.Convert.ToByte(dateTime.Minute);
            result.seconds = System.Convert.ToByte(dateTime.Second);
            return result;
        }
        
        /// <summary>
        /// Several TaxNumber values fold onto one device rate: TaxVat18 and TaxVat118 both give
        /// Tax18, and TaxVat10 and TaxVat110 both give Tax10. TaxVatByDepartment is sent as TaxNo.
        /// </summary>
        public static VikiPrintData.VikiPrintTaxType ToVikiPrintTaxType(this TaxNumber taxNumber)
        {
			switch (taxNumber)
            {
				case TaxNumber.TaxVatNo:
					return VikiPrintData.VikiPrintTaxType.TaxNo;
				case TaxNumber.TaxVatByDepartment:
					return VikiPrintData.VikiPrintTaxType.TaxNo;
				case TaxNumber.TaxVat0:
					return VikiPrintData.VikiPrintTaxType.Tax0;
				case TaxNumber.TaxVat18:
					return VikiPrintData.VikiPrintTaxType.Tax18;
				case TaxNumber.TaxVat118:
					return VikiPrintData.VikiPrintTaxType.Tax18;
				case TaxNumber.TaxVat10:
					return VikiPrintData.VikiPrintTaxType.Tax10;
				case TaxNumber.TaxVat110:
					return VikiPrintData.VikiPrintTaxType.Tax10;
				// Any TaxNumber not listed above, including members added later, is sent as not
				// taxed rather than raising an error.
				default:
					return VikiPrintData.VikiPrintTaxType.TaxNo;
            }
        }

        /// <summary>
        /// Maps each PaymentType to the device's gapped numeric codes 0, 1, 3, 6 and 8, with
        /// PayCard becoming the cashless code 1.
        /// </summary>
        public static VikiPrintData.VikiPrintPaymentType ToVikiPrintPaymentType(this PaymentType paymentType)
        {
			switch (paymentType)
            {
				case PaymentType.Cash:
					return VikiPrintData.VikiPrintPaymentType.PAYMENT_TYPE_CASH;
				case PaymentType.Credit:
					return VikiPrintData.VikiPrintPaymentType.PAYMENT_TYPE_CREDIT;
				case PaymentType.PayCard:
					return VikiPrintData.VikiPrintPaymentType.PAYMENT_TYPE_CASHLESS;
				case PaymentType.Advance:
					return VikiPrintData.VikiPrintPaymentType.PAYMENT_TYPE_ADVANCE;
				case PaymentType.Other:
					return VikiPrintData.VikiPrintPaymentType.PAYMENT_TYPE_OTHER;
				// Any unlisted PaymentType quietly falls back to cash rather than failing.
				default:
					return VikiPrintData.VikiPrintPaymentType.PAYMENT_TYPE_CASH;
            }
        }
    }
}
