/*
 * Holds device connection and login settings as plain mutable properties, and GetDefaultSettings
 * builds a fresh preset instance. Link fields such as BaudRate, Parity and StopBits sit beside
 * network fields such as IPAddress and IPPort and the two passwords, and some numeric values are
 * typed as strings.
 */
namespace Fiscal.Atol10.Data
{
    public class AtolJsonSettings
    {
        public string AccessPassword { get; set; }
        public bool AutoDisableBluetooth { get; set; }
        public bool AutoEnableBluetooth { get; set; }
        public bool AutoReconnect { get; set; }
        public string BaudRate { get; set; }
        public int Bits { get; set; }
        public string ComFile { get; set; }
        public string IPAddress { get; set; }
        public string IPPort { get; set; }
        public string LibraryPath { get; set; }
        public string MACAddress { get; set; }
        public string Model { get; set; }
        public int OfdChannel { get; set; }
        public int Parity { get; set; }
        public int Port { get; set; }
        public int StopBits { get; set; }
        public string UsbDevicePath { get; set; }
        public string UserPassword { get; set; }

        /// <summary>
        /// Each call returns a new instance, so a caller can edit it without affecting others.
        /// BaudRate, ComFile and Model are filled from integers through ToString, giving "115200",
        /// "1" and "500". AutoReconnect is not assigned and keeps its default of false.
        /// </summary>
        public static AtolJsonSettings GetDefaultSettings()
        {
            return new AtolJsonSettings()
            {
                AccessPassword = string.Empty,
                AutoDisableBluetooth = false,
                AutoEnableBluetooth = true,
                BaudRate = 115200.ToString(),
                Bits = 8,
                ComFile = 1.ToString(),
                IPAddress = "192.168.1.10",
                IPPort = "5555",
                LibraryPath = string.Empty,
                MACAddress = "FF:FF:FF:FF:FF:FF",
                Model = 500.ToString(),
                OfdChannel = 0,
                Parity = 0,
                Port = 1,
                StopBits = 0,
                UsbDevicePath = "auto",
                UserPassword = string.Empty
            };
        }
    }
}
