using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fiscal;
using Fiscal.Atol10.Windows;
using Fiscal.Data;
using Fiscal.Windows;
using Xunit;

namespace Tests
{
    /// <summary>
    /// WindowsAtol10FiscalService over the ATOL driver stand-in, run from a folder holding
    /// Atol10DriverLibs/fptr10.dll (LoadLibraryA resolves it against the current directory).
    /// </summary>
    public class Atol10Tests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance gives every test its own folder, which Dispose deletes
        /// recursively along with the journal and the copied library.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "atol10-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor changes the current directory, so that Dispose can
        /// restore it. The current directory is process-wide state.
        /// </summary>
        private readonly string _oldDir = Directory.GetCurrentDirectory();
        private readonly WindowsFiscalSettingsRepository _settings = new WindowsFiscalSettingsRepository();

        public Atol10Tests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Atol10DriverLibs"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libkernel32.so"),
                Path.Combine(_dir, "Atol10DriverLibs", "fptr10.dll"));
            Directory.SetCurrentDirectory(_dir);
            // The journal sits inside the test folder, so each test reads only the calls it caused
            // itself.
            Environment.SetEnvironmentVariable("STUB_JOURNAL", Path.Combine(_dir, "journal.txt"));
            // Cleared so that a shift length set by an earlier test does not carry over into this
            // one.
            Environment.SetEnvironmentVariable("ATOL_STUB_SHIFT_HOURS", null);
            // Empty connect settings are the baseline for the first connection.
            // ReconnectAppliesChangedConnectSettings replaces them later to see them applied.
            _settings.Atol10ConnectSettings = string.Empty;
            _settings.PrintReceiptMode = PrintReceiptMode.Print;
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_oldDir);
            Environment.SetEnvironmentVariable("STUB_JOURNAL", null);
            Environment.SetEnvironmentVariable("ATOL_STUB_SHIFT_HOURS", null);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Puts the raw code and the description into the failure message, so a refused call shows
        /// the driver's answer.
        /// </summary>
        private static void Ok(FiscalResult result) => Assert.True(result.Code == ResultCode.Ok, result.RawCode + " " + result.Description);

        /// <summary>
        /// Connecting comes first and opening the shift with the cashier name second. Passing
        /// openShift false leaves the shift closed for the tests that need a closed one.
        /// </summary>
        private async Task<WindowsAtol10FiscalService> Connect(bool openShift = true)
        {
            var service = new WindowsAtol10FiscalService(_settings, new NullComPortsService());
            Ok(await service.UpdateScannerConnection());
            if (openShift)
                Ok(await service.OpenSession("Иванов", true));
            return service;
        }

        /// <summary>
        /// ReadAllLines throws if nothing has been journaled yet. Lines below splits each line on
        /// single spaces, so a parameter matches only as a whole token: "total" and "270" are
        /// passed separately, and a value containing a space could never match.
        /// </summary>
        private string[] Journal() => File.ReadAllLines(Path.Combine(_dir, "journal.txt"));

        /// <summary>
        /// The journal lines of the given call that hold every given parameter.
        /// </summary>
        private string[] Lines(string call, params string[] parameters) =>
            Journal().Where(l => l.Split(' ')[0] == call && parameters.All(p => l.Split(' ').Contains(p))).ToArray();

        /// <summary>
        /// The sum is quantity times price, for example 2 × 100 = 200 for the milk. The remaining
        /// arguments are the same for every position in these tests.
        /// </summary>
        private static ReceiptPosition Position(string name, decimal quantity, decimal price, TaxNumber tax) =>
            new ReceiptPosition(quantity, price, quantity * price, name, 0m, tax, new string[0], null, null, false, false, 0);

        /// <summary>
        /// The two positions of 200 and 100 make a 300 total. Each test chooses the discount,
        /// contact and payments, and each receipt gets a new Guid.
        /// </summary>
        private static Receipt Sale(decimal discount, string contact, params Payment[] payments) => new Receipt(
            new[] { Position("Молоко", 2, 100m, TaxNumber.TaxVat18), Position("Хлеб", 1, 100m, TaxNumber.TaxVat10) },
            discount, payments, "Иванов", null, null, "1", contact, null, null, Guid.NewGuid());

        [Fact]
        public async Task SaleReceiptSpreadsDiscountTakesPaymentsAndContactAndFollowsPrintMode()
        {
            var service = await Connect();
            // With 20 taken off the cash payment, 100 + 100 + 40 + 30 = 270 matches the discounted
            // total, and only that 100 of cash reaches the drawer, as the last check shows.
            Ok(await service.PrintSaleReceipt(Sale(30m, "buyer@example.com",
                new Payment(PaymentType.Cash, 120m, 20m), new Payment(PaymentType.PayCard, 100m, 0m),
                new Payment(PaymentType.Advance, 40m, 0m), new Payment(PaymentType.Credit, 30m, 0m)), true, false, true));

            // A discount of 30 on 300 is spread over the positions in proportion to their sums:
            // 200 becomes 180 and 100 becomes 90, which gives the 270 checked on closeReceipt.
            Assert.Single(Lines("openReceipt", "65545=1", "65572=False"));
            Assert.Single(Lines("registration", "65631=Молоко", "65632=100", "65633=2", "65634=180", "65569=7"));
            Assert.Single(Lines("registration", "65631=Хлеб", "65632=100", "65633=1", "65634=90", "65569=2"));
            // Each payment is expected exactly once, with the indices 0 to 3 following the order
            // cash, card, advance, credit.
            Assert.Single(Lines("payment", "65564=0", "65565=120"));
            Assert.Single(Lines("payment", "65564=1", "65565=100"));
            Assert.Single(Lines("payment", "65564=2", "65565=40"));
            Assert.Single(Lines("payment", "65564=3", "65565=30"));
            // The buyer contact must travel with closeReceipt only and never with a payment line.
            Assert.Empty(Lines("payment", "1008=buyer@example.com"));
            Assert.Single(Lines("closeReceipt", "1008=buyer@example.com", "total", "270", "cash", "100", "printed", "buyer@example.com"));
            Assert.Equal(100m, (await service.GetMoneyBoxSumm()).Value);

            // Changing the mode between two receipts shows that it is read for each receipt: the
            // second opening carries True where the first carried False.
            _settings.PrintReceiptMode = PrintReceiptMode.OnlyElectronically;
            Ok(await service.PrintSaleReceipt(Sale(0m, null, new Payment(PaymentType.Cash, 300m, 0m)), true, false, true));
            Assert.Single(Lines("openReceipt", "65545=1", "65572=True"));
        }

        [Fact]
        public async Task RefundReceiptTakesCashFromTheDrawer()
        {
            var service = await Connect();
            // With 500 put in, a 300 cash refund leaves 200, so a refund takes cash out of the
            // drawer instead of adding to it.
            Ok(await service.CashIncome(500m));
            Ok(await service.PrintRefundReceipt(Sale(0m, null, new Payment(PaymentType.Cash, 300m, 0m)), true, false, true));

            Assert.Single(Lines("openReceipt", "65545=2"));
            Assert.Equal(200m, (await service.GetMoneyBoxSumm()).Value);
        }

        [Fact]
        public async Task CorrectionReceiptRegistersThePaidSumUnderItsType()
        {
            var service = await Connect();
            _settings.PrintReceiptMode = PrintReceiptMode.OnlyElectronically;
            // The correction registers 1000 less the payment's third argument of 200. That gives
            // 800 as the position sum, as the advance payment and as the close total.
            Ok(await service.CorrectionReceipt(new ReceiptCorrectionData
            {
                Atol = new ReceiptCorrectionData.AtolData
                {
                    CorrectionType = CorrectionType.ChequeSellReturnCorrection,
                    Payment = new Payment(PaymentType.Advance, 1000m, 200m),
                    TaxNumber = TaxNumber.TaxVat118,
                    Name = "Коррекция",
                    CorrectionReason = "Сбой",
                    CorrectionReasonDocumentNumber = "7",
                    CorrectionReasonDocumentDate = new DateTime(2026, 12, 1),
                    CashierName = "Иванов"
                }
            }, true));

            Assert.Single(Lines("openReceipt", "65545=8", "65572=True"));
            Assert.Single(Lines("registration", "65634=800", "65569=8"));
            Assert.Single(Lines("payment", "65564=2", "65565=800"));
            Assert.Single(Lines("closeReceipt", "type", "8", "total", "800", "electronically"));
        }

        [Fact]
        public async Task ShiftOpensAndReportsRunUntilZClosesIt()
        {
            // Electronic mode is set before Connect so that the openShift request already carries
            // electronically true.
            _settings.PrintReceiptMode = PrintReceiptMode.OnlyElectronically;
            var service = await Connect();
            Assert.True((await service.GetStatus()).Value.SessionOpened);
            Ok(await service.ReportX("Иванов"));
            Ok(await service.ReportOfdTest("Иванов"));
            // The Z report closes the shift, as the status check after it confirms.
            Ok(await service.ReportZ("Иванов", true));

            Assert.Single(Lines("processJson", "65645={\"type\":\"openShift\",\"electronically\":true}"));
            Assert.Single(Lines("processJson", "65645={\"type\":\"reportX\"}"));
            Assert.Single(Lines("report", "65546=6"));
            Assert.Single(Lines("report", "65546=0", "65749=True"));
            Assert.False((await service.GetStatus()).Value.SessionOpened);
        }

        [Fact]
        public async Task CashInAndOutMoveTheDrawerAndTooLargeCashOutIsRefusedByTheDriver()
        {
            var service = await Connect();
            Ok(await service.CashIncome(500m));
            Ok(await service.CashOutcome(200m));
            Ok(await service.OpenMoneyBoxDrawer());
            Assert.Equal(300m, (await service.GetMoneyBoxSumm()).Value);
            Assert.Single(Lines("processJson", "65645={\"type\":\"openCashDrawer\"}"));

            // 1000 is more than the 300 in the drawer. The driver's refusal comes back as
            // OtherError with raw code 80 and a description, and the drawer sum stays at 300.
            var refused = (await service.CashOutcome(1000m));
            Assert.Equal(ResultCode.OtherError, refused.Code);
            Assert.Equal(80, refused.RawCode);
            Assert.False(string.IsNullOrEmpty(refused.Description));
            Assert.Equal(300m, (await service.GetMoneyBoxSumm()).Value);
        }

        [Fact]
        public async Task SaleOnAClosedShiftComesBackAsTheDriversRefusal()
        {
            var service = await Connect(false);
            // TestConnection succeeds even when no shift is open.
            Ok(await service.TestConnection());
            Assert.False((await service.GetStatus()).Value.SessionOpened);

            var result = (await service.PrintSaleReceipt(Sale(0m, null, new Payment(PaymentType.Cash, 300m, 0m)), true, false, true));
            Assert.Equal(ResultCode.OtherError, result.Code);
            Assert.Equal(73, result.RawCode);
            Assert.Contains(Journal(), l => l.StartsWith("openReceipt") && l.EndsWith("-> 73 " + result.Description));
        }

        [Fact]
        public async Task CancelReceiptAndCut()
        {
            var service = await Connect();
            // Cancelling answers Ok even when no receipt is open.
            Ok(await ((IFiscalService)service).CancelCheck());
            Ok(await service.FullCutCheck());
            Assert.Single(Lines("cut", "65552=1"));
        }

        [Fact]
        public async Task OfdBacklogFnExpiryAndShiftExpiry()
        {
            // Taken one second early so that a first-unsent date stamped within the same second
            // still falls inside the range.
            var before = DateTime.Now.AddSeconds(-1);
            var service = await Connect();
            Ok(await service.PrintSaleReceipt(Sale(0m, null, new Payment(PaymentType.Cash, 300m, 0m)), true, false, true));

            Assert.Equal(2, (await service.GetOfdUnsentCount()).Value);
            Assert.InRange((await service.GetOfdFirstUnsentDate()).Value, before, DateTime.Now);
            Assert.True((await service.GetFnExpirationDate()).Value > DateTime.Now.AddMonths(1));
            // The shift expiry is expected 24 hours after opening, so the window runs from the
            // test's start to now, each plus 24 hours.
            Assert.InRange((await service.GetShiftExpiredTime()).Value, before.AddHours(24), DateTime.Now.AddHours(24));
        }

        [Fact]
        public async Task PaymentSlipPrintsCentredUntilTheShiftExpiresAndLinesKeepTheirSide()
        {
            var service = await Connect();
            Ok(await service.PrintPaymentSlip("slip"));
            Ok(await service.PrintLeftString("left"));
            Ok(await service.PrintRightString("right"));
            // Each text is expected with its own alignment value: 1 for the slip, 0 for the left
            // string, 2 for the right string.
            Assert.Single(Lines("printText", "65536=slip", "65538=1"));
            Assert.Single(Lines("printText", "65536=left", "65538=0"));
            Assert.Single(Lines("printText", "65536=right", "65538=2"));

            // The shift is closed first so that the next opening happens with
            // ATOL_STUB_SHIFT_HOURS at "0". The test expects the shift opened that way to be over
            // already.
            Ok(await service.ReportZ("Иванов", true));
            Environment.SetEnvironmentVariable("ATOL_STUB_SHIFT_HOURS", "0");
            Ok(await service.OpenSession("Иванов", true));
            // The slip is refused with OverSessionError and raw code -3822, and no printText is
            // journaled for it. The sale below gets the same result code with raw code 68.
            var slip = (await service.PrintPaymentSlip("late"));
            Assert.Equal(ResultCode.OverSessionError, slip.Code);
            Assert.Equal(-3822, slip.RawCode);
            Assert.Empty(Lines("printText", "65536=late"));

            var sale = (await service.PrintSaleReceipt(Sale(0m, null, new Payment(PaymentType.Cash, 300m, 0m)), true, false, true));
            Assert.Equal(ResultCode.OverSessionError, sale.Code);
            Assert.Equal(68, sale.RawCode);
        }

        [Fact]
        public async Task ReconnectAppliesChangedConnectSettings()
        {
            var service = await Connect();
            // Reconnecting with unchanged settings must not send them again, so setSettings stays
            // at the single line written by Connect.
            Ok(await service.UpdateScannerConnection());
            Assert.Single(Lines("setSettings"));

            var settings = "{\"Model\":\"67\",\"Port\":2,\"IPAddress\":\"10.0.0.5\",\"OfdChannel\":2}";
            _settings.Atol10ConnectSettings = settings;
            Ok(await service.UpdateScannerConnection());
            var journal = Journal().ToList();
            // The exact JSON is expected after setSettings. An index above 0 holds because earlier
            // connection lines come before it.
            var applied = journal.IndexOf("setSettings " + settings);
            Assert.True(applied > 0);
            // Applying the settings is followed at once by open and then enableOfdChannel, in that
            // order.
            Assert.Equal(new[] { "open", "enableOfdChannel" }, journal.Skip(applied + 1).Take(2));
            Ok(await service.PrintSaleReceipt(Sale(0m, null, new Payment(PaymentType.Cash, 300m, 0m)), true, false, true));
            // The sale does not apply the settings again, so the count stays at two.
            Assert.Equal(2, Lines("setSettings").Length);
        }

        [Fact]
        public async Task DefaultConnectSettingsAndTheSevenOptionLists()
        {
            var service = await Connect(false);
            // The default settings come back as text containing a Model field.
            Assert.Contains("\"Model\"", service.GetDefaultAtolConnectSettings());
            foreach (var list in new[] { service.GetAtol10Models(), service.GetAtol10BaudRates(), service.GetAtol10Ports(),
                service.GetAtol10OfdChannels(), service.GetAtol10Bits(), service.GetAtol10StopBits(), service.GetAtol10Parities() })
            {
                var elements = (await list).Value;
                Assert.NotEmpty(elements);
                Assert.All(elements, e => Assert.False(string.IsNullOrEmpty(e.Key) || string.IsNullOrEmpty(e.Description)));
            }
            // Port key 2 must be described as TCP/IP, the port the reconnect test puts in its
            // settings.
            Assert.Contains((await service.GetAtol10Ports()).Value, e => e.Key == "2" && e.Description == "TCP/IP");
        }

        [Fact]
        public async Task ArchiveCloseEndsTheShiftAndFiscalWork()
        {
            var service = await Connect();
            // Closing the archive also closes the shift, and opening a new shift afterwards must
            // fail.
            Ok(await service.FiscalModeCloseArchive());
            Assert.Single(Lines("processJson", "65645={\"type\":\"closeArchive\",\"electronically\":false}"));
            Assert.False((await service.GetStatus()).Value.SessionOpened);
            Assert.NotEqual(ResultCode.Ok, (await service.OpenSession("Иванов", true)).Code);
        }

        [Fact]
        public async Task CallsTheDeviceDoesNotDoAnswerOkWithEmptyValues()
        {
            var service = await Connect(false);
            // Counting journal lines before and after shows that none of these calls reaches the
            // driver. Each one answers Ok or an empty value from the service alone.
            var lines = Journal().Length;
            Assert.Empty((await service.GetWifiModes()).Value);
            Assert.Empty((await service.GetOfdChannels()).Value);
            Assert.Equal(string.Empty, (await service.GetWifiNetworkName()).Value);
            Assert.Equal(0, (await service.GetWifiChannelNumber()).Value);
            Ok(await service.SetOfdChannel(1));
            Ok(await service.FiscalModeRegister(new FiscalRegistrationData()));
            Ok(await service.FiscalModeCorrectRegistration(new FiscalRegistrationData()));
            Assert.Equal(lines, Journal().Length);
        }
    }
}
