/*
 * Marker for the VikiPrint printer handler that the switch can route to.
 */
namespace Fiscal.VikiPrint
{
    public interface IVikiPrintFiscalService : ILocalFiscalService
    {
    }
}
