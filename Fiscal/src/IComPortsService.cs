/*
 * Contract for listing the names of available COM ports as strings.
 */
namespace Fiscal
{
    public interface IComPortsService
    {
        string[] GetAvailableComPorts();
    }
}
