using System;

namespace Fiscal.Lanvarel
{
   // Код системы налогообложения
   [Flags]
   public enum TaxCode
   {
      /// <summary>
      /// Bit flags; there is no zero member, so an empty value matches no tax system.
      /// </summary>
      Common = 0x01, // ОСНО - общая
      Simplified = 0x02, // УСН_ДОХ - упрощенная (доходы)
      SimplifiedWithExpense = 0x04, // УСН ДОХ-РАСХОД - упрощенная (доходы минус расходы) 
      ENVD = 0x08, // ЕНВД - единый налог на вмененный доход
      CommonAgricultural = 0x10, // ЕСХД - единый сельскохозяйственный налог
      /// <summary>
      /// The values can be combined to list several tax systems at once.
      /// </summary>
      Patent = 0x20, // ПАТЕНТ - патентная
   }
}
