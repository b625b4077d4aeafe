namespace Fiscal.Lanvarel
{
   // Расширение ошибки. Ошибка ПУ
   public enum ExtPrinterErr
   {
      /// <summary>
      /// Zero is a warning, not an error-free state, so do not treat a default value as success.
      /// </summary>
      PaperNearEnd = 0x00, // Близко к концу бумаги
      PaperEnd = 0x01, // Бумага закончилась
      ErrorPrinting = 0x02, // Ошибка печати
   }
}
