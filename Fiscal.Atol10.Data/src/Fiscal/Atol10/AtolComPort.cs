/*
 * Holds two integer settings, AtolMainPort and AtolOfdPort, with no logic.
 */
namespace Fiscal.Atol10
{
    public class AtolComPort
    {
        public int AtolMainPort { get; set; }
        public int AtolOfdPort { get; set; }
    }
}
