using System.Collections.Generic;
using System.Linq;

namespace Ucs
{
    /// <summary>
    /// A terminal frame: message class and code (2 characters), terminal id (10), data length
    /// (2 hex digits) and the data.
    /// </summary>
    public class UcsMessage
    {
        private static readonly Dictionary<UcsOperationType, string> Codes = new Dictionary<UcsOperationType, string>
        {
            { UcsOperationType.Payment, "10" },
            { UcsOperationType.Credit, "14" },
            { UcsOperationType.ReversalOfSale, "1A" },
            { UcsOperationType.GetTransactionDetails, "20" },
            { UcsOperationType.FinalizeDayTotalsRequest, "21" },
            { UcsOperationType.GetReport, "25" },
            { UcsOperationType.Login, "30" },
            { UcsOperationType.PrintLine, "32" },
            { UcsOperationType.InitialResponseOK, "50" },
            { UcsOperationType.InitialResponseRequiresLoginFirst, "51" },
            { UcsOperationType.InitialResponseNoPreviousTransactionWithThisNumber, "54" },
            { UcsOperationType.InitialResponseErrorParsingRequest, "5X" },
            { UcsOperationType.AuthorizationResponse, "60" }
        };

        public UcsOperationType OperationType { get; set; }

        public string DataLength { get; set; }

        public string Data { get; set; }

        public static string CreateMessage(UcsOperationType type, string terminalId, string dataLengthHex, string data)
        {
            return Codes[type] + terminalId + dataLengthHex + data;
        }

        /// <summary>
        /// A frame too short for its header gives blank fields; an unknown class and code gives
        /// an operation type that is none of the named ones.
        /// </summary>
        public static UcsMessage ParseMessage(string frame)
        {
            frame = frame ?? string.Empty;
            var code = frame.Length >= 2 ? frame.Substring(0, 2) : frame;
            var known = Codes.Where(c => c.Value == code).Select(c => (UcsOperationType?)c.Key).FirstOrDefault();
            return new UcsMessage
            {
                OperationType = known ?? (UcsOperationType)(-1),
                DataLength = frame.Length >= 14 ? frame.Substring(12, 2) : string.Empty,
                Data = frame.Length > 14 ? frame.Substring(14) : string.Empty
            };
        }
    }
}
