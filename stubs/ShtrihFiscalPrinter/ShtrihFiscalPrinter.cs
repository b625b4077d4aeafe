// Stand-in for SHTRIH-M's JavaPOS fiscal printer driver (com.shtrih.fiscalprinter.ShtrihFiscalPrinter)
// with the device behind it. Plain and small, no protocol: it keeps the state a program reads back
// (open/claimed/enabled, the day and since when, the receipt being built, cash registers, header
// and trailer lines), answers a jpos.JposException where the device refuses, and journals every
// call (STUB_JOURNAL). STUB_SHTRIH_DAY_OPENED (a date and time) plays a device whose day has been
// open since then; a day open for more than 24 hours refuses receipts with 114/224.
using System;
using System.Collections.Generic;
using System.Globalization;
using com.shtrih.fiscalprinter.command;
using jpos;
using jpos.config;

namespace com.shtrih.fiscalprinter
{
    public class ShtrihFiscalPrinter
    {
        // JavaPOS error codes and the fiscal printer's extended codes.
        private const int ErrorClosed = 101;
        private const int ErrorNotClaimed = 103;
        private const int ErrorDisabled = 105;
        private const int ErrorIllegal = 106;
        private const int ErrorNoExist = 109;
        private const int ErrorExtended = 114;
        private const int ExtendedWrongState = 207;
        private const int ExtendedNegativeTotal = 220;
        private const int ExtendedDayEndRequired = 224;

        // Fiscal receipt types.
        private const int CashIn = 1;
        private const int CashOut = 2;
        private const int Sales = 4;
        private const int Refund = 7;

        // Characters per line in the normal font; the double-width font (2) fits half.
        private const int LineLength = 48;
        private const int QuantityDecimalPlaces = 3;
        private const int AmountDecimalPlaces = 2;
        // The device's name of payment type 1, cash; other payment names are non-cash.
        private const string CashPaymentName = "Наличные";

        private bool _opened;
        private bool _claimed;
        private bool _enabled;

        private bool _dayOpened;
        private DateTime _dayOpenedAt;

        private int _receiptType = Sales;
        private bool _receiptOpen;
        private long _receiptSum;
        private long _paid;
        private long _cashPaid;
        private long _cashMoved;

        private readonly long[] _registers = new long[256];

        private int _numHeaderLines = 4;
        private int _numTrailerLines = 4;
        private readonly Dictionary<int, string> _headerLines = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _trailerLines = new Dictionary<int, string>();
        private string _additionalHeader = "";
        private string _additionalTrailer = "";

        public ShtrihFiscalPrinter(FiscalPrinter control)
        {
            string dayOpened = Environment.GetEnvironmentVariable("STUB_SHTRIH_DAY_OPENED");
            if (!string.IsNullOrEmpty(dayOpened))
            {
                _dayOpened = true;
                _dayOpenedAt = DateTime.Parse(dayOpened, CultureInfo.InvariantCulture);
            }
            StubJournal.Run("ShtrihFiscalPrinter", () => { }, dayOpened);
        }

        private static JposException Error(int code, int extended = 0)
            => new JposException(code, extended, "JavaPOS error " + code + (extended != 0 ? "/" + extended : ""));

        private void RequireOpen()
        {
            if (!_opened) throw Error(ErrorClosed);
        }

        private void RequireEnabled()
        {
            RequireOpen();
            if (!_claimed) throw Error(ErrorNotClaimed);
            if (!_enabled) throw Error(ErrorDisabled);
        }

        private void RequireReceipt()
        {
            RequireEnabled();
            if (!_receiptOpen) throw Error(ErrorExtended, ExtendedWrongState);
        }

        private void RequireReceiptOf(params int[] types)
        {
            RequireReceipt();
            if (Array.IndexOf(types, _receiptType) < 0) throw Error(ErrorExtended, ExtendedWrongState);
        }

        // Connection

        public int getState() => StubJournal.Run("getState", () => _opened ? 2 : 1);

