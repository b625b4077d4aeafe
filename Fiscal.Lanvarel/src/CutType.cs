namespace Fiscal.Lanvarel
{
   // Тип отрезки чека
   public enum CutType
   {
      /// <summary>
      /// Zero leaves the paper uncut, so a default value never cuts.
      /// </summary>
      Off = 0, // Не отрезать чек
      Full = 1, // Полная отрезка чека                                                         
      Partial = 2, // Неполная отрезка чека
   }
}
