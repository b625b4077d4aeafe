/*
 * Marker for the Shtrih printer handler that the switch can route to.
 */
namespace Fiscal.Shtrih
{
    public interface IShtrihFiscalService : ILocalFiscalService
    {
    }
}
