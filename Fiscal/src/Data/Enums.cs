using System;

namespace Fiscal.Data
{
    /// <summary>
    /// Результат выполения операции
    /// </summary>
    public enum ResultCode
    {
        /// <summary>
        /// Успешное выполнение
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Открыта смена более 24 часов
        /// </summary>
        OverSessionError = 1,
        /// <summary>
        /// Sits between OverSessionError and TimeoutError, so callers that switch on the numeric
        /// code must keep the value 2 fixed.
        /// </summary>
        NetworkError = 2,
        /// <summary>
        /// Таймаут ожидания ответа при выполнении операции
        /// </summary>
        TimeoutError = 3,
        /// <summary>
        /// Ошибке общего характера
        /// </summary>
        OtherError = 4
    }

    /// <summary>
    /// Вид ставки налога на добавленную стоимость
    /// </summary>
    public enum TaxNumber
    {
        /// <summary>
        /// Налог по отделу
        /// </summary>
        TaxVatByDepartment = 0,
        /// <summary>
        /// Налог 0%
        /// </summary>
        TaxVat0 = 1,
        /// <summary>
        /// Налог 10%
        /// </summary>
        TaxVat10 = 2,
        /// <summary>
        /// Налог 18%
        /// </summary>
        TaxVat18 = 3,
        /// <summary>
        /// Без налога
        /// </summary>
        TaxVatNo = 4,
        /// <summary>
        /// Налог по формуле (Цена с учетом налога * 10 / 110)
        /// </summary>
        TaxVat110 = 5,
        /// <summary>
        /// Налог по формуле (Цена с учетом налога * 18 / 118)
        /// </summary>
        TaxVat118 = 6,
        /// <summary>
        /// Налог 5%
        /// </summary>
        TaxVat5 = 7,
        /// <summary>
        /// Налог по формуле (Цена с учетом налога * 5 / 105)
        /// </summary>
        TaxVat105 = 8,
        /// <summary>
        /// Налог 7%
        /// </summary>
        TaxVat7 = 9,
        /// <summary>
        /// Налог по формуле (Цена с учетом налога * 7 / 107)
        /// </summary>
        TaxVat107 = 10
    }

    /// <summary>
    /// Left is 0, so a default-initialised Alignment field means left alignment, not centre.
    /// </summary>
    public enum Alignment
    {
        /// <summary>
        /// Values are out of declaration order; any code that casts to int depends on the explicit
        /// numbers, not on position.
        /// </summary>
        Center = 1,
        Left = 0,
        Right = 2
    }

    /// <summary>
    /// Режим работы ККТ
    /// </summary>
    [Flags]
    public enum OperatingMode
    {
        /// <summary>
        /// По умолчанию
        /// </summary>
        Default = 0,
        /// <summary>
        /// Шифрование
        /// </summary>
        Encryption = 1,
        /// <summary>
        /// Автономный режим
        /// </summary>
        Autonomous = 2,
        /// <summary>
        /// Автоматический режим
        /// </summary>
        Automatic = 4,
        /// <summary>
        /// Режим сервисного ремонта
        /// </summary>
        Service = 8,
        /// <summary>
        /// Регистрация БСО
        /// </summary>
        BsoMode = 16,
        /// <summary>
        /// Использование Интернета
        /// </summary>
        InternetUsing = 32
    }

    /// <summary>
    /// Метод налогообложения
    /// </summary>
    [Flags]
    public enum TaxCode
    {
        /// <summary>
        /// Общий
        /// </summary>
        Common = 1,
        /// <summary>
        /// УСН (Доход)
        /// </summary>
        Simplified = 2,
        /// <summary>
        /// УСН (Доход минус расход)
        /// </summary>
        SimplifiedWithExpense = 4,
        /// <summary>
        /// ЕНВД
        /// </summary>
        Envd = 8,
        /// <summary>
        /// ЕСН
        /// </summary>
        CommonAgricultural = 16,
        /// <summary>
        /// Патент
        /// </summary>
        Patent = 32
    }

    /// <summary>
    /// A flags set, so several agent kinds can be combined in one value, and None (0) means no bits
    /// are set.
    /// </summary>
    [Flags]
    public enum AgentTag
    {
        None = 0,
        BankPayAgent = 1,
        BankPaySubAgent = 2,
        PayAgent = 4,
        PaySubAgent = 8,
        Attorney = 16,
        CommissionAgent = 32,
        /// <summary>
        /// Each member must stay a distinct power of two, or combined values become ambiguous.
        /// </summary>
        Agent = 64
    }

    /// <summary>
    /// Вид скидки
    /// </summary>
    public enum DiscountType
    {
        /// <summary>
        /// В рублях
        /// </summary>
        Summ = 0,
        /// <summary>
        /// В процентах
        /// </summary>
        Percent = 1
    }

