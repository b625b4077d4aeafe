using System;

namespace Fiscal.Lanvarel
{
   // Состояние режима работы
   [Flags]
   public enum OperatingMode
   {
      /// <summary>
      /// Bit flags; several modes can be active together, and zero means none of them is set.
      /// </summary>
      Default = 0x00, // Обычный
      Encryption = 0x01, // Шифрование
      Autonomous = 0x02, // Автономный
      Automatic = 0x04, // Автоматический
      Service = 0x08, // Режим Сервисного ПО
      BSOMode = 0x10, // Режим БСО
      InternetUsing = 0x20, // Применение в сети Интернет
   }
}
