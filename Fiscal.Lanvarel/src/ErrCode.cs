namespace Fiscal.Lanvarel
{
   // Источник ошибки
   public enum ErrCode
   {
      /// <summary>
      /// Picks which Ext* enum, if any, describes the error further: Hardware goes with
      /// ExtHardwareErr, Printer with ExtPrinterErr and WrongStatus with ExtStatusErr.
      /// </summary>
      Generic = 0x00, // обобщенная ошибка
      WrongArgument = 0x01, // передан неверный аргумент
      OutOfRange = 0x02, // значение параметра находится вне диапазона 
      WrongStatus = 0x03, // несоответствующее состояние документа
      Hardware = 0x04, // обобщенная ошибка в оборудовании
      Printer = 0x05, // ошибка печатающего устройства
   }
}
