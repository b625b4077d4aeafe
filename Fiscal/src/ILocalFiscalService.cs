namespace Fiscal
{
    /// <summary>
    /// A fiscal service that drives one printer family directly; the switch routes to these.
    /// </summary>
    public interface ILocalFiscalService : IFiscalService
    {
    }
}
