using System;

namespace Fiscal.Lanvarel
{
   /// <summary>
   /// Marked as flags, but the values run 0 to 5 in sequence, so use equality to compare them.
   /// </summary>
   [Flags]
   public enum TaxNum // Налоговая ставка налога ФФД 1.1
   {
      /// <summary>
      /// Zero is the 18% rate, so an unset value means 18%, not "no VAT".
      /// </summary>
      _18 = 0x00, // 18% - Законодательное значение 18%
      _10 = 0x01, // 10% - Законодательное значение 10%
      _18_118 = 0x02, // расч.18/118 - Расчетная ставка 18/118
      _10_110 = 0x03, // расч.10/110 - Расчетная ставка 10/110
      _0 = 0x04, // 0%  - Ставка 0%
      _NO = 0x05, // без НДС - не облагается
   }
}
