namespace Fiscal.Lanvarel
{
   // Тип чека
   public enum RecType
   {
      /// <summary>
      /// Buy is 2 and SellRefund is 3, unlike OperationType where the order is swapped; convert by
      /// name, not by number.
      /// </summary>
      Sell = 0x01, // Приход
      SellRefund = 0x03, // Возврат прихода
      Buy = 0x02, // Расход
      BuyRefund = 0x04, // Возврат расхода
      /// <summary>
      /// 0x13 is 19 in decimal, which is a register code, not a flag.
      /// </summary>
      CorrectionRec = 0x13, // ЧЕК КОРРЕКЦИИ
      PayIn = 0x07, // Служебное внесение
      PayOut = 0x08, // Служебная выплата
      Unfiscal = 0x09, // Нефискальный кассовый чек
   }
}
