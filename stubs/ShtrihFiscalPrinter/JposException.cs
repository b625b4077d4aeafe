// Stand-in for JavaPOS's jpos.JposException as SHTRIH-M's driver throws it: an error code
// (JPOS_E_*, 114 = JPOS_E_EXTENDED) and an extended code (JPOS_EFPTR_*, e.g. 224 day end required).
using System;

namespace jpos
{
    public class JposException : Exception
    {
        private readonly int _errorCode;
        private readonly int _errorCodeExtended;

        internal JposException(int errorCode, int errorCodeExtended, string description)
            : base(description)
        {
            _errorCode = errorCode;
            _errorCodeExtended = errorCodeExtended;
        }

        public int getErrorCode() => _errorCode;

        public int getErrorCodeExtended() => _errorCodeExtended;
    }
}
