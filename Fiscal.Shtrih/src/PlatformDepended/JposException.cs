/*
 * Abstract exception whose subclasses must supply an error code and an extended one, passing
 * message and cause to Exception.
 */
namespace Fiscal.Shtrih.PlatformDepended
{
    using System;

    public abstract class JposException : Exception
    {
        public abstract int ErrorCode { get; }
        public abstract int ErrorCodeExtended { get; }

        protected JposException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
