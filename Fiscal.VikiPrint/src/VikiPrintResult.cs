namespace Fiscal.VikiPrint
{
    /// <summary>
    /// A printer answer as VikiPrintExtensions reads it from a raw code.
    /// </summary>
    public class VikiPrintResult
    {
        public VikiPrintResult(bool success, int code, string hexCode, string message)
        {
            Success = success;
            ErrorCode = code;
            Description = message;
        }

        public bool Success { get; }

        public int ErrorCode { get; }

        public string Description { get; }
    }
}
