namespace Fiscal.Lanvarel
{
   // Счетчик
   public enum Counter
   {
      /// <summary>
      /// Counter numbers are register codes; 12 and 13 are skipped, so casting a loop index would
      /// reach undefined values.
      /// </summary>
      VOID = 0, // АННУЛИРОВАНИЕ
      SELL = 1, // ПРИХОД
      SELL_REFUND = 2, // ВОЗВРАТ ПРИХОДА
      BUY = 3, // РАСХОД
      BUY_REFUND = 4, // ВОЗВРАТ РАСХОДА
      CASH = 5, // ОПЛАТА НАЛИЧНЫМИ
      CARD = 6, // ОПЛАТА БЕЗНАЛИЧНЫМИ
      BANK = 7, // ОПЛАТА БАНКОВСКОЙ КАРТОЙ
      TARE = 8, // ОПЛАТА ПРЕДОПЛАТОЙ
      VOUCHER = 9, // ОПЛАТА СЕРТИФИКАТОМ
      PAID_IN = 10, // ВНЕСЕНИЕ
      PAID_OUT = 11, // ВЫДАЧА
      /// <summary>
      /// Report and cancel counters hold counts of documents, not sums of money.
      /// </summary>
      X_REPORT = 14, // КОЛИЧЕСТВО X-ОТЧЕТОВ
      Z_REPORT = 15, // КОЛИЧЕСТВО Z-ОТЧЕТОВ
      CANCEL = 16, // КОЛИЧЕСТВО ОТМЕН
      NUMBER = 17, // ТЕКУЩИЙ НОМЕР ДОКУМЕНТА
   }
}
