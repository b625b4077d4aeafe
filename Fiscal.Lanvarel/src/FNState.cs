namespace Fiscal.Lanvarel
{
   // Состояние ФН
   public enum FNState
   {
      /// <summary>
      /// Values 0, 1, 3, 7 and 15 each add one more low bit; 0xFF stands apart to mean no drive is
      /// fitted.
      /// </summary>
      Configuration = 0x00, // на конфигурации
      ReadyToFiscalization = 0x01, // готов к предаче данных
      FiscalMode = 0x03, // фискальный режим
      FiscalClosed = 0x07, // фискальный режим закрыт
      FNArchiveRead = 0x0F, // Чтение архива ФН
      /// <summary>
      /// Does not fit the bit pattern of the other states, so check for it before comparing any
      /// other value.
      /// </summary>
      FNNotInstalled = 0xFF, // ФН не установлен
   }
}
