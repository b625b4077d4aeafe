namespace Fiscal.Lanvarel
{
   // Выравнивание
   public enum Align
   {
      /// <summary>
      /// Values are sent to the register as they stand, so they must not be renumbered.
      /// </summary>
      Left = 0, // Влево
      Center = 1, // По центру
      Right = 2, // Вправо
   }
}
