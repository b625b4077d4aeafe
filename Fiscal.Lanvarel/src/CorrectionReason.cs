namespace Fiscal.Lanvarel
{
   // Причина коррекции
   public enum CorrectionReason
   {
      /// <summary>
      /// Numbered from zero in sequence; the numbers are the register's codes, not list positions.
      /// </summary>
      Register = 0, // РЕГИСТРАЦИЯ/ПЕРЕРЕГИСТРАЦИЯ
      ChangeFN = 1, // ЗАМЕНА Фискального накопителя
      ChangeOFD = 2, // СМЕНА настроек взаимодействия с ОФД
      ChangeUserAttr = 3, // СМЕНА ПОЛЬЗОВАТЕЛЬСКИХ РЕКВИЗИТОВ
      ChangeKKTSettings = 4, // СМЕНА настроек ККТ
   }
}
