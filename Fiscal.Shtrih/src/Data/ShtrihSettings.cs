/*
 * Connection settings passed to IShtrihFiscalPrinter.ConfigurePortType; left unset they give a
 * serial port with an empty name at 115200 baud, baud search on and port search off.
 */
namespace Fiscal.Shtrih.Data
{
    public sealed class ShtrihSettings
    {
        public PortType PortType { get; set; }
        public string PortName { get; set; } = string.Empty;
        public BaudRate BaudRate { get; set; } = BaudRate.Rate115200;
        public bool SearchByBaudRateEnabled { get; set; } = true;
        public ProtocolType ProtocolType { get; set; }
        public bool SearchByPortEnabled { get; set; }
    }
}
