/*
 * Serial speeds whose values equal the rate itself, so (int)BaudRate.Rate9600 yields 9600
 * directly.
 */
namespace Fiscal.Shtrih.Data
{
    public enum BaudRate
    {
        Rate2400 = 2400,
        Rate4800 = 4800,
        Rate9600 = 9600,
        Rate19200 = 19200,
        Rate38400 = 38400,
        Rate57600 = 57600,
        Rate115200 = 115200,
        Rate230400 = 230400,
        Rate460800 = 460800
    }
}
