namespace Fiscal.Lanvarel
{
   // Расширение ошибки. Несоответствие состояния документа
   public enum ExtStatusErr
   {
      /// <summary>
      /// Detail code that goes with ErrCode.WrongStatus.
      /// </summary>
      ServiceNotReady = 0x00, // Сервисное ПО не готово к работе
      DayOpened = 0x01, // Неверное состояние смены. Смена открыта
      DayClosed = 0x02, // Неверное состояние смены. Смена закрыта
      /// <summary>
      /// Shift state and document state errors share one numbering; the values are register codes
      /// and must stay as they are.
      /// </summary>
      DayOpened24h = 0x03, // Смена была открыта более 24 часов
      DayStateDiffers = 0x04, // Несоответствие состояния смены в Сервисе и ФН
      WrongRecState = 0x05, // Неверное состояние чека
      NeedRecClose = 0x06, // Чек открыт и не может быть закрыт
      NotEnoughCash = 0x07, // Недостаточно наличности в кассе
      /// <summary>
      /// Raised for both missing and wrongly filled fields, so this code alone does not say which
      /// one happened.
      /// </summary>
      MissingProps = 0x08, // Не все обязательные реквизиты или реквизиты проставлены неправильно
      WrongRecType = 0x09, // Неверный тип чека
   }
}
