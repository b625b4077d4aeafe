namespace Fiscal.Lanvarel
{
   // Состояние чека
   public enum RecState
   {
      /// <summary>
      /// Zero is the default, so an unset value reads as an open receipt.
      /// </summary>
      Opened = 0, // Чек открыт
      Total = 1, // Идет оплата
      Closed = 2, // Чек закрыт
   }
}
