using System;

namespace Fiscal.Lanvarel
{
   // Вызов сервиса
   [Flags]
   public enum WarningFlag
   {
      /// <summary>
      /// Bit flags; several warnings can be raised at once, and only zero means no service call is
      /// needed.
      /// </summary>
      OK = 0, // ВЫЗОВ НЕ ТРЕБУЕТСЯ
      UrgentCSReplace = 0x01, // СРОЧНАЯ ЗАМЕНА КРИПТОГРАФИЧЕСКОГО МОДУЛЯ
      CSDepletion = 0x02, // ИСЧЕРПАН РЕСУРС КРИПТОГРАФИЧЕСКОГО МОДУЛЯ
      FNMemoryOverflow = 0x04, // ПЕРЕПОЛНЕНИЕ ПАМЯТИ ФН
      /// <summary>
      /// Named for a timeout, but the comment and the value describe the drive's lifetime running
      /// out.
      /// </summary>
      OFDTimeout = 0x08, // ИСТЕЧЕНИЕ СРОКА ЖИЗНИ ФН
      /// <summary>
      /// Bits 0x10 to 0x40 are not defined.
      /// </summary>
      FatalError = 0x80, // КРИТИЧЕСКАЯ ОШИБКА ФН
   }
}
