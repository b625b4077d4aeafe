/*
 * Failure kinds carried by UcsResult: an unknown error or a timeout.
 */
namespace Ucs
{
    public enum UcsError
    {
        UnknownError,
        Timeout
    }
}
