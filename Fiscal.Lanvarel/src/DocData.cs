namespace Fiscal.Lanvarel
{
   // Признак наличия сохраненных данных документа
   public enum DocData
   {
      /// <summary>
      /// Zero is the default, so an unset value means no data.
      /// </summary>
      NoData = 0, // Данные отсутствуют
      DataAcquired = 1, // Данные присутствуют
   }
}