        /// <summary>
        /// Only the two line counts are read from the entry. The port and protocol settings the
        /// real driver connects with are ignored, so open succeeds without any device attached.
        /// </summary>
        public void open(string logicalDeviceName) => StubJournal.Run("open", () =>
        {
            if (_opened) throw Error(ErrorIllegal);
            JposEntry entry = jpos.loader.JposServiceLoader.Manager.Registry.Find(logicalDeviceName);
            if (entry == null) throw Error(ErrorNoExist);
            // The driver takes its header and trailer line counts from the device's entry.
            if (int.TryParse(entry.ValueOf("numHeaderLines"), out int headerLines)) _numHeaderLines = headerLines;
            if (int.TryParse(entry.ValueOf("numTrailerLines"), out int trailerLines)) _numTrailerLines = trailerLines;
            _opened = true;
        }, logicalDeviceName);

        /// <summary>
        /// The timeout is ignored, and claim never waits or fails. The JavaPOS claim can fail when
        /// another holder keeps the device or the timeout runs out.
        /// </summary>
        public void claim(int timeout) => StubJournal.Run("claim", () =>
        {
            RequireOpen();
            _claimed = true;
        }, timeout);

        /// <summary>Ends the connection; the device keeps its day and any receipt it has open.</summary>
        public void close() => StubJournal.Run("close", () =>
        {
            RequireOpen();
            _opened = _claimed = _enabled = false;
        });

        public bool getDeviceEnabled() => StubJournal.Run("getDeviceEnabled", () =>
        {
            RequireOpen();
            return _enabled;
        });

        public void setDeviceEnabled(bool value) => StubJournal.Run("setDeviceEnabled", () =>
        {
            RequireOpen();
            if (!_claimed) throw Error(ErrorNotClaimed);
            _enabled = value;
        }, value);

        public void resetPrinter() => StubJournal.Run("resetPrinter", () =>
        {
            RequireEnabled();
            _receiptOpen = false;
        });

        /// <summary>
        /// Here the command and data are ignored and nothing is written back into data. The real
        /// driver passes the command to the device and can return its answer in data.
        /// </summary>
        public void directIO(int command, int[] data, object @object) => StubJournal.Run("directIO", () => RequireEnabled(), command, data, @object);

        // Capabilities and properties

        public bool getCapOrderAdjustmentFirst() => StubJournal.Run("getCapOrderAdjustmentFirst", () => { RequireOpen(); return false; });

        public bool getCapAdditionalHeader() => StubJournal.Run("getCapAdditionalHeader", () => { RequireOpen(); return true; });

        public bool getCapIndependentHeader() => StubJournal.Run("getCapIndependentHeader", () => { RequireOpen(); return false; });

        public bool getCapSetHeader() => StubJournal.Run("getCapSetHeader", () => { RequireOpen(); return true; });

        public bool getCapAdditionalTrailer() => StubJournal.Run("getCapAdditionalTrailer", () => { RequireOpen(); return true; });

        public bool getCapSetTrailer() => StubJournal.Run("getCapSetTrailer", () => { RequireOpen(); return true; });

        public int getQuantityDecimalPlaces() => StubJournal.Run("getQuantityDecimalPlaces", () => { RequireOpen(); return QuantityDecimalPlaces; });

        public int getAmountDecimalPlaces() => StubJournal.Run("getAmountDecimalPlaces", () => { RequireOpen(); return AmountDecimalPlaces; });

        /// <summary>
        /// Line widths are fixed at 48 characters here. The real driver takes them from the
        /// connected model's print width.
        /// </summary>
        public int getMessageLength() => StubJournal.Run("getMessageLength", () => { RequireOpen(); return LineLength; });

        public int getDescriptionLength() => StubJournal.Run("getDescriptionLength", () => { RequireOpen(); return LineLength; });

        public int getQuantityLength() => StubJournal.Run("getQuantityLength", () => { RequireOpen(); return 10; });

