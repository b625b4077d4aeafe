/*
 * Wraps a JavaPOS exception in the project's JposException. It keeps the original exception so
 * ErrorCode and ErrorCodeExtended read live from it.
 */
using Fiscal.Shtrih.Data;
using Fiscal.Shtrih.PlatformDepended;

namespace Fiscal.Shtrih.Windows.PlatformDepended
{
    internal sealed class WindowsJposException : JposException
    {
        readonly jpos.JposException _innerException;
        
        /// <summary>
        /// The message shows both codes cast to enums, so a defined code prints as its member name,
        /// and a code with no member prints as its bare number.
        /// </summary>
        public WindowsJposException(jpos.JposException innerException)
            : base(
                string.Format("{0}, {1}", (JposConst)innerException.getErrorCode(), (FiscalPrinterConst)innerException.getErrorCodeExtended()),
                innerException)
        {
            _innerException = innerException;
        }

        public override int ErrorCode => _innerException.getErrorCode();

        public override int ErrorCodeExtended => _innerException.getErrorCodeExtended();
    }
}
