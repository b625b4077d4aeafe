/*
 * Marker for a Lanvarel printer handler that the switch can route to.
 */
namespace Fiscal.Lanvarel
{
   public interface ILanvarelFiscalService : ILocalFiscalService
   {
   }
}