        public int getTextLength(int font) => StubJournal.Run("getTextLength", () =>
        {
            RequireOpen();
            CheckFont(font);
            return font == 2 ? LineLength / 2 : LineLength;
        }, font);

        private static void CheckFont(int font)
        {
            if (font < 1 || font > 7) throw Error(ErrorIllegal);
        }

        public bool getDayOpened() => StubJournal.Run("getDayOpened", () =>
        {
            RequireEnabled();
            return _dayOpened;
        });

        // Day and reports

        public void openFiscalDay() => StubJournal.Run("openFiscalDay", () =>
        {
            RequireEnabled();
            if (_dayOpened || _receiptOpen) throw Error(ErrorExtended, ExtendedWrongState);
            _dayOpened = true;
            // The day's start comes from the host clock here, not from the device's own clock as
            // on a real fiscal device. The 24-hour check in beginFiscalReceipt uses the host clock
            // as well.
            _dayOpenedAt = DateTime.Now;
        });

        public void printXReport() => StubJournal.Run("printXReport", () =>
        {
            RequireEnabled();
            if (_receiptOpen) throw Error(ErrorExtended, ExtendedWrongState);
        });

        public void printZReport() => StubJournal.Run("printZReport", () =>
        {
            RequireEnabled();
            if (!_dayOpened || _receiptOpen) throw Error(ErrorExtended, ExtendedWrongState);
            _dayOpened = false;
        });

        // Receipts

        public int getFiscalReceiptType() => StubJournal.Run("getFiscalReceiptType", () => { RequireOpen(); return _receiptType; });

        public void setFiscalReceiptType(int type) => StubJournal.Run("setFiscalReceiptType", () =>
        {
            RequireEnabled();
            if (_receiptOpen) throw Error(ErrorExtended, ExtendedWrongState);
            if (type != CashIn && type != CashOut && type != Sales && type != Refund) throw Error(ErrorIllegal);
            _receiptType = type;
        }, type);

        /// <summary>
        /// Here the name is checked for state only and then dropped. The real driver sends the
        /// cashier's name to the device.
        /// </summary>
        public void writeCashierName(string name) => StubJournal.Run("writeCashierName", () => RequireEnabled(), name);

        public void beginFiscalReceipt(bool printHeader) => StubJournal.Run("beginFiscalReceipt", () =>
        {
            RequireEnabled();
            if (_receiptOpen || !_dayOpened) throw Error(ErrorExtended, ExtendedWrongState);
            if (DateTime.Now - _dayOpenedAt > TimeSpan.FromHours(24)) throw Error(ErrorExtended, ExtendedDayEndRequired);
            _receiptOpen = true;
            _receiptSum = _paid = _cashPaid = _cashMoved = 0;
        }, printHeader);

        /// <summary>
        /// The device sells a unit price times a quantity (in thousandths); without a unit price the
        /// line's price is taken as it is.
        /// </summary>
        private long LineAmount(long price, int quantity, long unitPrice)
        {
            if (unitPrice == 0) return price;
            long units = quantity == 0 ? 1000 : quantity;
            return (long)Math.Round(unitPrice * units / 1000m, MidpointRounding.AwayFromZero);
        }

        public void printRecItem(string description, long price, int quantity, int vatInfo, long unitPrice, string unitName)
            => StubJournal.Run("printRecItem", () =>
            {
                RequireReceiptOf(Sales);
                _receiptSum += LineAmount(price, quantity, unitPrice);
            }, description, price, quantity, vatInfo, unitPrice, unitName);

        public void printRecItemRefund(string description, long amount, int quantity, int vatInfo, long unitAmount, string unitName)
            => StubJournal.Run("printRecItemRefund", () =>
            {
                RequireReceiptOf(Refund);
                _receiptSum += LineAmount(amount, quantity, unitAmount);
            }, description, amount, quantity, vatInfo, unitAmount, unitName);

