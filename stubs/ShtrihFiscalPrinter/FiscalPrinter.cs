// Stand-in for JavaPOS's jpos.FiscalPrinter control, which SHTRIH-M's ShtrihFiscalPrinter wraps.
// The stand-in's device lives in ShtrihFiscalPrinter; the control only has to exist.
namespace jpos
{
    public class FiscalPrinter
    {
    }
}
