namespace Fiscal.Atol10
{
    /// <summary>
    /// The ATOL driver 10 handler, as the switch asks for it.
    /// </summary>
    public interface IAtol10FiscalService : ILocalFiscalService
    {
    }
}
