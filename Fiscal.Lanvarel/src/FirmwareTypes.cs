namespace Fiscal.Lanvarel
{
   // Тип прошивки
   public enum FirmwareTypes
   {
      /// <summary>
      /// Zero is the default, so an unset value reads as a debug build.
      /// </summary>
      DebugVersion = 0x00, // Отладочная версия ПО
      ReleaseVersion = 0x01, // Релизная версия ПО
   }
}
