namespace Fiscal.Lanvarel
{
   // Состояние смены
   public enum DayState
   {
      /// <summary>
      /// Zero is the default, so an uninitialised value reads as a closed shift.
      /// </summary>
      DayClosed = 0, // Смена закрыта
      DayOpen = 1, // Смена открыта
   }
}
