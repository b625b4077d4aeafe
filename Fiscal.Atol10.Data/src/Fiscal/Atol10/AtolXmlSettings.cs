/*
 * Gives typed read/write access to an XML settings document whose root holds child elements
 * identified by a name attribute. The constructor finds each needed element once and caches it in
 * a readonly field. Every property then reads or writes that element's Value, so edits go straight
 * into SettingsXml. Integer properties parse on get and format on set. TTYSuffix, Pid and Vid may
 * be missing from the input; the constructor appends them, which changes the document the caller
 * passed in, since it is the same object.
 */
using System.Linq;
using System.Xml.Linq;

namespace Fiscal.Atol10
{
    public class AtolXmlSettings
    {
        #region Utility fields

        /// <summary>
        /// Same XDocument object the constructor received. The cached elements are nodes of it, so
        /// assigning a different document to this field later does not move the properties over to
        /// it.
        /// </summary>
        public XDocument SettingsXml;


        /// <summary>
        /// Each property works through one of these references. They point at nodes inside
        /// SettingsXml, and that is why property setters change the document.
        /// </summary>
        private readonly XElement _ttySuffix;
        private readonly XElement _model;
        private readonly XElement _protocol;
        private readonly XElement _port;
        private readonly XElement _accessPassword;
        private readonly XElement _userPassword;
        private readonly XElement _ofdConnection;
        private readonly XElement _parity;
        private readonly XElement _stopBits;
        private readonly XElement _macAddress;
        private readonly XElement _ipAddress;
        private readonly XElement _ipPort;
        private readonly XElement _bitsInByte;
        private readonly XElement _baudRate;
        private readonly XElement _pId;
        private readonly XElement _vId;
        private readonly XElement _deviceName;
        #endregion

        #region Ctor

        /// <summary>
        /// The document must have a root. Each lookup reads Attribute("name").Value, so a child
        /// element with no name attribute throws NullReferenceException as soon as a search reaches
        /// it.
        /// </summary>
        public AtolXmlSettings(XDocument settings)
        {
            SettingsXml = settings;

            // First throws InvalidOperationException if no child has this name. With duplicate
            // names, the earliest one in document order is used.
            _model = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Model");
            _protocol = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Protocol");
            _port = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Port");
            _accessPassword = SettingsXml.Root.Nodes().OfType<XElement>()
                .First(t => t.Attribute("name").Value == "AccessPassword");
            _userPassword = SettingsXml.Root.Nodes().OfType<XElement>()
                .First(t => t.Attribute("name").Value == "UserPassword");
            // XML names and property names differ in places: "OfdPort" backs OfdConnection, "Bits"
            // backs BitsInByte, and "Pid"/"Vid" back PId/VId.
            _ofdConnection = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "OfdPort");
            _parity = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Parity");
            _stopBits = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "StopBits");
            _macAddress = SettingsXml.Root.Nodes().OfType<XElement>()
                .First(t => t.Attribute("name").Value == "MACAddress");
            _ipAddress = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "IPAddress");
            _ipPort = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "IPPort");
            _bitsInByte = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Bits");
            _baudRate = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "BaudRate");
            _deviceName = SettingsXml.Root.Nodes().OfType<XElement>()
                .First(t => t.Attribute("name").Value == "DeviceName");

            // FirstOrDefault returns null instead of throwing, so these three entries are optional
            // in the input.
            _pId = SettingsXml.Root.Nodes().OfType<XElement>().FirstOrDefault(t => t.Attribute("name").Value == "Pid");
            _vId = SettingsXml.Root.Nodes().OfType<XElement>().FirstOrDefault(t => t.Attribute("name").Value == "Vid");
            _ttySuffix = SettingsXml.Root.Nodes().OfType<XElement>().FirstOrDefault(t => t.Attribute("name").Value == "TTYSuffix");

            // The new element is named value, carries name="TTYSuffix" and has no text. It is
            // added as the root's last child, so a later lookup can find it.
            if (_ttySuffix == null)
            {
                var t = new XElement("value", string.Empty);
                t.SetAttributeValue("name", "TTYSuffix");
                SettingsXml.Root.Add(t);
            }
            if (_pId == null)
            {
                var t = new XElement("value", string.Empty);
                t.SetAttributeValue("name", "Pid");
                SettingsXml.Root.Add(t);
            }
            if (_vId == null)
            {
                var t = new XElement("value", string.Empty);
                t.SetAttributeValue("name", "Vid");
                SettingsXml.Root.Add(t);
            }

            // Looking these up again after the additions means each of the three fields holds an
            // element that is attached to the document. It is either the original element or the
            // one just appended.
            _ttySuffix = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "TTYSuffix");
            _pId = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Pid");
            _vId = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Vid");
        }
        #endregion

        #region KKT Params

        /// <summary>
        /// int.Parse throws FormatException when the stored text is not an integer and
        /// OverflowException when it is outside the int range. The setter writes value.ToString(),
        /// for example 500 becomes "500".
        /// </summary>
        public int Model
        {
            get { return int.Parse(_model.Value); }
            set { _model.Value = value.ToString(); }
        }

        public int Protocol
        {
            get { return int.Parse(_protocol.Value); }
            set { _protocol.Value = value.ToString(); }
        }

        public string Port
        {
            get { return _port.Value; }

            set { _port.Value = value; }
        }

        public string AccessPassword
        {
            get { return _accessPassword.Value; }
            set { _accessPassword.Value = value; }
        }

        public string UserPassword
        {
            get { return _userPassword.Value; }
            set { _userPassword.Value = value; }
        }

        public string OfdConnection
        {
            get { return _ofdConnection.Value; }
            set { _ofdConnection.Value = value; }
        }

        public int Parity
        {
            get { return int.Parse(_parity.Value); }
            set { _parity.Value = value.ToString(); }
        }

        public int StopBits
        {
            get { return int.Parse(_stopBits.Value); }
            set { _stopBits.Value = value.ToString(); }
        }

        public string MacAddress
        {
            get { return _macAddress.Value; }
            set { _macAddress.Value = value; }
        }

        public string IpAddress
        {
            get { return _ipAddress.Value; }
            set { _ipAddress.Value = value; }
        }

        public string IpPort
        {
            get { return _ipPort.Value; }
            set { _ipPort.Value = value; }
        }
        
        public int BitsInByte
        {
            get { return int.Parse(_bitsInByte.Value); }
            set { _bitsInByte.Value = value.ToString(); }
        }

        public int BaudRate
        {
            get { return int.Parse(_baudRate.Value); }
            set { _baudRate.Value = value.ToString(); }
        }

        /// <summary>
        /// Never null after construction, because the constructor ensures a Pid element exists. An
        /// appended entry has no text until it is set.
        /// </summary>
        public string PId
        {
            get { return _pId.Value; }
            set { _pId.Value = value; }
        }

        public string VId
        {
            get { return _vId.Value; }
            set { _vId.Value = value; }
        }

        public string DeviceName
        {
            get { return _deviceName.Value; }

            set { _deviceName.Value = value; }
        }

        public string TtySuffix
        {
            get { return _ttySuffix.Value; }
            set { _ttySuffix.Value = value; }
        }
        #endregion
    }
}
