/*
 * Returned by IShtrihFiscalPrinter.ReadCashRegister: a register number, a settable long value and
 * name lookups by number.
 */
namespace Fiscal.Shtrih.PlatformDepended
{
    public interface ICashRegister
    {
        object PlatformObject { get; }
        int Number { get; }
        long Value { get; set; }
        string GetEngName(int number);
        string GetName(int number);
        string GetRusName(int number);
    }
}
