/*
 * Implements IShtrihFiscalPrinter on Windows by wrapping the Shtrih library's ShtrihFiscalPrinter
 * around a JavaPOS FiscalPrinter. Nearly every member forwards through Run, which turns
 * jpos.JposException into WindowsJposException so callers see only the project's exception type.
 * Enum-typed parameters and results are converted with plain integer casts in both directions. The
 * JavaPOS entry registry is created lazily on first access through the service loader's manager.
 * CreateTLVList, GetDefaultSettings and ConfigurePortType do not touch the printer, and Run does
 * not wrap them.
 */
using System;
using com.shtrih.fiscalprinter;
using com.shtrih.fiscalprinter.command;
using Newtonsoft.Json;
using Fiscal.Shtrih.Data;
using Fiscal.Shtrih.PlatformDepended;
using jpos.loader;

namespace Fiscal.Shtrih.Windows.PlatformDepended
{
    public sealed class WindowsShtrihFiscalPrinter : IShtrihFiscalPrinter
    {
        /// <summary>
        /// One printer instance per wrapper; open, claim and enable calls all act on it and share
        /// its device state.
        /// </summary>
        readonly ShtrihFiscalPrinter _printer;
        /// <summary>
        /// Lazy defers asking the JavaPOS service loader for its registry until JposEntryRegistry
        /// is first read.
        /// </summary>
        readonly Lazy<WindowsJposEntryRegistry> _registry;

        public WindowsShtrihFiscalPrinter()
        {
            _printer = new ShtrihFiscalPrinter(new jpos.FiscalPrinter());
            // In the default thread-safe mode, an exception thrown by this factory is cached by
            // Lazy and rethrown on every later access.
            _registry = new Lazy<WindowsJposEntryRegistry>(() => Run(()
                => new WindowsJposEntryRegistry(JposServiceLoader.getManager().getEntryRegistry())));
        }

        public object PlatformObject => _printer;

        /// <summary>
        /// Adapts a void action to the generic overload, returning a dummy null, so the exception
        /// translation lives in one place.
        /// </summary>
        static void Run(Action func)
        {
            Run(() =>
            {
                func();
                return default(object);
            });
        }

        /// <summary>
        /// Only jpos.JposException is translated; any other exception passes through unchanged.
        /// </summary>
        static T Run<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (jpos.JposException joex)
            {
                throw new WindowsJposException(joex);
            }
        }

        public IJposEntryRegistry JposEntryRegistry => _registry.Value;

        /// <summary>
        /// Adds portType and then sets its value, both as the enum's integer written as text; for
        /// example, a PortType whose value is 2 is stored as "2". Exceptions from the entry are not
        /// translated by Run.
        /// </summary>
        public void ConfigurePortType(IJposEntry jposEntry, ShtrihSettings shtrihSettings)
        {
            jposEntry.AddProperty("portType", $"{(int)shtrihSettings.PortType}");
            jposEntry.ModifyPropertyValue("portType", $"{(int)shtrihSettings.PortType}");
        }

        public void ResetPrinter()
        {
            Run(() => _printer.resetPrinter());
        }

        public FiscalPrinterConst FiscalReceiptType
        {
            // The raw int becomes the enum without validation, so an unknown receipt type yields
            // an unnamed enum value.
            get => Run(() => (FiscalPrinterConst)_printer.getFiscalReceiptType());
            set => Run(() => _printer.setFiscalReceiptType((int)value));
        }

        public bool CapOrderAdjustmentFirst => Run(() => _printer.getCapOrderAdjustmentFirst());

        /// <summary>
        /// The device state integer is cast straight to JposConst; unrecognised values are not
        /// rejected.
        /// </summary>
        public JposConst State => Run(()
            => (JposConst)_printer.getState());

        public bool DeviceEnabled
        {
            get => Run(() => _printer.getDeviceEnabled());
            set => Run(() => _printer.setDeviceEnabled(value));
        }

        public bool DayOpened => Run(() => _printer.getDayOpened());

        /// <summary>
        /// Returned as double even though the underlying value counts decimal places.
        /// </summary>
        public double QuantityDecimalPlaces => Run(()
            => _printer.getQuantityDecimalPlaces());

        public double AmountDecimalPlaces => Run(()
            => _printer.getAmountDecimalPlaces());

        public void BeginFiscalReceipt(bool printHeader)
        {
            Run(() => _printer.beginFiscalReceipt(printHeader));
        }

        public void PrintRecItemAdjustment(FiscalPrinterConst adjustmentType, string description, long amount, int vatInfo)
        {
            Run(() => _printer.printRecItemAdjustment((int)adjustmentType, description, amount, vatInfo));
        }

        public void PrintRecItem(string description, long price, int quantity, int vatInfo, long unitPrice, string unitName)
        {
            Run(() => _printer.printRecItem(description, price, quantity, vatInfo, unitPrice, unitName));
        }

        public void PrintRecTotal(long total, long payment, string description)
        {
            Run(() => _printer.printRecTotal(total, payment, description));
        }

        public void EndFiscalReceipt(bool printHeader)
        {
            Run(() => _printer.endFiscalReceipt(printHeader));
        }

        public void DirectIo(int command, int[] data, object @object)
        {
            Run(() => _printer.directIO(command, data, @object));
        }

        public void PrintRecItemRefund(string description, long amount, int quantity, int vatInfo, long unitAmount, string unitName)
        {
            Run(() => _printer.printRecItemRefund(description, amount, quantity, vatInfo, unitAmount, unitName));
        }

