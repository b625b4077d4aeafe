/*
 * Outcome of a terminal call: success flag, text data, error kind.
 */
namespace Ucs
{
    public class UcsResult
    {
        public bool Success { get; set; }

        public string Data { get; set; }

        public UcsError ErrorCode { get; set; }
    }
}
