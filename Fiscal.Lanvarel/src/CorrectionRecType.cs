namespace Fiscal.Lanvarel
{
   // Признак способа коррекции
   public enum CorrectionRecType
   {
      /// <summary>
      /// Zero is the default, so an unset field reads as Independent.
      /// </summary>
      Independent = 0, // САМОСТОЯТЕЛЬНАЯ
      ByOrder = 1, // ПО ПРЕДПИСАНИЮ
   }
}
