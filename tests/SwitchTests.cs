/*
 * Checks that SwitchFiscalService sends each call to the handler named by the PrinterDriver
 * setting at the time of that call. It also checks that a vendor handler is created only when a
 * call reaches it. Each handler sits behind a Lazy, so a test can tell from IsValueCreated which
 * ones were built; the Modulkassa factory throws. The constructor makes a fresh temp directory
 * current and sets empty connect settings for ATOL 10, SHTRIH-M and VikiPrint. It also points all
 * three at one journal, which Connect reads to see which devices were opened.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fiscal;
using Fiscal.Atol10;
using Fiscal.Atol10.Windows;
using Fiscal.Shtrih;
using Fiscal.Shtrih.Windows.PlatformDepended;
using Fiscal.Data;
using Fiscal.Lanvarel;
using Fiscal.Modulkassa;
using Fiscal.Switch;
using Fiscal.VikiPrint;
using Fiscal.VikiPrint.Windows;
using Fiscal.Windows;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SwitchFiscalService over the three real handlers and their stand-ins, joined as a checkout
    /// joins them; the Lanvarel handler is the caller's own, here a recording one.
    /// </summary>
    public class SwitchTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "switch-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Restored in Dispose, since the current directory is process-wide.
        /// </summary>
        private readonly string _oldDir = Directory.GetCurrentDirectory();
        private readonly WindowsFiscalSettingsRepository _settings = new WindowsFiscalSettingsRepository();
        private readonly Lazy<IAtol10FiscalService> _atol10;
        private readonly Lazy<IShtrihFiscalService> _shtrih;
        private readonly Lazy<IVikiPrintFiscalService> _vikiPrint;
        private readonly RecordingLanvarel _lanvarel = new RecordingLanvarel();
        private readonly SwitchFiscalService _switch;

        /// <summary>
        /// Keeps whatever is subscribed to BarcodeScanned in a public field, so a test can see what
        /// the switch forwarded; every other member comes from NullFiscalService.
        /// </summary>
        private sealed class RecordingLanvarel : NullFiscalService, ILanvarelFiscalService
        {
            public EventHandler<BarcodeScannedArgs> Handlers;

            event EventHandler<BarcodeScannedArgs> IFiscalService.BarcodeScanned
            {
                add => Handlers += value;
                remove => Handlers -= value;
            }
        }

        public SwitchTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Atol10DriverLibs"));
            // A file named fptr10.dll is put under Atol10DriverLibs in the directory made current
            // on the next line, copied from libkernel32.so in the test output folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libkernel32.so"), Path.Combine(_dir, "Atol10DriverLibs", "fptr10.dll"));
            Directory.SetCurrentDirectory(_dir);
            Environment.SetEnvironmentVariable("STUB_JOURNAL", Path.Combine(_dir, "journal.txt"));
            _settings.Atol10ConnectSettings = _settings.ShtrihConnectSettings = _settings.VikiPrintConnectSettings = string.Empty;

            _atol10 = new Lazy<IAtol10FiscalService>(() => new WindowsAtol10FiscalService(_settings, new NullComPortsService()));
            _shtrih = new Lazy<IShtrihFiscalService>(() => new ShtrihFiscalService(new WindowsShtrihFiscalPrinter(), _settings));
            _vikiPrint = new Lazy<IVikiPrintFiscalService>(() => new WindowsVikiPrintFiscalService(_settings));
            // Lanvarel resolves to the recording handler. The Modulkassa factory throws, so any
            // call routed there fails the test.
            _switch = new SwitchFiscalService(_shtrih, new Lazy<ILanvarelFiscalService>(() => _lanvarel),
                new Lazy<IModulkassaFiscalService>(() => throw new InvalidOperationException()), _atol10, _vikiPrint, _settings);
        }

        public void Dispose()
        {
            // Disposes VikiPrint only if a test created it; reading Value would otherwise create
            // it here.
            if (_vikiPrint.IsValueCreated) _vikiPrint.Value.Dispose();
            // Reloads the shared settings, so driver values a test wrote into them, including
            // out-of-range ones from Connect, do not carry over.
            FiscalSettingsStorage.Default.Reload();
            Directory.SetCurrentDirectory(_oldDir);
            Environment.SetEnvironmentVariable("STUB_JOURNAL", null);
            Directory.Delete(_dir, true);
        }

        // Connects the selected printer through the switch and tells which stand-ins the call reached.
        private async Task<string> Connect(PrinterDriver driver)
        {
            // Emptied before each call, so the journal shows only this call's device traffic.
            File.WriteAllText(Path.Combine(_dir, "journal.txt"), string.Empty);
            // Values outside the enum are written into the storage directly instead of through the
            // repository property.
            if (Enum.IsDefined(typeof(PrinterDriver), driver))
                _settings.PrinterDriver = driver;
            else // a value the user settings file cannot hold: the state of a fresh install, or a corrupted one
                FiscalSettingsStorage.Default["PrinterDriver"] = driver;
            var result = await _switch.UpdateScannerConnection();
            Assert.True(result.Code == ResultCode.Ok, result.RawCode + " " + result.Description);
            var journal = File.ReadAllLines(Path.Combine(_dir, "journal.txt"));
            // Gives one name per device whose opening call shows in the journal, joined by commas,
            // so reaching two devices would give for example atol,shtrih.
            return string.Join(",", new[]
            {
                journal.Any(l => l.StartsWith("processJson")) ? "atol" : null,
                journal.Any(l => l.StartsWith("open(\"ShtrihFptr\")")) ? "shtrih" : null,
                journal.Any(l => l.StartsWith("openPort(")) ? "vikiprint" : null
            }.Where(n => n != null));
        }

        [Fact]
        public async Task EachCallGoesToTheHandlerThatTheSettingNamesAtThatMoment()
        {
            Assert.Equal("shtrih", await Connect(PrinterDriver.Shtrih));
            // The SHTRIH-M call did not create the other two handlers.
            Assert.False(_atol10.IsValueCreated || _vikiPrint.IsValueCreated);
            Assert.Equal("vikiprint", await Connect(PrinterDriver.VikiPrint));
            Assert.Equal("atol", await Connect(PrinterDriver.Atol10));
            // Unset or unknown drivers go to ATOL 10.
            Assert.Equal("atol", await Connect(0));
            Assert.Equal("atol", await Connect((PrinterDriver)42));
            // While the driver value is still 42, status through the switch comes from the ATOL 10
            // handler.
            Assert.True((await _switch.GetStatus()).Value.SessionOpened == (await _atol10.Value.GetStatus()).Value.SessionOpened);
        }

        [Fact]
        public void DefaultConnectSettingsComeFromEachVendorsHandlerWhateverIsSelected()
        {
            _settings.PrinterDriver = PrinterDriver.Lanvarel;

            // Asked while Lanvarel is selected, each default still comes from its vendor's
            // handler, which creates all three.
            var defaults = new[] { _switch.GetDefaultAtolConnectSettings(), _switch.GetDefaultShtrihConnectSettings(), _switch.GetDefaultVikiPrintConnectSettings() };

            Assert.True(_atol10.IsValueCreated && _shtrih.IsValueCreated && _vikiPrint.IsValueCreated);
            Assert.Equal(new[] { _atol10.Value.GetDefaultAtolConnectSettings(), _shtrih.Value.GetDefaultShtrihConnectSettings(), _vikiPrint.Value.GetDefaultVikiPrintConnectSettings() }, defaults);
            Assert.DoesNotContain(string.Empty, defaults);
        }

        [Fact]
        public void BarcodeSubscriptionsReachTheCurrentHandler()
        {
            EventHandler<BarcodeScannedArgs> handler = (s, e) => { };
            _settings.PrinterDriver = PrinterDriver.Lanvarel;

            _switch.BarcodeScanned += handler;
            // The subscription landed on the Lanvarel handler because the setting named it when +=
            // ran.
            Assert.Same(handler, _lanvarel.Handlers);
            _switch.BarcodeScanned -= handler;
            Assert.Null(_lanvarel.Handlers);
            // Forwarding the event did not build any vendor handler.
            Assert.False(_atol10.IsValueCreated || _shtrih.IsValueCreated || _vikiPrint.IsValueCreated);
        }
    }
}
