/*
 * Reports no serial ports: every call returns a new empty array.
 */
namespace Fiscal
{
    public sealed class NullComPortsService : IComPortsService
    {
        public string[] GetAvailableComPorts()
        {
            return new string[0];
        }
    }
}
