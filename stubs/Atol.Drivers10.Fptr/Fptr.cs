/*
 * Keeps the register's whole state in memory, so no device, fiscal storage or OFD is reached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Atol.Drivers10.Fptr
{
    /// <summary>
    /// Stand-in for ATOL's driver-10 wrapper class Fptr and the native fptr10 under it, playing a
    /// register: a connection, a shift (opened, closed, expired after ATOL_STUB_SHIFT_HOURS, 24 by
    /// default), one receipt at a time, the cash in the drawer, document numbers and the documents
    /// not yet sent to the OFD. Input parameters hold until the next method call, which uses and
    /// clears them; answers go to output parameters. Refusals set errorCode/errorDescription with
    /// the driver's numbers. Every call, with its parameters, is appended as one line to the file
    /// named by STUB_JOURNAL when that is set.
    /// </summary>
    public class Fptr
    {
        private const int ConnectionDisabled = 1, InvalidSettings = 9, NotSupported = 11, InvalidParam = 13,
            NotFullyPaid = 66, ShiftExpired = 68, ClosedShift = 73, NoCash = 80, ClosedReceipt = 81,
            OpenedReceipt = 82, OpenedShift = 83, FnInvalidState = 117;

        private readonly Dictionary<int, object> _input = new Dictionary<int, object>();
        private readonly Dictionary<int, object> _output = new Dictionary<int, object>();
        private readonly Dictionary<int, string> _deviceSettings = new Dictionary<int, string>();
        private readonly DateTime _fnValidity = DateTime.Today.AddMonths(15);
        private string _settings = JsonConvert.SerializeObject(new
        {
            Model = "500", Port = 1, ComFile = "1", BaudRate = "115200", Bits = 8, Parity = 0, StopBits = 0,
            IPAddress = "", IPPort = "5555", UsbDevicePath = "auto", OfdChannel = 0, AccessPassword = "", UserPassword = ""
        });
        private bool _opened;
        private int _errorCode;
        private string _errorDescription = "Ошибок нет";
        private string _note;
        private TimeSpan _clockOffset;
        private bool _shiftOpened, _archiveClosed;
        private DateTime _shiftExpires;
        private int _shiftNumber, _documentNumber, _receiptsInShift, _unsent;
        private DateTime _firstUnsent;
        private decimal _cash;
        private bool _drawerOpened;
        private Receipt _receipt;

        private sealed class Receipt
        {
            public int Type;
            public bool Electronically;
            public string Contact;
            public decimal Total;
            public readonly Dictionary<int, decimal> Payments = new Dictionary<int, decimal>();
        }

        private DateTime Now => DateTime.Now + _clockOffset;
        private bool ShiftExpiredNow => _shiftOpened && Now >= _shiftExpires;

        public Fptr()
        {
            Journal("Fptr");
        }

        #region Parameters

        public void setParam(int paramId, string value) => _input[paramId] = value;
        public void setParam(int paramId, uint value) => _input[paramId] = value;
        public void setParam(int paramId, int value) => _input[paramId] = value;
        public void setParam(int paramId, double value) => _input[paramId] = value;
        public void setParam(int paramId, bool value) => _input[paramId] = value;
        public void setParam(int paramId, DateTime value) => _input[paramId] = value;
        public void setParam(int paramId, byte[] value) => _input[paramId] = value;

        public uint getParamInt(int paramId) => Read(paramId, 0u, v => Convert.ToUInt32(v));
        public bool getParamBool(int paramId) => Read(paramId, false, v => (bool)v);
        public string getParamString(int paramId) => Read(paramId, string.Empty, v => Convert.ToString(v, CultureInfo.InvariantCulture));
        public DateTime getParamDateTime(int paramId) => Read(paramId, default(DateTime), v => (DateTime)v);
        public byte[] getParamByteArray(int paramId) => Read(paramId, new byte[0], v => (byte[])v);

        private T Read<T>(int paramId, T empty, Func<object, T> convert)
        {
            var value = _output.TryGetValue(paramId, out var v) ? convert(v) : empty;
            Journal("get " + paramId + " -> " + Format(value));
            return value;
        }

        private decimal Number(int paramId) => Convert.ToDecimal(_input[paramId], CultureInfo.InvariantCulture);
        private bool Flag(int paramId) => _input.TryGetValue(paramId, out var v) && (bool)v;

        #endregion

        #region Errors and journal

        public int errorCode()
        {
            Journal("errorCode -> " + _errorCode);
            return _errorCode;
        }

        public string errorDescription()
        {
            Journal("errorDescription -> " + _errorDescription);
            return _errorDescription;
        }

        /// <summary>
        /// Runs one method: journals it with its input parameters, refuses without a connection
        /// where asked, keeps the error state and clears the inputs.
        /// </summary>
        private int Call(string name, bool needsConnection, Func<int> action)
        {
            var line = name + string.Concat(_input.Select(p => " " + p.Key + "=" + Format(p.Value)));
            int result;
            try
            {
                result = needsConnection && !_opened ? Fail(ConnectionDisabled, "Соединение не установлено") : action();
                if (result == FptrConstants.LIBFPTR_OK)
                {
                    _errorCode = 0;
                    _errorDescription = "Ошибок нет";
                }
            }
            catch (KeyNotFoundException)
            {
                result = Fail(InvalidParam, "Не задан обязательный параметр");
            }
            _input.Clear();
            Journal(line + (result == FptrConstants.LIBFPTR_OK ? _note : " -> " + _errorCode + " " + _errorDescription));
            _note = null;
            return result;
        }

        private int Fail(int code, string description)
        {
            _errorCode = code;
            _errorDescription = description;
            return -1;
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case DateTime d: return d.ToString("s", CultureInfo.InvariantCulture);
                case byte[] b: return BitConverter.ToString(b);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return Convert.ToString(value);
            }
        }

        private static void Journal(string line)
        {
            var path = Environment.GetEnvironmentVariable("STUB_JOURNAL");
            if (!string.IsNullOrEmpty(path))
                File.AppendAllText(path, line + Environment.NewLine);
        }

        #endregion

        #region Connection and settings

        public string getSettings()
        {
            Journal("getSettings -> " + _settings);
            return _settings;
        }

        public int setSettings(string settings) => Call("setSettings " + settings, false, () =>
        {
            try
            {
                JObject.Parse(settings);
            }
            catch (JsonException)
            {
                return Fail(InvalidSettings, "Неверные настройки");
            }
            _settings = settings;
            return 0;
        });

        /// <summary>
        /// The real driver connects to the register with the current settings and fails when it
        /// cannot reach it. This stub only marks the connection open, never reads the settings and
        /// never fails.
        /// </summary>
        public int open() => Call("open", false, () => { _opened = true; return 0; });

        public int close() => Call("close", false, () => { _opened = false; return 0; });

        public int utilMapping() => Call("utilMapping", false, () =>
        {
            string[][] mapping;
            switch ((string)_input[65652])
            {
                case "Model": mapping = new[] { new[] { "500", "Автоматически" }, new[] { "67", "АТОЛ 11Ф" }, new[] { "61", "АТОЛ 30Ф" }, new[] { "75", "АТОЛ 60Ф" } }; break;
                case "BaudRate": mapping = new[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" }.Select(b => new[] { b, b }).ToArray(); break;
                case "Port": mapping = new[] { new[] { "0", "COM" }, new[] { "1", "USB" }, new[] { "2", "TCP/IP" }, new[] { "3", "Bluetooth" } }; break;
                case "OfdChannel": mapping = new[] { new[] { "0", "Нет" }, new[] { "1", "USB (EoU)" }, new[] { "2", "Протокол ККТ (EoT)" } }; break;
                case "Bits": mapping = new[] { new[] { "7", "7" }, new[] { "8", "8" } }; break;
                case "StopBits": mapping = new[] { new[] { "0", "1" }, new[] { "1", "1.5" }, new[] { "2", "2" } }; break;
                case "Parity": mapping = new[] { new[] { "0", "Нет" }, new[] { "1", "Нечетность" }, new[] { "2", "Четность" }, new[] { "3", "Единица" }, new[] { "4", "Ноль" } }; break;
                default: return Fail(InvalidParam, "Неверный ключ");
            }
            _output[65653] = JsonConvert.SerializeObject(mapping.Select(m => new { key = m[0], description = m[1] }));
            return 0;
        });

        /// <summary>
        /// The real driver sets the register's clock. Here only an offset from the computer's clock
        /// is kept, and Now applies it.
        /// </summary>
        public int writeDateTime() => Call("writeDateTime", true, () =>
        {
            _clockOffset = (DateTime)_input[65590] - DateTime.Now;
            return 0;
        });

        public int writeDeviceSetting() => Call("writeDeviceSetting", true, () =>
        {
            _deviceSettings[Convert.ToInt32(_input[65650])] = (string)_input[65651];
            return 0;
        });

        public int readDeviceSetting() => Call("readDeviceSetting", true, () =>
        {
            _output[65651] = _deviceSettings.TryGetValue(Convert.ToInt32(_input[65650]), out var value) ? value : string.Empty;
            return 0;
        });

        /// <summary>
        /// The real driver starts exchange with the OFD. Here nothing is sent, and the unsent count
        /// and first-unsent date only grow.
        /// </summary>
        public int enableOfdChannel() => Call("enableOfdChannel", true, () => 0);

        public int operatorLogin() => Call("operatorLogin", true, () => 0);

        #endregion

        #region Queries

        /// <summary>
        /// Only two query kinds answer here, and any other gives error 11, where the real driver
        /// reports many more kinds from the device.
        /// </summary>
        public int queryData() => Call("queryData", true, () =>
        {
            switch (Convert.ToInt32(_input[65587]))
            {
                case 0:
                    _output[65601] = 48u;
                    _output[65592] = ShiftState;
                    _output[65598] = (uint)_documentNumber;
                    return 0;
                case 14:
                    _output[65592] = ShiftState;
                    _output[65599] = (uint)_shiftNumber;
                    _output[65590] = _shiftExpires;
                    return 0;
                default:
                    return Fail(NotSupported, "Не поддерживается в данной версии");
            }
        });

        private uint ShiftState => !_shiftOpened ? 0u : ShiftExpiredNow ? 2u : 1u;

        /// <summary>
        /// Only three kinds answer here, with fixed or counted values (the storage validity is
        /// always 15 months after the day this object was made). The real driver reads these from
        /// the fiscal storage and supports more kinds.
        /// </summary>
        public int fnQueryData() => Call("fnQueryData", true, () =>
        {
            switch (Convert.ToInt32(_input[65622]))
            {
                case 1:
                    _output[65625] = (uint)_unsent;
                    _output[65590] = _unsent > 0 ? _firstUnsent : default(DateTime);
                    return 0;
                case 8:
                    _output[65590] = _fnValidity;
                    return 0;
                case 9:
                    _output[1209] = 120u;
                    return 0;
                default:
                    return Fail(NotSupported, "Не поддерживается в данной версии");
            }
        });

        /// <summary>
        /// Packs the given tags as tag, length (two bytes each, little-endian) and value: text as
        /// UTF-8, a date as Unix seconds.
        /// </summary>
        public int utilFormTlv() => Call("utilFormTlv", false, () =>
        {
            var tlv = new List<byte>();
            foreach (var p in _input.OrderBy(p => p.Key))
            {
                var value = p.Value is DateTime d
                    ? BitConverter.GetBytes((uint)(d - new DateTime(1970, 1, 1)).TotalSeconds)
                    : Encoding.UTF8.GetBytes(Format(p.Value));
                tlv.AddRange(BitConverter.GetBytes((ushort)p.Key));
                tlv.AddRange(BitConverter.GetBytes((ushort)value.Length));
                tlv.AddRange(value);
            }
            _output[65624] = tlv.ToArray();
            return 0;
        });

        #endregion

        #region Shift and fiscal documents

        private int Document(bool fiscal)
        {
            _documentNumber++;
            if (fiscal && _unsent++ == 0)
                _firstUnsent = Now;
            return _documentNumber;
        }

        private int OpenShift()
        {
            if (_archiveClosed)
                return Fail(FnInvalidState, "Архив ФН закрыт");
            if (_shiftOpened)
                return Fail(OpenedShift, "Смена открыта - операция невозможна");
            var hours = Environment.GetEnvironmentVariable("ATOL_STUB_SHIFT_HOURS");
            _shiftOpened = true;
            _shiftNumber++;
            _receiptsInShift = 0;
            _shiftExpires = Now.AddHours(string.IsNullOrEmpty(hours) ? 24 : double.Parse(hours, CultureInfo.InvariantCulture));
            return 0;
        }

        private int CloseShift()
        {
            if (!_shiftOpened)
                return Fail(ClosedShift, "Смена закрыта - операция невозможна");
            if (_receipt != null)
                return Fail(OpenedReceipt, "Чек открыт - операция невозможна");
            _shiftOpened = false;
            return 0;
        }

        /// <summary>
        /// A receipt or cash operation needs an open shift that has not expired.
        /// </summary>
        private int CheckShift()
        {
            if (!_shiftOpened)
                return Fail(ClosedShift, "Смена закрыта - операция невозможна");
            if (ShiftExpiredNow)
                return Fail(ShiftExpired, "Смена превысила 24 часа");
            return 0;
        }

        /// <summary>
        /// The real driver prints the requested report. Here nothing is printed: closing the shift
        /// only counts a fiscal document, the other two accepted kinds only check that no receipt
        /// is open, and the rest give error 11.
        /// </summary>
        public int report() => Call("report", true, () =>
        {
            switch (Convert.ToInt32(_input[65546]))
            {
                case 0:
                    var result = CloseShift();
                    if (result == 0)
                        _note = " -> shift " + _shiftNumber + " closed, document " + Document(true);
                    return result;
                case 1:
                case 6: return _receipt != null ? Fail(OpenedReceipt, "Чек открыт - операция невозможна") : 0;
                default: return Fail(NotSupported, "Не поддерживается в данной версии");
            }
        });

        public int checkDocumentClosed() => Call("checkDocumentClosed", true, () =>
        {
            _output[65644] = _receipt == null;
            return 0;
        });

        /// <summary>
        /// The JSON tasks: the task comes in parameter 65645 and its answer goes out in it.
        /// </summary>
        public int processJson() => Call("processJson", true, () =>
        {
            var task = JObject.Parse((string)_input[65645]);
            object answer;
            int result;
            switch ((string)task["type"])
            {
                case "getShiftStatus":
                    answer = new { shiftStatus = new { status = ShiftName, number = _shiftOpened ? _shiftNumber : 0, expiredTime = _shiftOpened ? _shiftExpires.ToString("s") : null } };
                    break;
                case "getDeviceStatus":
                    answer = new { deviceStatus = new { blocked = false, coverOpened = false, currentDateTime = Now.ToString("s"), fiscal = true, fnFiscal = !_archiveClosed, fnPresent = true, paperPresent = true, cashDrawerOpened = _drawerOpened, shift = ShiftName } };
                    break;
                case "getCashDrawerStatus":
                    answer = new { counters = new { cashSum = _cash }, cashDrawerStatus = new { cashDrawerOpened = _drawerOpened } };
                    break;
                case "openShift":
                    if ((result = OpenShift()) != 0)
                        return result;
                    answer = FiscalParams();
                    break;
                case "closeShift":
                    if ((result = CloseShift()) != 0)
                        return result;
                    answer = FiscalParams();
                    break;
                case "reportX":
                    answer = new { };
                    break;
                case "openCashDrawer":
                    _drawerOpened = true;
                    answer = new { };
                    break;
                case "cashIn":
                case "cashOut":
                    var sum = (decimal)task["cashSum"];
                    var cashIn = (string)task["type"] == "cashIn";
                    if ((result = CheckShift()) != 0)
                        return result;
                    if (_receipt != null)
                        return Fail(OpenedReceipt, "Чек открыт - операция невозможна");
                    if (!cashIn && sum > _cash)
                        return Fail(NoCash, "Наличных в кассе недостаточно");
                    _cash += cashIn ? sum : -sum;
                    Document(false);
                    answer = new { cashSum = _cash };
                    break;
                case "closeArchive":
                    if (_receipt != null)
                        return Fail(OpenedReceipt, "Чек открыт - операция невозможна");
                    if (_archiveClosed)
                        return Fail(FnInvalidState, "Архив ФН закрыт");
                    _shiftOpened = false;
                    _archiveClosed = true;
                    answer = FiscalParams();
                    break;
                default:
                    return Fail(NotSupported, "Не поддерживается в данной версии");
            }
            _output[65645] = JsonConvert.SerializeObject(answer, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return 0;
        });

        private string ShiftName => !_shiftOpened ? "closed" : ShiftExpiredNow ? "expired" : "opened";

        private object FiscalParams() => new
        {
            fiscalParams = new
            {
                fiscalDocumentNumber = Document(true),
                fiscalDocumentDateTime = Now.ToString("s"),
                shiftNumber = _shiftNumber,
                receiptsCount = _receiptsInShift
            }
        };

        #endregion

        #region Receipts

        public int openReceipt() => Call("openReceipt", true, () =>
        {
            int result;
            if (_archiveClosed)
                return Fail(FnInvalidState, "Архив ФН закрыт");
            if ((result = CheckShift()) != 0)
                return result;
            if (_receipt != null)
                return Fail(OpenedReceipt, "Чек открыт - операция невозможна");
            _receipt = new Receipt { Type = Convert.ToInt32(_input.TryGetValue(65545, out var type) ? type : 1), Electronically = Flag(65572),
                Contact = _input.TryGetValue(1008, out var contact) ? (string)contact : null };
            return 0;
        });

        public int registration() => Call("registration", true, () =>
        {
            if (_receipt == null)
                return Fail(ClosedReceipt, "Чек закрыт - операция невозможна");
            _receipt.Total += _input.ContainsKey(65634)
                ? Number(65634)
                : Math.Round(Number(65632) * Number(65633), 2, MidpointRounding.AwayFromZero);
            return 0;
        });

        /// <summary>
        /// Takes a payment of the given type and sum.
        /// </summary>
        public int payment() => Call("payment", true, () =>
        {
            if (_receipt == null)
                return Fail(ClosedReceipt, "Чек закрыт - операция невозможна");
            if (!_input.ContainsKey(65565))
                return Fail(InvalidParam, "Не задана сумма оплаты");
            var type = Convert.ToInt32(_input.TryGetValue(65564, out var t) ? t : 0);
            _receipt.Payments[type] = (_receipt.Payments.TryGetValue(type, out var paid) ? paid : 0m) + Number(65565);
            return 0;
        });

        /// <summary>
        /// Closes a fully paid receipt, with the buyer's contact (tag 1008) when it comes with the
        /// call, as openReceipt takes it too. Cash beyond the other payments, less the change, moves the
        /// drawer: in for sale (1), sale correction (7) and buy return correction (10), out for the
        /// rest.
        /// </summary>
        public int closeReceipt() => Call("closeReceipt", true, () =>
        {
            if (_receipt == null)
                return Fail(ClosedReceipt, "Чек закрыт - операция невозможна");
            var paid = _receipt.Payments.Values.Sum();
            if (paid < _receipt.Total)
                return Fail(NotFullyPaid, "Чек оплачен не полностью");
            var cash = Math.Max(0m, _receipt.Total - (paid - (_receipt.Payments.TryGetValue(0, out var c) ? c : 0m)));
            var incoming = _receipt.Type == 1 || _receipt.Type == 7 || _receipt.Type == 10;
            if (!incoming && cash > _cash)
                return Fail(NoCash, "Наличных в кассе недостаточно");
            if (_input.TryGetValue(1008, out var contact))
                _receipt.Contact = (string)contact;
            _cash += incoming ? cash : -cash;
            _receiptsInShift++;
            _note = " -> document " + Document(true) + " type " + _receipt.Type + " total " + Format(_receipt.Total) + " cash " + Format(cash)
                + (_receipt.Electronically ? " electronically" : " printed") + (_receipt.Contact != null ? " to " + _receipt.Contact : string.Empty);
            _receipt = null;
            return 0;
        });

        public int cancelReceipt() => Call("cancelReceipt", true, () =>
        {
            if (_receipt == null)
                return Fail(ClosedReceipt, "Чек закрыт - операция невозможна");
            _receipt = null;
            return 0;
        });

        #endregion

        #region Marking codes

        /// <summary>
        /// The real driver sends the code to the fiscal storage for checking. Here nothing is
        /// checked, and the status reports it done at once.
        /// </summary>
        public int beginMarkingCodeValidation() => Call("beginMarkingCodeValidation", true, () => 0);

        /// <summary>
        /// Validation ends at once; with no marking service to ask, the result carries no checks.
        /// </summary>
        public int getMarkingCodeValidationStatus() => Call("getMarkingCodeValidationStatus", true, () =>
        {
            _output[65850] = true;
            _output[65886] = 0u;
            return 0;
        });

        public int acceptMarkingCode() => Call("acceptMarkingCode", true, () => 0);

        public int cancelMarkingCodeValidation() => Call("cancelMarkingCodeValidation", true, () => 0);

        public int clearMarkingCodeValidationResult() => Call("clearMarkingCodeValidationResult", true, () => 0);

        #endregion

        #region Printing

        /// <summary>
        /// The real driver prints on the register's paper. These printing calls print nothing; they
        /// only check the connection and journal the call when STUB_JOURNAL is set.
        /// </summary>
        public int printText() => Call("printText", true, () => 0);

        public int printBarcode() => Call("printBarcode", true, () => 0);

        public int lineFeed() => Call("lineFeed", true, () => 0);

        public int cut() => Call("cut", true, () => 0);

        public int beginNonfiscalDocument() => Call("beginNonfiscalDocument", true, () => 0);

        public int endNonfiscalDocument() => Call("endNonfiscalDocument", true, () => 0);

        public int printCliche() => Call("printCliche", true, () => 0);

        #endregion
    }
}
