/*
 * Drives WindowsVikiPrintFiscalService through sales, refunds, corrections, shift reports, cash
 * movements, slips and status calls, and checks each outcome against the driver calls listed in
 * the file named by the STUB_JOURNAL variable. Each test gets its printer from Printer, which
 * connects, cancels any open receipt, sets the shift state and empties the journal, so the later
 * Journal check sees only the test's own calls. Journal needs the exact line count and matches
 * each line by prefix, so tests can leave out trailing arguments. Receipt and Correction supply
 * fixed documents whose amounts can be traced into the expected lines.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Fiscal;
using Fiscal.Data;
using Fiscal.VikiPrint;
using Fiscal.VikiPrint.Windows;
using Fiscal.Windows;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    // WindowsVikiPrintFiscalService over the PiritLib stand-in (stubs/PiritLib), read back through STUB_JOURNAL.
    public class VikiPrintTests : IDisposable
    {
        /// <summary>
        /// A fresh temp file per test instance; xUnit creates a new instance for each test, so each
        /// test reads its own journal.
        /// </summary>
        private readonly string _journal = Path.GetTempFileName();
        /// <summary>
        /// Shared by every service a test creates; a change to VikiPrintConnectSettings here
        /// reaches an existing service on its next document, as
        /// ChangedConnectSettingsReconnectOnceBeforeTheNextDocument shows.
        /// </summary>
        private readonly WindowsFiscalSettingsRepository _settings = new WindowsFiscalSettingsRepository();

        public VikiPrintTests()
        {
            // Set before any service is created, so the first connect is already recorded.
            Environment.SetEnvironmentVariable("STUB_JOURNAL", _journal);
            // An empty connect string leads to the default connection, which the connect lines
            // show as COM1 at 57600.
            _settings.VikiPrintConnectSettings = string.Empty;
        }

        public void Dispose()
        {
            // The variable is process-wide, so it is cleared along with the file it points to.
            Environment.SetEnvironmentVariable("STUB_JOURNAL", null);
            File.Delete(_journal);
        }

        // A connected printer with no document open and the shift as asked; the journal starts empty.
        private async Task<WindowsVikiPrintFiscalService> Printer(bool shiftOpen)
        {
            var printer = new WindowsVikiPrintFiscalService(_settings);
            // Connecting has to succeed first, because every later step goes through this
            // connection.
            Assert.Equal(ResultCode.Ok, (await printer.UpdateScannerConnection()).Code);
            // The cast reaches CancelCheck through the interface; it drops a document that an
            // earlier test may have left open.
            await ((IFiscalService)printer).CancelCheck();
            // The shift changes only when its state differs: OpenSession opens one when it is
            // wanted, and ReportZ closes one when it is not, both as cashier Setup.
            if ((await printer.GetStatus()).Value.SessionOpened != shiftOpen)
                Assert.Equal(ResultCode.Ok, (await (shiftOpen ? printer.OpenSession("Setup", true) : printer.ReportZ("Setup", true))).Code);
            // Emptied last, so the setup calls are not among the expected lines.
            File.WriteAllText(_journal, string.Empty);
            return printer;
        }

        // The journal holds exactly these lines, each starting as given.
        private void Journal(params string[] expected)
        {
            var lines = File.ReadAllLines(_journal);
            // On a count mismatch the message shows the whole journal, so the failure can be read
            // without opening the file.
            Assert.True(expected.Length == lines.Length, string.Join("\n", lines));
            // A prefix match lets an expected line stop before arguments that vary, such as the
            // trailing ones of libAddPayment.
            for (var i = 0; i < lines.Length; i++)
                Assert.StartsWith(expected[i], lines[i]);
        }

        // Milk 2 x 50 with a printed barcode (and a blank one), bread 1 x 30; 130.00 before the receipt discount.
        private static Receipt Receipt(decimal discount, params Payment[] payments) => new Receipt(new[]
            {
                new ReceiptPosition(2m, 50m, 100m, "Milk", 0m, TaxNumber.TaxVat10, new[] { "4600000000017", " " }, "M-1", null, false, true, 0),
                new ReceiptPosition(1m, 30m, 30m, "Bread", 0m, TaxNumber.TaxVat18, new[] { "4600000000024" }, "B-2", null, false, false, 0)
            }, discount, payments, "Petrova", null, null, "1", null, null, null, Guid.NewGuid());

        /// <summary>
        /// Cash 100.5 and Cashless 20 reach the journal as 100.50 and 20.00, with two decimals.
        /// Cashier Petrova, reason number 12 and name Order pass through unchanged.
        /// </summary>
        private static ReceiptCorrectionData Correction() => new ReceiptCorrectionData
        {
            VikiPrint = new ReceiptCorrectionData.VikiPrintData
            {
                CorrectionType = VikiPrintCorrectionType.SellFNS, Cash = 100.5, Cashless = 20, Name = "Order",
                CorrectionReasonDocumentNumber = "12", CorrectionReasonDocumentDate = new DateTime(2026, 3, 5), CashierName = "Petrova"
            }
        };

        /// <summary>
        /// A service that has not yet connected connects inside its first sale: the date is set,
        /// the port is closed and reopened on COM1 at 57600, and commandStart runs, all before the
        /// receipt opens. Only milk gets a barcode line: bread's position has its flag off, and
        /// milk's blank second code is not printed.
        /// </summary>
        [Fact]
        public async Task FirstSaleOfANewServiceConnectsAndPrintsTheReceipt()
        {
            (await Printer(shiftOpen: true)).Dispose();
            // Emptied after the first printer is disposed, so the check covers only the new
            // service.
            File.WriteAllText(_journal, string.Empty);

            var result = await new WindowsVikiPrintFiscalService(_settings)
                .PrintSaleReceipt(Receipt(13m, new Payment(PaymentType.Cash, 100m, 3m), new Payment(PaymentType.PayCard, 20m, 0m)), true, false, true);

            // Payment amounts go out in hundredths: the card's 20.00 is sent as 2000 and the cash
            // 100.00 as 10000.
            Assert.Equal(ResultCode.Ok, result.Code);
            // 13.00 off 130.00 is spread as 10.00 on milk (45 a unit) and 3.00 on bread; the card goes before cash.
            Journal("getStatusFlags() = 1007", "libSetPiritDateTime(", "closePort() = 0", "openPort(\"COM1\", 57600) = 0",
                "getStatusFlags() = 0 current=4", "commandStart() = 0",
                "libOpenDocument(2, 1, \"Petrova\", 1) = 0",
                "libAddPosition(\"Milk\", \"M-1\", 2, 45, 1, 1, 1, 0, \"\", 0) = 0",
                "libPrintBarCode(2, 6, 40, 9, \"4600000000017\") = 0",
                "libAddPosition(\"Bread\", \"B-2\", 1, 27, 0, 2, 1, 0, \"\", 0) = 0",
                "libSubTotal() = 0 total=117.00",
                "libAddPayment(1, 2000, ", "libAddPayment(0, 10000, ",
                "libCloseDocument(1) = 0");
        }

        /// <summary>
        /// With no discount the unit prices stay at 50 and 30, and the subtotal is the full 130.00,
        /// sent as 13000 in cash.
        /// </summary>
        [Fact]
        public async Task RefundReceiptIsDocumentType3()
        {
            var result = await (await Printer(shiftOpen: true)).PrintRefundReceipt(Receipt(0m, new Payment(PaymentType.Cash, 130m, 0m)), true, false, true);

            Assert.Equal(ResultCode.Ok, result.Code);
            Journal("getStatusFlags() = 0 current=4", "libOpenDocument(3, 1, \"Petrova\", 1) = 0",
                "libAddPosition(\"Milk\", \"M-1\", 2, 50, 1, 1, 1, 0, \"\", 0) = 0", "libPrintBarCode(2, 6, 40, 9, \"4600000000017\") = 0",
                "libAddPosition(\"Bread\", \"B-2\", 1, 30, 0, 2, 1, 0, \"\", 0) = 0", "libSubTotal() = 0 total=130.00",
                "libAddPayment(0, 13000, ", "libCloseDocument(1) = 0");
        }

        [Fact]
        public async Task CorrectionReceiptGoesAsTheExtendedCorrection()
        {
            // Only the extended call is expected here. With a shift open it succeeds, so no plain
            // fallback follows, unlike in DeviceRefusalCarriesItsCodeAndTableDescription.
            Assert.Equal(ResultCode.Ok, (await (await Printer(shiftOpen: true)).CorrectionReceipt(Correction(), true)).Code);

            Journal("libDoCheckCorrectionEx(\"Petrova\", 100.50, 20.00, 0.00, 0.00, 0.00, 1, 2026-03-05, \"12\", \"Order\", 0.00, 0.00, 0.00, 0.00, 0.00, 0.00) = 0");
        }

        [Fact]
        public async Task ShiftOpensPrintsReportsAndCloses()
        {
            // The shift starts closed so that OpenSession has something to open.
            var printer = await Printer(shiftOpen: false);

            Assert.Equal(ResultCode.Ok, (await printer.OpenSession("Petrova", true)).Code);
            Assert.Equal(ResultCode.Ok, (await printer.ReportX("Petrova")).Code);
            // ReportOfdTest shows up in the journal as libPrintServiceData().
            Assert.Equal(ResultCode.Ok, (await printer.ReportOfdTest("Petrova")).Code);
            Assert.Equal(ResultCode.Ok, (await printer.ReportZ("Petrova", true)).Code);

            Journal("libOpenShift(\"Petrova\") = 0", "libPrintXReport(\"Petrova\") = 0", "libPrintServiceData() = 0", "libPrintZReport(\"Petrova\", 0) = 0");
        }

        [Fact]
        public async Task CashInAndOutAreDocuments4And5()
        {
            var printer = await Printer(shiftOpen: true);

            // 150.755 × 100 = 15075.5 is recorded as 15075, so a fraction below a hundredth is
            // dropped rather than rounded.
            Assert.Equal(ResultCode.Ok, (await printer.CashIncome(150.755m)).Code);
            Assert.Equal(ResultCode.Ok, (await printer.CashOutcome(50m)).Code);

            // Each cash movement is its own document, opened and closed around a single
            // libCashInOut with an empty text.
            Journal("libOpenDocument(4, 1, ", "libCashInOut(\"\", 15075) = 0", "libCloseDocument(1) = 0",
                "libOpenDocument(5, 1, ", "libCashInOut(\"\", 5000) = 0", "libCloseDocument(1) = 0");
        }

        [Fact]
        public async Task DrawerOpensAndItsSumReadsAsWritten()
        {
            var printer = await Printer(shiftOpen: true);

            Assert.Equal(ResultCode.Ok, (await printer.OpenMoneyBoxDrawer()).Code);
            var sum = await printer.GetMoneyBoxSumm();

            // The answer's data is not read: the sum comes back as 0.
            Assert.Equal(ResultCode.Ok, sum.Code);
            Assert.Equal(0m, sum.Value);
            Journal("libOpenCashDrawer(150) = 0", "libGetKKTInfo(7) = 0");
        }

        [Fact]
        public async Task StatusTellsAnOpenShiftAndNoConnection()
        {
            var printer = await Printer(shiftOpen: true);

            Assert.True((await printer.GetStatus()).Value.SessionOpened);
            // The same object is queried after Dispose; it reports the lost connection as a result
            // and does not throw.
            printer.Dispose();
            var status = await printer.GetStatus();

            // Losing the connection gives OtherError, raw code -228 and the service's own
            // description text.
            Assert.Equal(ResultCode.OtherError, status.Code);
            Assert.Equal(-228, status.RawCode);
            Assert.Equal("Нет связи с ВИКИ", status.Description);
        }

        [Fact]
        public async Task CancelCheckDropsAReceiptLeftOpen()
        {
            var printer = await Printer(shiftOpen: true);
            // The sale is opened directly through PiritLibDriver, so the device holds a receipt
            // that the service did not open.
            PiritLibDriver.libOpenDocument(2, 1, "Petrova", 1);
            var sale = Receipt(0m, new Payment(PaymentType.Cash, 130m, 0m));

            // The service's sale is refused with raw code 1 while that receipt stays open.
            Assert.Equal(1, (await printer.PrintSaleReceipt(sale, true, false, true)).RawCode);
            // CancelCheck sends libCancelDocument, and after it the same sale prints.
            Assert.Equal(ResultCode.Ok, (await ((IFiscalService)printer).CancelCheck()).Code);
            Assert.Equal(ResultCode.Ok, (await printer.PrintSaleReceipt(sale, true, false, true)).Code);
            Assert.Contains("libCancelDocument() = 0", File.ReadAllLines(_journal));
        }

        /// <summary>
        /// With no slip lines open, the cut is the only call, and no document is opened or closed.
        /// </summary>
        [Fact]
        public async Task FullCutCutsWhenNoLinesAreOpen()
        {
            Assert.Equal(ResultCode.Ok, (await (await Printer(shiftOpen: true)).FullCutCheck()).Code);

            Journal("libCutDocument() = 0");
        }

        [Fact]
        public async Task OfdUnsentCountGrowsWithAFiscalDocument()
        {
            var printer = await Printer(shiftOpen: true);
            var before = await printer.GetOfdUnsentCount();

            await printer.CorrectionReceipt(Correction(), true);

            Assert.Equal(ResultCode.Ok, before.Code);
            Assert.Equal(before.Value + 1, (await printer.GetOfdUnsentCount()).Value);
        }

        [Fact]
        public async Task PaymentSlipIsOneServiceDocumentAndLinesShareOneUntilTheCut()
        {
            // The slip opens and closes its own document of type 1. LEFT opens another, which
            // RIGHT reuses after a status check, and FullCutCheck closes it.
            var printer = await Printer(shiftOpen: true);

            Assert.Equal(ResultCode.Ok, (await printer.PrintPaymentSlip("SLIP")).Code);
            Assert.Equal(ResultCode.Ok, (await printer.PrintLeftString("LEFT")).Code);
            Assert.Equal(ResultCode.Ok, (await printer.PrintRightString("RIGHT")).Code);
            Assert.Equal(ResultCode.Ok, (await printer.FullCutCheck()).Code);

            // RIGHT is expected with four leading spaces, so right alignment is done by padding
            // the text.
            Journal("getStatusFlags() = 0 current=4", "libOpenDocument(1, 1, ", "libPrintString(\"SLIP\", (null)) = 0", "libCloseDocument(1) = 0",
                "getStatusFlags() = 0 current=4", "libOpenDocument(1, 1, ", "libPrintString(\"LEFT\", (null)) = 0",
                "getStatusFlags() = 0 current=4", "libPrintString(\"    RIGHT\", (null)) = 0",
                "libCloseDocument(1) = 0");
        }

        [Fact]
        public async Task ASlipThePrinterRefusesIsClosedSoTheNextSlipPrints()
        {
            var printer = await Printer(shiftOpen: true);

            // A line wider than the paper's 72 characters is refused with 03h.
            Assert.Equal(3, (await printer.PrintPaymentSlip("CARD\n" + new string('-', 80))).RawCode);
            // This slip printing shows that the refused one was closed rather than left open.
            Assert.Equal(ResultCode.Ok, (await printer.PrintPaymentSlip("SLIP")).Code);
        }

        [Fact]
        public async Task SlipAndLinesAreRefusedInAShiftOver24Hours()
        {
            var printer = await Printer(shiftOpen: true);
            Assert.Equal(ResultCode.Ok, (await printer.PrintLeftString("LEFT")).Code);
            // The device clock moves 25 hours ahead while LEFT's lines document is still open, so
            // the shift becomes older than 24 hours.
            var later = DateTime.Now.AddHours(25);
            PiritLibDriver.libSetPiritDateTime(later.ToPLDate(), later.ToPLTime());
            // Emptied so that only the calls made after the clock change are checked.
            File.WriteAllText(_journal, string.Empty);

            var right = await printer.PrintRightString("RIGHT");
            var slip = await printer.PrintPaymentSlip("SLIP");

            // Both calls are refused with -3822, and neither reaches a print call.
            Assert.Equal(new[] { -3822, -3822 }, new[] { right.RawCode, slip.RawCode });
            Assert.Equal(FiscalStrings.SessionExpired, slip.Description);
            // The open lines document is closed and nothing more is printed.
            Journal("getStatusFlags() = 0 current=12", "libCloseDocument(1) = 0", "getStatusFlags() = 0 current=12");
            // Reconnecting sends libSetPiritDateTime again, as the connect sequences in the other
            // tests show, which resets the moved clock.
            await printer.UpdateScannerConnection();
        }

        [Fact]
        public async Task ChangedConnectSettingsReconnectOnceBeforeTheNextDocument()
        {
            var printer = await Printer(shiftOpen: true);

            // Only the shared repository changes; the service is not reconnected by hand.
            _settings.VikiPrintConnectSettings = JsonConvert.SerializeObject(new VikiPrintSettings { ComPortNumber = 3, ComPortSpeed = 115200 });
            // The first correction reconnects to COM3 at 115200 before printing. The second finds
            // the settings already applied and prints without reconnecting.
            await printer.CorrectionReceipt(Correction(), true);
            await printer.CorrectionReceipt(Correction(), true);
            // An explicit reconnect repeats the same connect sequence at the end of the journal.
            await printer.UpdateScannerConnection();

            Journal("libSetPiritDateTime(", "closePort() = 0", "openPort(\"COM3\", 115200) = 0", "getStatusFlags() = 0 current=4", "commandStart() = 0",
                "libDoCheckCorrectionEx(", "libDoCheckCorrectionEx(",
                "libSetPiritDateTime(", "closePort() = 0", "openPort(\"COM3\", 115200) = 0", "getStatusFlags() = 0 current=4", "commandStart() = 0");
        }

        [Fact]
        public async Task DefaultConnectSettingsAreCom1At57600()
        {
            var printer = await Printer(shiftOpen: true);
            // The defaults come back as JSON in the same VikiPrintSettings shape that the connect
            // string uses.
            var settings = JsonConvert.DeserializeObject<VikiPrintSettings>(printer.GetDefaultVikiPrintConnectSettings());

            Assert.Equal(new object[] { 1, "COM1", 57600 }, new object[] { settings.ComPortNumber, settings.ComPortName, settings.ComPortSpeed });
            // With the empty connect string set in the constructor, reconnecting opens the default
            // port.
            await printer.UpdateScannerConnection();
            Assert.Contains("openPort(\"COM1\", 57600) = 0", File.ReadAllLines(_journal));
        }

        [Fact]
        public async Task CallsTheDeviceDoesNotDoAnswerAsWritten()
        {
            var printer = await Printer(shiftOpen: true);

            // Returns NetworkError with -228 even though the printer is connected.
            var test = await printer.TestConnection();
            Assert.Equal(new object[] { ResultCode.NetworkError, -228 }, new object[] { test.Code, test.RawCode });
            // These calls return fixed results: an empty list, an empty string, zero, Ok or
            // DateTime.MinValue.
            Assert.Empty((await printer.GetWifiModes()).Value);
            Assert.Equal(string.Empty, (await printer.GetWifiNetworkName()).Value);
            Assert.Equal(0, (await printer.GetOfdChannel()).Value);
            Assert.Equal(ResultCode.Ok, (await printer.SetWifiNetworkPassword("secret")).Code);
            Assert.Equal(ResultCode.Ok, (await printer.FiscalModeRegister(new FiscalRegistrationData())).Code);
            Assert.Equal(ResultCode.Ok, (await printer.FiscalModeCorrectRegistration(new FiscalRegistrationData())).Code);
            Assert.Equal(ResultCode.Ok, (await printer.FiscalModeCloseArchive()).Code);
            Assert.Equal(DateTime.MinValue, (await printer.GetFnExpirationDate()).Value);
            Assert.Equal(DateTime.MinValue, (await printer.GetOfdFirstUnsentDate()).Value);
            // An empty journal shows that none of the calls above reached the driver.
            Journal();
        }

        [Fact]
        public async Task DeviceRefusalCarriesItsCodeAndTableDescription()
        {
            // With the shift closed, opening a sale fails on the device.
            var printer = await Printer(shiftOpen: false);

            // The sale's refusal carries OtherError, raw code 1 and a description made of the code
            // and its table text.
            var sale = await printer.PrintSaleReceipt(Receipt(0m, new Payment(PaymentType.Cash, 130m, 0m)), true, false, true);
            var correction = await printer.CorrectionReceipt(Correction(), true);

            Assert.Equal(new object[] { ResultCode.OtherError, 1, "Ошибка 1: Функция невыполнима при данном статусе ККТ" },
                new object[] { sale.Code, sale.RawCode, sale.Description });
            // The extended correction is refused, then the plain one, whose answer comes back.
            Assert.Equal(1, correction.RawCode);
            // The status here reads current=0, where the open-shift tests read current=4.
            Journal("getStatusFlags() = 0 current=0", "libOpenDocument(2, 1, \"Petrova\", 1) = 1",
                "libDoCheckCorrectionEx(", "libDoCheckCorrection(\"Petrova\", 100.50, 20.00, 1) = 1");
        }
    }
}