        public void Close()
        {
            Run(() => _printer.close());
        }

        public void Open(string logicalDeviceName)
        {
            Run(() =>
            {
                // The parser factory instance is created and discarded before open; nothing here
                // keeps or uses it.
                new com.sun.org.apache.xerces.@internal.jaxp.SAXParserFactoryImpl();
                _printer.open(logicalDeviceName);
            });
        }

        public void Claim(int timeout)
        {
            Run(() => _printer.claim(timeout));
        }

        public void PrintZReport()
        {
            Run(() => _printer.printZReport());
        }

        public void PrintXReport()
        {
            Run(() => _printer.printXReport());
        }

        public void OpenFiscalDay()
        {
            Run(() => _printer.openFiscalDay());
        }

        public void PrintRecCash(long amount)
        {
            Run(() => _printer.printRecCash(amount));
        }

        public void OpenCashDrawer(int drawerNumber)
        {
            Run(() => _printer.openCashDrawer(drawerNumber));
        }

        public ICashRegister ReadCashRegister(int number)
        {
            // The library call and the wrapping both run inside Run, so a failed read surfaces as
            // WindowsJposException.
            return Run(() => new WindowsCashRegister(_printer.readCashRegister(number)));
        }

        public void PrintRecSubtotal(long amount)
        {
            Run(() => _printer.printRecSubtotal(amount));
        }

        public void PrintRecSubtotalAdjustment(FiscalPrinterConst adjustmentType, string description, long amount)
        {
            Run(() => _printer.printRecSubtotalAdjustment((int)adjustmentType, description, amount));
        }

        public void PrintText(string text, Fiscal.Shtrih.Data.FontNumber font)
        {
            // The project's FontNumber is converted by its integer value into the library's
            // FontNumber type.
            Run(() => _printer.printText(text, new com.shtrih.fiscalprinter.FontNumber((int)font)));
        }

        public void PrintRecMessage(string message)
        {
            Run(() => _printer.printRecMessage(message));
        }

        public void PrintLine(SmFptrConst lineType, int lineHeight)
        {
            Run(() => _printer.printLine((int)lineType, lineHeight));
        }

        public bool CapAdditionalHeader => Run(() => _printer.getCapAdditionalHeader());

        public bool CapIndependentHeader => Run(() => _printer.getCapIndependentHeader());

        public bool CapSetHeader => Run(() => _printer.getCapSetHeader());

        public string AdditionalHeader
        {
            get => Run(() => _printer.getAdditionalHeader());
            set => Run(() => _printer.setAdditionalHeader(value));
        }

        public int NumHeaderLines
        {
            get => Run(() => _printer.getNumHeaderLines());
            set => Run(() => _printer.setNumHeaderLines(value));
        }

        public string GetHeaderLine(int lineNumber)
        {
            return Run(() => _printer.getHeaderLine(lineNumber));
        }

        public void SetHeaderLine(int lineNumber, string text, bool doubleWidth)
        {
            Run(() => _printer.setHeaderLine(lineNumber, text, doubleWidth));
        }

        public bool CapAdditionalTrailer => Run(() => _printer.getCapAdditionalTrailer());

        public bool CapSetTrailer => Run(() => _printer.getCapSetTrailer());

        public string AdditionalTrailer
        {
            get => Run(() => _printer.getAdditionalTrailer());
            set => Run(() => _printer.setAdditionalTrailer(value));
        }

        public int NumTrailerLines
        {
            get => Run(() => _printer.getNumTrailerLines());
            set => Run(() => _printer.setNumTrailerLines(value));
        }

        public string GetTrailerLine(int lineNumber)
        {
            return Run(() => _printer.getTrailerLine(lineNumber));
        }

        public void SetTrailerLine(int lineNumber, string text, bool doubleWidth)
        {
            Run(() => _printer.setTrailerLine(lineNumber, text, doubleWidth));
        }

        public int MessageLength => Run(() => _printer.getMessageLength());

        public int DescriptionLength => Run(() => _printer.getDescriptionLength());

        public int QuantityLength => Run(() => _printer.getQuantityLength());

        public int GetTextLength(Fiscal.Shtrih.Data.FontNumber fontNumber)
        {
            // The font goes to the library as a bare integer here, unlike PrintText, which builds
            // a FontNumber object.
            return Run(() => _printer.getTextLength((int)fontNumber));
        }

        public void FsWriteTLV(byte[] data)
        {
            Run(() => _printer.fsWriteTLV(data));
        }

        public void FsWriteCustomerEmail(string data)
        {
            Run(() => _printer.fsWriteCustomerEmail(data));
        }

        public void FsWriteCustomerPhone(string data)
        {
            Run(() => _printer.fsWriteCustomerPhone(data));
        }

        /// <summary>
        /// Builds an empty TLV list unconnected to the printer; fill it and pass GetData's bytes to
        /// FsWriteTLV.
        /// </summary>
        public ITLVList CreateTLVList()
        {
            return new WindowsTLVList(new TLVList());
        }

        /// <summary>
        /// Serializes a default-constructed ShtrihSettings with Newtonsoft.Json, so the JSON
        /// reflects whatever that constructor and the property initializers set.
        /// </summary>
        public string GetDefaultSettings()
            => JsonConvert.SerializeObject(new ShtrihSettings());

        public void WriteCashierName(string value)
        {
            Run(() => _printer.writeCashierName(value));
        }
    }
}
