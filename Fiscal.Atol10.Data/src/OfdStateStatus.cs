namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Количество кассовых документов, которые ещё не отправлены в ОФД.
    /// </summary>
    public class OfdStateStatus
    {
        /// <summary>
        ///     Количество документов ожидающих отправки
        /// </summary>
        public int NotSentCount { get; set; }

        /// <summary>
        ///     Дата первого документа, ожидающего отправки
        /// </summary>
        public string NotSentFirstDocDateTime { get; set; }

        /// <summary>
        ///     Номер первого документа, ожидающего отправки
        /// </summary>
        public int NotSentFirstDocNumber { get; set; }
    }
}
