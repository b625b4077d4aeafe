namespace Fiscal.Lanvarel
{
   // Тип документа
   public enum DocType : byte
   {
      /// <summary>
      /// Stored as a byte; every value must fit in 0 to 255.
      /// </summary>
      Null = 0x00, // НЕТ ДОКУМЕНТА
      FiscalSummary = 0x01, // ОТЧЁТ О РЕГИСТРАЦИИ/ ПЕРЕРЕГИСТРАЦИИ
      DayOpen = 0x02, // ОТЧЁТ ОБ ОТКРЫТИИ СМЕНЫ
      CashReceipt = 0x03, // КАССОВЫЙ ЧЕК
      BSO = 0x04, // БЛАНК СТРОГОЙ ОТЧЕТНОСТИ
      DayClose = 0x05, // ОТЧЕТ О ЗАКРЫТИИ СМЕНЫ
      FiscalClose = 0x06, // ОТЧЕТ О ЗАКРЫТИИ ФИСКАЛЬНОГО НАКОПИТЕЛЯ
      OFDConfirm = 0x07, // КВИТАНЦИЯ ОФД
      /// <summary>
      /// The codes jump from 7 to 11, 21, 31 and 41; these are the register's numbers, not a
      /// sequence.
      /// </summary>
      RegistrationCorrection = 11, // Отчет об изменении параметров регистрации
      CalculationsReport = 21, // Отчёт о текущем состоянии расчётов
      CorrectionReceipt = 31, // Кассовый чек коррекции
      CorrectionBSO = 41,  // БСО коррекции
   }
}
