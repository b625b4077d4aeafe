// Stand-in for SHTRIH-M's com.shtrih.fiscalprinter.FontNumber: a device font number (1 normal,
// 2 double width, ... up to 7).
namespace com.shtrih.fiscalprinter
{
    public class FontNumber
    {
        internal readonly int Value;

        public FontNumber(int value)
        {
            Value = value;
        }

        public override string ToString() => Value.ToString();
    }
}
