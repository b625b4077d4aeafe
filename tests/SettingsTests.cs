/*
 * Tests WindowsFiscalSettingsRepository. All its instances read and write one shared store,
 * FiscalSettingsStorage.Default, which is saved to the user settings file. The generic helper
 * takes delegates to subscribe to, set and get one property, so every setting goes through the
 * same checks. A change raises that instance's event once and repeating the same value raises
 * nothing. Another instance sees the value but not the event, and a reload from disk keeps the
 * value.
 */
using System;
using Fiscal;
using Fiscal.Data;
using Fiscal.Windows;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        private static void AssertKeptWithOneEvent<T>(Action<WindowsFiscalSettingsRepository, EventHandler> subscribe,
            Action<WindowsFiscalSettingsRepository, T> set, Func<WindowsFiscalSettingsRepository, T> get, T first, T second)
        {
            var repository = new WindowsFiscalSettingsRepository();
            var other = new WindowsFiscalSettingsRepository();
            int raised = 0, raisedOnOther = 0;
            set(repository, first);
            subscribe(repository, (s, e) => raised++);
            subscribe(other, (s, e) => raisedOnOther++);

            set(repository, second);
            set(repository, second);

            // Setting second twice raises one event, because the repeat equals the stored value.
            Assert.Equal(1, raised);
            // Events belong to the instance that made the change, even though other reads the same
            // store.
            Assert.Equal(0, raisedOnOther);
            Assert.Equal(second, get(other));
            // Saved, not only held in memory: a reload from the user settings file keeps it.
            FiscalSettingsStorage.Default.Reload();
            Assert.Equal(second, get(new WindowsFiscalSettingsRepository()));
        }

        [Fact]
        public void EachSettingIsKeptInTheSharedStoreAndRaisesItsOwnEventOnce()
        {
            AssertKeptWithOneEvent((r, h) => r.Atol10ConnectSettingsChanged += h, (r, v) => r.Atol10ConnectSettings = v, r => r.Atol10ConnectSettings, "a1", "a2");
            AssertKeptWithOneEvent((r, h) => r.ShtrihConnectSettingsChanged += h, (r, v) => r.ShtrihConnectSettings = v, r => r.ShtrihConnectSettings, "s1", "s2");
            AssertKeptWithOneEvent((r, h) => r.VikiPrintConnectSettingsChanged += h, (r, v) => r.VikiPrintConnectSettings = v, r => r.VikiPrintConnectSettings, "v1", "v2");
            AssertKeptWithOneEvent((r, h) => r.PrintDocumentOnOpenSessionChanged += h, (r, v) => r.PrintDocumentOnOpenSession = v, r => r.PrintDocumentOnOpenSession, true, false);
            AssertKeptWithOneEvent((r, h) => r.PrinterDriverChanged += h, (r, v) => r.PrinterDriver = v, r => r.PrinterDriver, PrinterDriver.Atol10, PrinterDriver.Shtrih);
            AssertKeptWithOneEvent((r, h) => r.PrinterNameChanged += h, (r, v) => r.PrinterName = v, r => r.PrinterName, "p1", "p2");
            AssertKeptWithOneEvent((r, h) => r.TaxNumberChanged += h, (r, v) => r.TaxNumber = v, r => r.TaxNumber, TaxNumber.TaxVat10, TaxNumber.TaxVat18);
            AssertKeptWithOneEvent((r, h) => r.FfdVersionChanged += h, (r, v) => r.FfdVersion = v, r => r.FfdVersion, FfdVersion.Ffd1_05, FfdVersion.Ffd1_2);
        }

        [Fact]
        public void ClicheIsKeptAsJsonAndAnEmptyOneReadsAsTheDefault()
        {
            var repository = new WindowsFiscalSettingsRepository();
            // Nothing usable is stored, and reading back gives the default cliche.
            repository.Cliche = null;
            Assert.Equal(Cliche.GetDefaultCliche().HeaderLines[0].String, repository.Cliche.HeaderLines[0].String);

            int raised = 0;
            repository.ClicheChanged += (s, e) => raised++;
            var cliche = new Cliche(new[] { new FiscalFormatedString("SHOP", true, true) }, new FiscalFormatedString[0]);
            repository.Cliche = cliche;
            // Assigning the same cliche again raises no second event.
            repository.Cliche = cliche;

            Assert.Equal(1, raised);
            Assert.Equal("SHOP", new WindowsFiscalSettingsRepository().Cliche.HeaderLines[0].String);
            // The alignment flag survives the round trip through storage, not only the text.
            Assert.True(new WindowsFiscalSettingsRepository().Cliche.HeaderLines[0].AlignCenter);
        }

        [Fact]
        public void PrintModesAreKeptWithoutEvents()
        {
            var repository = new WindowsFiscalSettingsRepository();
            repository.PrintReceiptMode = PrintReceiptMode.OnlyElectronically;
            repository.PrintBankReceiptMode = PrintBankReceiptMode.NotPrint;

            // These two properties have no change events, so the test checks only that they
            // persist through a reload.
            FiscalSettingsStorage.Default.Reload();
            Assert.Equal(PrintReceiptMode.OnlyElectronically, new WindowsFiscalSettingsRepository().PrintReceiptMode);
            Assert.Equal(PrintBankReceiptMode.NotPrint, new WindowsFiscalSettingsRepository().PrintBankReceiptMode);
        }
    }
}
