namespace Fiscal.Briririx
{
    public interface IShtrihFiscalService : ILocalFiscalService
    {
    }
}
