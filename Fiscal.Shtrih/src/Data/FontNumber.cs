/*
 * Font numbers taken by PrintText and GetTextLength; no member has value 5.
 */
namespace Fiscal.Shtrih.Data
{
    public enum FontNumber
    {
        NormalFont = 1,
        DoubleFont = 2,
        SmallBoldFont = 3,
        BoldFont = 4,
        ItalicFont = 6,
        TimesFont = 7
    }
}
