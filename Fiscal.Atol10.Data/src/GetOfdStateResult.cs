namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние обмена с ОФД
    /// </summary>
    public class GetOfdStateResult
    {
        /// <summary>
        ///     Ошибки обмена с ОФД
        /// </summary>
        public OfdStateErrors Errors { get; set; }

        /// <summary>
        ///     Количество кассовых документов, ещё не отправленных в ОФД в соответствии с нумерацией в ФН
        /// </summary>
        public OfdStateStatus Status { get; set; }
    }
}
