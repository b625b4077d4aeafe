namespace Fiscal.Lanvarel
{
   // Тип оплаты
   public enum PayType
   {
      /// <summary>
      /// Order differs from the payment entries in Counter (Tare is 8 there, Voucher is 9), so do
      /// not cast between the two.
      /// </summary>
      Cash = 0, // Наличные
      Card = 1, // Безналичные
      Bank = 2, // Оплата банковской картой
      Voucher = 3, // Сертификат
      Tare = 4, // Тарой
   }
}
