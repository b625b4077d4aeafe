/*
 * Marker for a Modulkassa printer handler that the switch can route to.
 */
namespace Fiscal.Modulkassa
{
    public interface IModulkassaFiscalService : ILocalFiscalService
    {
    }
}