    /// <summary>
    /// Вид чека коррекции
    /// </summary>
    public enum CorrectionRecType
    {
        /// <summary>
        /// Самостоятельно
        /// </summary>
        Independent = 0,
        /// <summary>
        /// По предписанию
        /// </summary>
        ByOrder = 1
    }

    /// <summary>
    /// Основание для коррекции
    /// </summary>
    public enum CorrectionReason
    {
        /// <summary>
        /// Register is 0, so an unset CorrectionReason reads as Register.
        /// </summary>
        Register = 0,
        ChangeFN = 1,
        ChangeOFD = 2,
        ChangeUserAttr = 3,
        ChangeKktSettings = 4
    }

    /// <summary>
    /// Признак расчета
    /// </summary>
    public enum OperationType : byte
    {
        /// <summary>
        /// Приход
        /// </summary>
        Sell = 1,
        /// <summary>
        /// Возврат прихода
        /// </summary>
        SellRefund = 2,
        /// <summary>
        /// Расход
        /// </summary>
        Buy = 3,
        /// <summary>
        /// Возврат расхода
        /// </summary>
        BuyRefund = 4
    }

    /// <summary>
    /// Тип оплаты
    /// </summary>
    public enum PaymentType
    {
        /// <summary>
        /// Наличными
        /// </summary>
        Cash = 0,
        /// <summary>
        /// За счет кредита
        /// </summary>
        Credit = 1,
        /// <summary>
        /// Безналичными
        /// </summary>
        PayCard = 3,
        /// <summary>
        /// Зачет предоплаты
        /// </summary>
        Advance = 4,
        /// <summary>
        /// Другая
        /// </summary>
        Other = 5
    }

    /// <summary>
    /// Причина коррекции
    /// </summary>
    public enum CorrectionReasonType
    {
        /// <summary>
        /// Коррекция, осуществляемая самостоятельно кассиром
        /// </summary>
        ByMyself = 0,
        /// <summary>
        /// Коррекция, осуществляемая на основании предписания
        /// </summary>
        ByTaxServiceOrder = 1
    }

    /// <summary>
    /// Вид коррекции
    /// </summary>
    public enum CorrectionType
    {
        /// <summary>
        /// Коррекция прихода
        /// </summary>
        ChequeSellCorrection = 7,
        /// <summary>
        /// Коррекция возврата прихода
        /// </summary>
        ChequeSellReturnCorrection = 8,
        /// <summary>
        /// Коррекция расхода
        /// </summary>
        ChequeBuyCorrection = 9,
        /// <summary>
        /// Коррекция возврата расхода
        /// </summary>
        ChequeBuyReturnCorrection = 10
    }

    /// <summary>
    /// Тип чека коррекции
    /// </summary>
    public enum VikiPrintCorrectionType : byte
    {
        /// <summary>
        /// Коррекция самостоятельная с прихода
        /// </summary>
        SellSelf = 0,
        /// <summary>
        /// Коррекция предписанная с прихода
        /// </summary>
        SellFNS = 1,
        /// <summary>
        /// Коррекция самостоятельная с расхода
        /// </summary>
        BuySelf = 2,
        /// <summary>
        /// Коррекция предписанная с расхода
        /// </summary>
        BuyFNS = 3
    }

    /// <summary>
    /// Auto is the highest value rather than the default; a zeroed field selects software printing.
    /// </summary>
    public enum BarcodePrintType
    {
        BarcodeSoftware = 0,
        BarcodeHardware = 1,
        BarcodeAuto = 2
    }

    /// <summary>
    /// Members from UPCE onward are documented as supported only by one driver, so other drivers
    /// may reject them.
    /// </summary>
    public enum BarcodeType
    {
        BarcodeEAN8 = 0,
        BarcodeEAN13 = 1,
        BarcodeUPCA = 2,
        BarcodeCode39 = 3,
        BarcodeQR = 4,
        BarcodePDF417 = 5,
        BarcodeITF14 = 6,
        BarcodeInterleaved2of5 = 7,
        /// <summary>
        /// Поддерживает только МultiSoft
        /// </summary>
        BarcodeUPCE = 8,
        /// <summary>
        /// Поддерживает только МultiSoft
        /// </summary>
        BarcodeCodabar = 9,
        /// <summary>
        /// Поддерживает только МultiSoft
        /// </summary>
        BarcodeCode93 = 10,
        /// <summary>
        /// Поддерживает только МultiSoft
        /// </summary>
        BarcodeCode128 = 11
    }

    /// <summary>
    /// Only relevant when BarcodeType is PDF417; Default is 0 and is what an unset field yields.
    /// </summary>
    public enum BarcodePDF417PackingMode
    {
        BarcodePDF417PackingModeDefault = 0,
        BarcodePDF417PackingModeText = 1,
        BarcodePDF417PackingModeBin = 2,
        BarcodePDF417PackingModeNumbers = 3
    }
}
