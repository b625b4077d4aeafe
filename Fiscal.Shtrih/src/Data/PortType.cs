/*
 * Port kinds held in ShtrihSettings.PortType; Serial, being 0, is that property's default.
 */
namespace Fiscal.Shtrih.Data
{
    public enum PortType
    {
        Serial = 0,
        Bluetooth = 1,
        Socket = 2
    }
}
