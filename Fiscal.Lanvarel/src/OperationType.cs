namespace Fiscal.Lanvarel
{
   // Типы операций
   public enum OperationType : byte
   {
      /// <summary>
      /// Stored as a byte; there is no zero value, so a default value is not a valid operation.
      /// </summary>
      Sell = 0x01, // Приход
      SellRefund = 0x02, // Возврат прихода
      Buy = 0x03, // Расход
      BuyRefund = 0x04, // Возврат расхода
   }
}
