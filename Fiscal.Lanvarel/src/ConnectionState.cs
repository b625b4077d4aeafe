using System;

namespace Fiscal.Lanvarel
{
   // Состояние соединения
   [Flags]
   public enum ConnectionState
   {
      /// <summary>
      /// Bit flags; zero means no bit is set, and any other state can appear together with the
      /// rest.
      /// </summary>
      NoConnection = 0x00, // ОТСУТСТВИЕ СОЕДИНЕНИЯ
      ConnectionEstablished = 0x01, // СОЕДИНЕНИЕ УСТАНОВЛЕНО
      /// <summary>
      /// The queue and waiting bits can be set at the same time as ConnectionEstablished, so test
      /// each bit on its own.
      /// </summary>
      MessageToOFDQueued = 0x02, // ЕСТЬ СООБЩЕНИЯ ДЛЯ ОФД В ОЧЕРЕДИ
      WaitingOFDReceipt = 0x04, // ЕСТЬ ОЖИДАЕМЫЕ КВИТАНЦИИ ОФД
      OFDCommandQueued = 0x08, // ЕСТЬ КОМАНДЫ ОФД В ОЧЕРЕДИ
      OFDConnectionChanged = 0x10, // ИНИЦИИРОВАНА СМЕНА ОФД
      WaitingForOFDResponse = 0x20, // ЕСТЬ ЗАПРОСЫ К ОФД В ОЖИДАНИИ ОТВЕТА
   }
}
