// Stand-in for the 1C scale driver's COM class Scale1C54 (a Windows COM server that cannot be
// had here). Compiled into Scale1CConnector's assembly as a linked file, since it implements its IScale1CC.
// The weight lying on the platform is the environment variable SCALE1C_WEIGHT (kilograms, point
// as decimal separator), read at each ReadWeight as the driver reads the scale. Every call is
// appended as one line to the file named by STUB_JOURNAL when that is set.
using System;
using System.Globalization;
using System.IO;

namespace Scale1CConnector
{
    public class Scale1C54 : IScale1CC
    {
        // OPOS-style result codes of the driver.
        private const int ErrorDisabled = 105;
        private const int ErrorTimeout = 112;

        private bool _settingsLoaded;
        private bool _deviceEnabled;
        private double _weight;

        public int LoadDevicesSettings()
        {
            _settingsLoaded = true;
            Journal("LoadDevicesSettings SCALE1C_WEIGHT=" + Platform());
            return 0;
        }

        public int ShowProperties()
        {
            Journal("ShowProperties loaded=" + _settingsLoaded + " enabled=" + _deviceEnabled + " SCALE1C_WEIGHT=" + Platform());
            return 0;
        }

        public int ReadWeight()
        {
            string platform = Platform();
            Journal("ReadWeight enabled=" + _deviceEnabled + " SCALE1C_WEIGHT=" + platform);
            if (!_deviceEnabled)
            {
                return ErrorDisabled;
            }
            if (string.IsNullOrEmpty(platform))
            {
                // Nothing answers on the scale's line: no stable weight before the timeout.
                return ErrorTimeout;
            }
            _weight = double.Parse(platform, CultureInfo.InvariantCulture);
            return 0;
        }

        public double Weight
        {
            get
            {
                Journal("get_Weight -> " + _weight.ToString(CultureInfo.InvariantCulture));
                return _weight;
            }
            set
            {
                Journal("set_Weight " + value.ToString(CultureInfo.InvariantCulture));
                _weight = value;
            }
        }

        public bool DeviceEnabled
        {
            get
            {
                Journal("get_DeviceEnabled -> " + _deviceEnabled);
                return _deviceEnabled;
            }
            set
            {
                Journal("set_DeviceEnabled " + value);
                _deviceEnabled = value;
            }
        }

        private static string Platform()
        {
            return Environment.GetEnvironmentVariable("SCALE1C_WEIGHT");
        }

        private static void Journal(string line)
        {
            string path = Environment.GetEnvironmentVariable("STUB_JOURNAL");
            if (!string.IsNullOrEmpty(path))
            {
                File.AppendAllText(path, "Scale1C54." + line + Environment.NewLine);
            }
        }
    }
}
