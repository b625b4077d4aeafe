/*
 * Port property always reads -1; assignments are discarded, nothing stored.
 */
namespace Fiscal
{
    public sealed class NullEthernetOverUsbService : IEthernetOverUsbService
    {
        public int WindowsAtolEouServiceComPort
        {
            get { return -1; }
            set { }
        }
    }
}
