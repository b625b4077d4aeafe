namespace Fiscal.VikiPrint
{
    /// <summary>
    /// Connect settings kept as Newtonsoft JSON in VikiPrintConnectSettings.
    /// </summary>
    public class VikiPrintSettings
    {
        public int ComPortNumber { get; set; }

        public string ComPortName => $"COM{ComPortNumber}";

        public int ComPortSpeed { get; set; } = 57600;
    }
}
