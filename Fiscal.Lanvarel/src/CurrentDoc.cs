namespace Fiscal.Lanvarel
{
   // Значение идентификатора текущего открытого документа 
   public enum CurrentDoc
   {
      /// <summary>
      /// Not a flags enum despite the powers of two at 1 to 16; 17 to 23 follow in sequence, so
      /// never test these values with bitwise masks.
      /// </summary>
      NoDoc = 0, // нет открытого документа
      FiscalizationReport = 1, // открыт отчёт о регистрации/ перерегистрации
      DayOpenReport = 2, // открыт отчёт об открытии смены
      CashReceipt = 4, // открыт кассовый чек
      DayCloseReport = 8, // открыт отчёт о закрытии смены
      FiscalCloseReport = 16, // открыт отчёт о закрытии фискального режима
      /// <summary>
      /// 17 equals 16 | 1, which shows why bitwise tests would misread this value.
      /// </summary>
      BSO = 17, // открыт бланк строгой отчетности
      ReplacedFnRegistrationReport = 18, // отчет о перерегистрации с заменой ФН
      ChangedRegistrationParamsReport = 19, // Отчет об изменении параметров регистрации
      CorrectionCashReceipt = 20, // чек коррекции
      CorrectionBSO = 21, // БСО коррекции
      /// <summary>
      /// 22 is skipped.
      /// </summary>
      CurrentCalculationStateReport = 23, // Отчёт о текущем состоянии расчётов
   }
}