        /// <summary>Type 1 is an amount discount, 2 an amount surcharge.</summary>
        private void Adjust(int adjustmentType, long amount)
        {
            RequireReceiptOf(Sales, Refund);
            if (adjustmentType != 1 && adjustmentType != 2) throw Error(ErrorIllegal);
            long sum = _receiptSum + (adjustmentType == 1 ? -amount : amount);
            if (sum < 0) throw Error(ErrorExtended, ExtendedNegativeTotal);
            _receiptSum = sum;
        }

        public void printRecItemAdjustment(int adjustmentType, string description, long amount, int vatInfo)
            => StubJournal.Run("printRecItemAdjustment", () => Adjust(adjustmentType, amount), adjustmentType, description, amount, vatInfo);

        public void printRecSubtotalAdjustment(int adjustmentType, string description, long amount)
            => StubJournal.Run("printRecSubtotalAdjustment", () => Adjust(adjustmentType, amount), adjustmentType, description, amount);

        public void printRecSubtotal(long amount) => StubJournal.Run("printRecSubtotal", () => RequireReceiptOf(Sales, Refund), amount);

        /// <summary>
        /// The total argument is never compared with the receipt's sum here. A JavaPOS printer with
        /// CheckTotal set refuses a total that does not match.
        /// </summary>
        public void printRecTotal(long total, long payment, string description) => StubJournal.Run("printRecTotal", () =>
        {
            RequireReceiptOf(Sales, Refund);
            _paid += payment;
            if (description == CashPaymentName) _cashPaid += payment;
        }, total, payment, description);

        public void printRecCash(long amount) => StubJournal.Run("printRecCash", () =>
        {
            RequireReceiptOf(CashIn, CashOut);
            if (_receiptType == CashOut && _registers[CashRegister.CashInDrawer] < _cashMoved + amount)
                throw Error(ErrorExtended, ExtendedNegativeTotal);
            _cashMoved += amount;
        }, amount);

        public void printRecMessage(string message) => StubJournal.Run("printRecMessage", () => RequireReceipt(), message);

        /// <summary>
        /// The TLV data, and in the next two methods the customer e-mail and phone, are discarded
        /// after the state checks. The real driver sends them to the device's fiscal storage.
        /// </summary>
        public void fsWriteTLV(byte[] data) => StubJournal.Run("fsWriteTLV", () => RequireReceipt(), data);

        public void fsWriteCustomerEmail(string email) => StubJournal.Run("fsWriteCustomerEmail", () => RequireReceiptOf(Sales, Refund), email);

        public void fsWriteCustomerPhone(string phone) => StubJournal.Run("fsWriteCustomerPhone", () => RequireReceiptOf(Sales, Refund), phone);

        /// <summary>
        /// Closes the receipt and moves the drawer cash (register 241): cash in and out by their
        /// amounts; a sale adds, a refund takes, the cash paid less the change. A receipt not paid
        /// in full or more cash out than the drawer holds is refused.
        /// </summary>
        public void endFiscalReceipt(bool printHeader) => StubJournal.Run("endFiscalReceipt", () =>
        {
            RequireReceipt();
            long moved;
            if (_receiptType == CashIn || _receiptType == CashOut)
            {
                moved = _receiptType == CashIn ? _cashMoved : -_cashMoved;
            }
            else
            {
                if (_paid < _receiptSum) throw Error(ErrorExtended, ExtendedWrongState);
                long cash = _cashPaid - (_paid - _receiptSum);
                moved = _receiptType == Sales ? cash : -cash;
            }
            if (_registers[CashRegister.CashInDrawer] + moved < 0) throw Error(ErrorExtended, ExtendedNegativeTotal);
            _registers[CashRegister.CashInDrawer] += moved;
            _receiptOpen = false;
        }, printHeader);

        /// <summary>
        /// Here only register 241 ever changes, and only through endFiscalReceipt, so every other
        /// register reads 0. The device accumulates its sales and refund totals in those registers.
        /// </summary>
        public CashRegister readCashRegister(int number) => StubJournal.Run("readCashRegister", () =>
        {
            RequireEnabled();
            if (number < 0 || number >= _registers.Length) throw Error(ErrorIllegal);
            return new CashRegister(number, _registers[number]);
        }, number);

