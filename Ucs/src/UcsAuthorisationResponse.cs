namespace Ucs
{
    /// <summary>
    /// The terminal's authorisation answer (class and code 60), read from the whole frame. After
    /// the 14-character header the data holds: operation type (1), amount (12), currency (3),
    /// date and time (14), merchant id (15), reference number (12), response code (2),
    /// authorisation code (6), card number (19), card expiry (5), then the length (2 hex) and
    /// text of a message.
    /// </summary>
    public class UcsAuthorisationResponse
    {
        private const int DataStart = 14;

        public UcsAuthorisationResponse(string frame)
        {
            frame = frame ?? string.Empty;
            AlphaOperationType = Field(frame, 0, 1);
            UniqueReferenceNumber = Field(frame, 45, 12);
            ResponseCode = Field(frame, 57, 2);
        }

        /// <summary>
        /// "9" means the operation was cancelled on the terminal only and needs voice
        /// authorisation.
        /// </summary>
        public string AlphaOperationType { get; }

        public string UniqueReferenceNumber { get; }

        /// <summary>
        /// "00" approves the operation.
        /// </summary>
        public string ResponseCode { get; }

        private static string Field(string frame, int offset, int length)
        {
            var start = DataStart + offset;
            return frame.Length >= start + length ? frame.Substring(start, length) : string.Empty;
        }
    }
}
