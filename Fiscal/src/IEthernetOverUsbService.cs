/*
 * Exposes one readable and writable integer COM port number, WindowsAtolEouServiceComPort.
 */
namespace Fiscal
{
    public interface IEthernetOverUsbService
    {
        int WindowsAtolEouServiceComPort { get; set; }
    }
}