        /// <summary>
        /// Only the drawer number is checked; no drawer is opened, whereas the real driver signals
        /// the drawer to open.
        /// </summary>
        public void openCashDrawer(int drawerNumber) => StubJournal.Run("openCashDrawer", () =>
        {
            RequireEnabled();
            if (drawerNumber != 0 && drawerNumber != 1) throw Error(ErrorIllegal);
        }, drawerNumber);

        // Printing outside the receipt's registration

        public void printText(string text, FontNumber font) => StubJournal.Run("printText", () =>
        {
            // Nothing is printed: the text is dropped after the state and font checks, and
            // printLine below likewise only checks state.
            RequireEnabled();
            CheckFont(font.Value);
        }, text, font);

        public void printLine(int lineType, int lineHeight) => StubJournal.Run("printLine", () => RequireEnabled(), lineType, lineHeight);

        // Header and trailer

        public string getAdditionalHeader() => StubJournal.Run("getAdditionalHeader", () => { RequireOpen(); return _additionalHeader; });

        public void setAdditionalHeader(string value) => StubJournal.Run("setAdditionalHeader", () => { RequireEnabled(); _additionalHeader = value; }, value);

        public int getNumHeaderLines() => StubJournal.Run("getNumHeaderLines", () => { RequireOpen(); return _numHeaderLines; });

        public void setNumHeaderLines(int value) => StubJournal.Run("setNumHeaderLines", () => { RequireEnabled(); _numHeaderLines = value; }, value);

        public string getHeaderLine(int lineNumber) => StubJournal.Run("getHeaderLine", () => GetLine(_headerLines, _numHeaderLines, lineNumber), lineNumber);

        /// <summary>
        /// Here doubleWidth is ignored and only the text is kept, so the line reads back like any
        /// other. The device keeps a double-width header line as such.
        /// </summary>
        public void setHeaderLine(int lineNumber, string text, bool doubleWidth)
            => StubJournal.Run("setHeaderLine", () => SetLine(_headerLines, _numHeaderLines, lineNumber, text), lineNumber, text, doubleWidth);

        public string getAdditionalTrailer() => StubJournal.Run("getAdditionalTrailer", () => { RequireOpen(); return _additionalTrailer; });

        public void setAdditionalTrailer(string value) => StubJournal.Run("setAdditionalTrailer", () => { RequireEnabled(); _additionalTrailer = value; }, value);

        public int getNumTrailerLines() => StubJournal.Run("getNumTrailerLines", () => { RequireOpen(); return _numTrailerLines; });

        public void setNumTrailerLines(int value) => StubJournal.Run("setNumTrailerLines", () => { RequireEnabled(); _numTrailerLines = value; }, value);

        public string getTrailerLine(int lineNumber) => StubJournal.Run("getTrailerLine", () => GetLine(_trailerLines, _numTrailerLines, lineNumber), lineNumber);

        /// <summary>
        /// The trailer's doubleWidth is ignored in the same way as the header's.
        /// </summary>
        public void setTrailerLine(int lineNumber, string text, bool doubleWidth)
            => StubJournal.Run("setTrailerLine", () => SetLine(_trailerLines, _numTrailerLines, lineNumber, text), lineNumber, text, doubleWidth);

        private string GetLine(Dictionary<int, string> lines, int count, int lineNumber)
        {
            RequireOpen();
            if (lineNumber < 1 || lineNumber > count) throw Error(ErrorIllegal);
            return lines.TryGetValue(lineNumber, out string text) ? text : "";
        }

        private void SetLine(Dictionary<int, string> lines, int count, int lineNumber, string text)
        {
            RequireEnabled();
            if (lineNumber < 1 || lineNumber > count) throw Error(ErrorIllegal);
            lines[lineNumber] = text;
        }
    }
}
