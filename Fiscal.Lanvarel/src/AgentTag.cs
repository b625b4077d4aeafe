using System;

namespace Fiscal.Lanvarel
{
   // Признак agent
   [Flags]
   public enum AgentTag
   {
      /// <summary>
      /// Bit flags, so several agent roles can be combined; zero means no role is set.
      /// </summary>
      None = 0x00, // НЕ ЯВЛЯЕТСЯ АГЕНТОМ
      BankPayAgent = 0x01, // БАНКОВСКИЙ ПЛАТЕЖНЫЙ АГЕНТ
      BankPaySubAgent = 0x02, // БАНКОВСКИЙ ПЛАТЕЖНЫЙ СУБАГЕНТ
      PayAgent = 0x04, // ПЛАТЕЖНЫЙ АГЕНТ
      PaySubAgent = 0x08, // ПЛАТЕЖНЫЙ СУБАГЕНТ
      Attorney = 0x10, // ПОВЕРЕННЫЙ
      CommissionAgent = 0x20, // КОМИССИОНЕР
      /// <summary>
      /// Highest defined bit; a new role needs the next free power of two.
      /// </summary>
      Agent = 0x40, // АГЕНТ
   }
}
