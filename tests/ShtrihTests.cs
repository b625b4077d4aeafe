/*
 * Drives ShtrihFiscalService through a WindowsShtrihFiscalPrinter and checks its effects by
 * reading the call journal that the driver writes to the file named in STUB_JOURNAL. Each test
 * gets a fresh temp folder and journal. It also gets a settings repository preset with a COM3 port
 * and a two-line cliche, and a service built over one printer. Journal assertions compare lines in
 * order but not necessarily adjacent. Amounts there are in hundredths and quantities in
 * thousandths: 85.71 appears as 8571 and 1.5 as 1500. A value in STUB_SHTRIH_DAY_OPENED, set
 * before a printer is created, gives that printer a day opened at that time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fiscal.Shtrih;
using Fiscal.Shtrih.Windows.PlatformDepended;
using Fiscal.Data;
using Fiscal.Windows;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SHTRIH-M handler as a checkout runs it: ShtrihFiscalService over WindowsShtrihFiscalPrinter
    /// over the driver's stand-in, whose journal shows what the handler sent.
    /// </summary>
    public class ShtrihTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance, since xUnit builds a new instance for each test;
        /// Dispose deletes it with the journal inside.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "shtrih-" + Guid.NewGuid());
        private readonly string _journal;
        private readonly WindowsFiscalSettingsRepository _settings = new WindowsFiscalSettingsRepository();
        private readonly WindowsShtrihFiscalPrinter _printer;
        private readonly ShtrihFiscalService _service;

        public ShtrihTests()
        {
            Directory.CreateDirectory(_folder);
            _journal = Path.Combine(_folder, "journal.txt");
            // Routes the driver's call journal into this test's own folder.
            Environment.SetEnvironmentVariable("STUB_JOURNAL", _journal);
            // Connect settings are stored as JSON text; only the port name is given here.
            _settings.ShtrihConnectSettings = "{\"PortName\":\"COM3\"}";
            // The first array is printed as the receipt header and the second as its footer, as
            // the sale test's journal shows: the header line with 20 leading spaces, the footer
            // line with two.
            _settings.Cliche = new Cliche(
                new[] { new FiscalFormatedString("Магазин", false, true) },
                new[] { new FiscalFormatedString("Спасибо", true, true) });
            _printer = new WindowsShtrihFiscalPrinter();
            _service = new ShtrihFiscalService(_printer, _settings);
        }

        public void Dispose()
        {
            // Environment variables are process-wide and outlive this instance, so both are
            // cleared here, including the day-opened time that only some tests set.
            Environment.SetEnvironmentVariable("STUB_JOURNAL", null);
            Environment.SetEnvironmentVariable("STUB_SHTRIH_DAY_OPENED", null);
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Returns an empty array while the driver has written nothing, so an assertion fails with
        /// its message instead of throwing on a missing file.
        /// </summary>
        private string[] Journal() => File.Exists(_journal) ? File.ReadAllLines(_journal) : new string[0];

        /// <summary>Each expected line appears in the journal, in this order.</summary>
        private void AssertJournal(params string[] expected)
        {
            string[] journal = Journal();
            int at = 0;
            foreach (string line in expected)
            {
                // Each search starts just after the previous match, so expected lines may have
                // others between them but must keep their order; for expected a, c against a
                // journal a, b, c the matches are at 0 and 2.
                int found = Array.IndexOf(journal, line, at);
                Assert.True(found >= 0, "not in journal after line " + at + ": " + line + "\n" + string.Join("\n", journal));
                at = found + 1;
            }
        }

        /// <summary>
        /// Two positions totalling 210.00: 2 × 50.00 with a 10.00 position discount giving 90.00,
        /// and 1.5 × 80.00 giving 120.00, both at VAT 10. The receipt discount, contact and
        /// payments come from the caller, and each receipt gets a new Guid.
        /// </summary>
        private static Receipt Receipt(decimal discount, string contact, params Payment[] payments) => new Receipt(
            new[]
            {
                new ReceiptPosition(2m, 50m, 90m, "Хлеб", 10m, TaxNumber.TaxVat10, null, null, null, false, false, 0),
                new ReceiptPosition(1.5m, 80m, 120m, "Молоко", 0m, TaxNumber.TaxVat10, null, null, null, false, false, 0)
            },
            discount, payments, "Иванов", null, "Точка 1", "42", contact, null, null, Guid.NewGuid());

        /// <summary>
        /// Puts the result code and description into the failure message, so a refusal shows the
        /// driver's reason.
        /// </summary>
        private static void AssertOk(FiscalResult result) => Assert.True(result.Code == ResultCode.Ok, result.Code + " " + result.Description);

        [Fact]
        public async Task SaleReceiptPrintsHeaderItemsDiscountsPaymentsContactAndFooter()
        {
            AssertOk(await _service.OpenSession("Иванов", true));

            // A 10.00 receipt discount over 210.00 is spread as 4.29 and 5.71.
            AssertOk(await _service.PrintSaleReceipt(
                Receipt(10m, "buyer@example.com", new Payment(PaymentType.Cash, 100m, 0m), new Payment(PaymentType.PayCard, 100m, 0m)),
                true, false, true));

            // Type 4 opens the sale. Each item is printed at its amount after its receipt-discount
            // share, followed by its whole discount: bread 90.00 − 4.29 = 85.71 with 10.00 + 4.29
            // = 14.29 off its 100.00, milk 120.00 − 5.71 = 114.29 with 5.71 off. The subtotal is
            // 200.00, and each payment line carries that total and its own 100.00.
            AssertJournal(
                "writeCashierName(\"Иванов\")",
                "setFiscalReceiptType(4)",
                "beginFiscalReceipt(true)",
                "printText(\"" + new string(' ', 20) + "Магазин\", 1)",
                "printText(\"" + new string(' ', 20) + "Точка 1\", 1)",
                "printText(\"" + new string(' ', 17) + "Кассир: Иванов\", 1)",
                "printText(\"" + new string(' ', 15) + "Номер продажи: 42\", 1)",
                "printRecItem(\"Хлеб\", 8571, 2000, 0, 5000, \"\")",
                "printRecItemAdjustment(1, \"Дисконт\", 1429, 0)",
                "printRecItem(\"Молоко\", 11429, 1500, 0, 8000, \"\")",
                "printRecItemAdjustment(1, \"Дисконт\", 571, 0)",
                "printRecSubtotal(20000)",
                "printRecTotal(20000, 10000, \"Наличные\")",
                "printRecTotal(20000, 10000, \"Электронные\")",
                "printText(\"  Спасибо\", 2)",
                "fsWriteCustomerEmail(\"buyer@example.com\")",
                "endFiscalReceipt(true)");
            // No call along the way may have been refused by the driver, even one the handler
            // recovered from.
            Assert.DoesNotContain(Journal(), l => l.Contains("JposException"));
        }

        [Fact]
        public async Task TwoReceiptsStartedTogetherArePrintedOneAfterTheOther()
        {
            AssertOk(await _service.OpenSession("Иванов", true));

            // Both sales are started before either is awaited, so they reach the service
            // concurrently.
            FiscalResult[] results = await Task.WhenAll(
                _service.PrintSaleReceipt(Receipt(0m, null, new Payment(PaymentType.Cash, 210m, 0m)), true, false, true),
                _service.PrintSaleReceipt(Receipt(0m, null, new Payment(PaymentType.PayCard, 210m, 0m)), true, false, true));

            Assert.All(results, AssertOk);
            // Keeping only begin and end lines shows the second receipt begins after the first
            // ends; interleaved calls would give begin, begin, end, end.
            Assert.Equal(
                new[] { "beginFiscalReceipt(true)", "endFiscalReceipt(true)", "beginFiscalReceipt(true)", "endFiscalReceipt(true)" },
                Journal().Where(l => l.StartsWith("beginFiscalReceipt") || l.StartsWith("endFiscalReceipt")));
        }

        [Fact]
        public async Task RefundReceiptTakesItsCashFromTheDrawer()
        {
            AssertOk(await _service.OpenSession("Иванов", true));
            // Fills the drawer first so the refund's 210.00 in cash can be paid out of it.
            AssertOk(await _service.CashIncome(300m));

            AssertOk(await _service.PrintRefundReceipt(
                Receipt(0m, "+79001234567", new Payment(PaymentType.Cash, 210m, 0m)), true, false, true));

            // Type 7 opens the refund. With no receipt discount, bread goes out at its full 90.00
            // with only its 10.00 position discount as the adjustment, and the total is 210.00
            // paid in cash.
            AssertJournal(
                "setFiscalReceiptType(7)",
                "printRecItemRefund(\"Хлеб\", 9000, 2000, 0, 5000, \"\")",
                "printRecItemAdjustment(1, \"Дисконт\", 1000, 0)",
                "printRecItemRefund(\"Молоко\", 12000, 1500, 0, 8000, \"\")",
                "printRecTotal(21000, 21000, \"Наличные\")",
                "fsWriteCustomerPhone(\"+79001234567\")",
                "endFiscalReceipt(true)");
            // 300.00 paid in minus the 210.00 refunded in cash.
            Assert.Equal(90m, (await _service.GetMoneyBoxSumm()).Value);
        }

        [Fact]
        public async Task ShiftOpensAndXAndZReportsPrint()
        {
            AssertOk(await _service.OpenSession("Иванов", true));
            Assert.True((await _service.GetStatus()).Value.SessionOpened);
            AssertOk(await _service.ReportX("Иванов"));
            // The Z report closes the day, which GetStatus then reports as a closed session.
            AssertOk(await _service.ReportZ("Иванов", true));

            Assert.False((await _service.GetStatus()).Value.SessionOpened);
            AssertJournal("openFiscalDay()", "printXReport()", "printZReport()");
        }

        [Fact]
        public async Task CashInAndOutMoveTheDrawerAndCashOutBeyondItIsRefused()
        {
            AssertOk(await _service.OpenSession("Иванов", true));
            AssertOk(await _service.CashIncome(500m));
            AssertOk(await _service.CashOutcome(200m));

            // The drawer holds 500.00 − 200.00 = 300.00, so taking out 400.00 is refused by the
            // driver.
            FiscalResult refused = await _service.CashOutcome(400m);

            // The refusal comes back as OtherError with the driver's first code as RawCode, not as
            // an exception.
            Assert.Equal(ResultCode.OtherError, refused.Code);
            Assert.Equal(114, refused.RawCode);
            // Type 1 marks a cash-in and type 2 a cash-out, each a begin/end pair with false
            // around printRecCash; the refused call is journalled with both driver codes.
            AssertJournal(
                "setFiscalReceiptType(1)", "beginFiscalReceipt(false)", "printRecCash(50000)", "endFiscalReceipt(false)",
                "setFiscalReceiptType(2)", "beginFiscalReceipt(false)", "printRecCash(20000)", "endFiscalReceipt(false)",
                "printRecCash(40000) -> JposException 114/220");
            // The refused cash-out leaves the drawer at 300.00.
            Assert.Equal(300m, (await _service.GetMoneyBoxSumm()).Value);
        }

        [Fact]
        public async Task OpenDrawerOpensDrawerZero()
        {
            AssertOk(await _service.OpenMoneyBoxDrawer());

            AssertJournal("openCashDrawer(0)");
        }

        [Fact]
        public async Task DrawerSumIsRegister241InRubles()
        {
            AssertOk(await _service.OpenSession("Иванов", true));
            // A cash-in with kopecks checks that the register's hundredths come back as exact
            // rubles.
            AssertOk(await _service.CashIncome(50.25m));
            // 110.00 handed over in cash for a 100.00 share gives 10.00 change: the drawer gains 100.00.
            AssertOk(await _service.PrintSaleReceipt(
                Receipt(10m, null, new Payment(PaymentType.Cash, 110m, 10m), new Payment(PaymentType.PayCard, 100m, 0m)),
                true, false, true));

            FiscalResult<decimal> sum = await _service.GetMoneyBoxSumm();

            AssertOk(sum);
            // 50.25 paid in, plus 110.00 − 10.00 change from the cash payment; the 100.00 card
            // payment does not enter the drawer.
            Assert.Equal(150.25m, sum.Value);
            // The driver returns register 241 as 15025 hundredths, which the service gives back as
            // 150.25.
            AssertJournal("readCashRegister(241) = CashRegister(241, 15025)");
        }

        [Fact]
        public async Task StatusReportsTheDayOpened()
        {
            // Set just before the next printer is created, so that printer sees a day opened an
            // hour ago.
            Environment.SetEnvironmentVariable("STUB_SHTRIH_DAY_OPENED", DateTime.Now.AddHours(-1).ToString("s"));
            var service = new ShtrihFiscalService(new WindowsShtrihFiscalPrinter(), _settings);

            FiscalResult<Status> status = await service.GetStatus();

            AssertOk(status);
            Assert.True(status.Value.SessionOpened);
            // The printer created in the constructor, before the variable was set, still reports a
            // closed day.
            Assert.False((await _service.GetStatus()).Value.SessionOpened);
        }

        [Fact]
        public async Task TestConnectionTurnsTheDeviceOffAndOn()
        {
            AssertOk(await _service.TestConnection());

            // Opening includes claim(3000) and enabling; the connection test then switches the
            // device off and on again.
            AssertJournal("open(\"ShtrihFptr\")", "claim(3000)", "setDeviceEnabled(true)", "setDeviceEnabled(false)", "setDeviceEnabled(true)");
        }

        [Fact]
        public async Task PaymentSlipAndLeftAndRightLinesPrintAsText()
        {
            AssertOk(await _service.PrintPaymentSlip("Оплата картой"));
            AssertOk(await _service.PrintLeftString("Слева"));
            AssertOk(await _service.PrintRightString("Справа"));

            // All three go out as plain text lines with the same second argument, 1, as the
            // receipt header lines.
            AssertJournal("printText(\"Оплата картой\", 1)", "printText(\"Слева\", 1)", "printText(\"Справа\", 1)");
        }

        [Fact]
        public async Task ChangedConnectSettingsReconnectOnUpdateScannerConnection()
        {
            // The first call connects with the stored COM3 settings.
            AssertOk(await _service.UpdateScannerConnection());
            // Changes port type, port name and protocol; the new port name is a network host and
            // port.
            _settings.ShtrihConnectSettings = "{\"PortType\":2,\"PortName\":\"10.0.0.5:7778\",\"ProtocolType\":1}";

            AssertOk(await _service.UpdateScannerConnection());
            // The journal length after the reconnect, so the third call's lines can be checked on
            // their own.
            int reconnected = Journal().Length;
            AssertOk(await _service.UpdateScannerConnection());

            // The changed settings are pushed as properties, in the order name, protocol, type.
            // The device is then closed, reopened and enabled again.
            AssertJournal(
                "modifyPropertyValue(\"portName\", \"COM3\")", "open(\"ShtrihFptr\")",
                "modifyPropertyValue(\"portName\", \"10.0.0.5:7778\")", "modifyPropertyValue(\"protocolType\", \"1\")",
                "modifyPropertyValue(\"portType\", \"2\")", "close()", "open(\"ShtrihFptr\")", "setDeviceEnabled(true)");
            // Without a change, the call only reads the status.
            Assert.DoesNotContain(Journal().Skip(reconnected), l => l.StartsWith("open("));
        }

        [Fact]
        public async Task DefaultConnectSettingsAreUsedWhenNoneAreStored()
        {
            // With nothing stored, the service uses the defaults that
            // GetDefaultShtrihConnectSettings returns.
            _settings.ShtrihConnectSettings = null;

            // Port type 0, an empty port name, 115200 baud with baud-rate search on, protocol 0
            // and port search off.
            Assert.Equal(
                "{\"PortType\":0,\"PortName\":\"\",\"BaudRate\":115200,\"SearchByBaudRateEnabled\":true,\"ProtocolType\":0,\"SearchByPortEnabled\":false}",
                _service.GetDefaultShtrihConnectSettings());
            AssertOk(await _service.UpdateScannerConnection());
            // Only port name, protocol and port type are pushed to the driver, the same three as
            // for stored settings.
            AssertJournal(
                "modifyPropertyValue(\"portName\", \"\")", "modifyPropertyValue(\"protocolType\", \"0\")",
                "modifyPropertyValue(\"portType\", \"0\")", "open(\"ShtrihFptr\")");
        }

        [Fact]
        public async Task CallsTheDeviceDoesNotDoSucceedWithoutTouchingIt()
        {
            AssertOk(await _service.FiscalModeRegister(new FiscalRegistrationData()));
            AssertOk(await _service.FiscalModeCorrectRegistration(new FiscalRegistrationData()));
            AssertOk(await _service.FiscalModeCloseArchive());
            AssertOk(await _service.CorrectionReceipt(null, true));
            AssertOk(await _service.ReportOfdTest("Иванов"));
            AssertOk(await _service.SetWifiNetworkName("net"));
            Assert.Equal(0, (await _service.GetOfdUnsentCount()).Value);
            Assert.Empty((await _service.GetWifiModes()).Value);
            Assert.Empty((await _service.GetAtol10Models()).Value);

            // Only lines starting with ShtrihFiscalPrinter( may appear, so none of the calls above
            // reached a device method.
            Assert.DoesNotContain(Journal(), l => !l.StartsWith("ShtrihFiscalPrinter("));
        }

        [Fact]
        public async Task RefusedOperationsComeBackWithTheDriverCodesAfterOneReconnect()
        {
            // A sale while the day is closed.
            FiscalResult closedDay = await _service.PrintSaleReceipt(
                Receipt(0m, null, new Payment(PaymentType.Cash, 210m, 0m)), true, false, true);

            // On a closed day the error is OtherError, RawCode is the first driver code 114, and
            // the description names both codes.
            Assert.Equal(ResultCode.OtherError, closedDay.Code);
            Assert.Equal(114, closedDay.RawCode);
            Assert.Equal("JposEExtended, JposEfptrWrongState", closedDay.Description);

            // A day open for more than 24 hours: the cash receipt is tried, the device reconnected,
            // the receipt tried once more.
            Environment.SetEnvironmentVariable("STUB_SHTRIH_DAY_OPENED", DateTime.Now.AddHours(-25).ToString("s"));
            // A new printer is needed for the day-open time to apply. It is connected before the
            // journal is deleted, so only the cash-in's calls remain.
            var service = new ShtrihFiscalService(new WindowsShtrihFiscalPrinter(), _settings);
            AssertOk(await service.TestConnection());
            File.Delete(_journal);

            FiscalResult overSession = await service.CashIncome(10m);

            // This refusal maps to OverSessionError rather than OtherError, though RawCode is the
            // same 114.
            Assert.Equal(ResultCode.OverSessionError, overSession.Code);
            Assert.Equal(114, overSession.RawCode);
            Assert.Equal("JposEExtended, JposEfptrDayEndRequired", overSession.Description);
            // Exactly two attempts: the handler reconnects once and does not try a third time.
            Assert.Equal(2, Journal().Count(l => l == "beginFiscalReceipt(false) -> JposException 114/224"));
            AssertJournal("beginFiscalReceipt(false) -> JposException 114/224", "close()", "open(\"ShtrihFptr\")",
                "beginFiscalReceipt(false) -> JposException 114/224");
            // A Z report still runs on this day and closes it.
            AssertOk(await service.ReportZ("Иванов", true));
        }

        [Fact]
        public async Task LostConnectionIsRebuiltAndTheOperationRetried()
        {
            // Connects first, so there is a live driver object to close behind the service's back.
            AssertOk(await _service.TestConnection());
            ((com.shtrih.fiscalprinter.ShtrihFiscalPrinter)_printer.PlatformObject).close();

            // The first attempt fails with 101/0 on the closed object; the service reopens the
            // device and repeats the call, and the caller sees Ok.
            AssertOk(await _service.OpenMoneyBoxDrawer());

            AssertJournal("openCashDrawer(0) -> JposException 101/0", "open(\"ShtrihFptr\")", "openCashDrawer(0)");
        }
    }
}
