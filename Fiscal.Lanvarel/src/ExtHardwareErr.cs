namespace Fiscal.Lanvarel
{
   // Расширение ошибки. Аппаратная или внутренняя ошибка
   public enum ExtHardwareErr
   {
      /// <summary>
      /// Zero is Initialization and 1 is the empty error, so a default value does not mean no
      /// error.
      /// </summary>
      Initialization = 0x00, // ошибка связи с модулем внутриигрового расчета (дополнительное оборудование)
      Null = 0x01, // пустая ошибка
      Connection = 0x02, // ошибка соединения
      Timeout = 0x03, // таймаут при обмене данными
      Nack = 0x04, // ошибка в контрольной сумме
      Fatal = 0x05, // фатальная ошибка связи при обмене данными
   }
}
