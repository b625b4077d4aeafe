/*
 * Runs UcsService operations and checks three things: their results, the slips handed to the print
 * callback, and the request and answer lines in the journal file. Printer builds that callback; it
 * records each slip in _slips and reports a scripted print outcome. Wait polls a condition for up
 * to about ten seconds. Text reads a control of an open UcsForm on the form's own thread. The
 * payment test uses both to answer the reprint dialog while a second payment runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PilotNt;
using Ucs;
using Ucs.Windows.Resources;
using Xunit;

namespace Tests
{
    // Each test plays the terminal in a temp working directory holding the relative names
    // "C:\UCS\BIN" and "C:\UCS\micromgl.cfg", with its own journal; the operations keep their
    // fixed waits, so each job runs once.
    public class UcsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ucs-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousDir = Directory.GetCurrentDirectory();
        private readonly List<string> _slips = new List<string>();

        public UcsTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, @"C:\UCS\BIN"));
            // The config starts with port COM3 at 9600, which the SetConfiguration test rewrites.
            File.WriteAllText(Path.Combine(_dir, @"C:\UCS\micromgl.cfg"), "PORT=COM3:9600\n");
            Environment.SetEnvironmentVariable("STUB_JOURNAL", Path.Combine(_dir, "journal.txt"));
            // Made current last, so the relative C:\UCS names resolve inside this test's folder.
            Directory.SetCurrentDirectory(_dir);
        }

        public void Dispose()
        {
            // A dialog left open (a failed step) would keep its thread and the test run alive.
            foreach (var form in Application.OpenForms.OfType<UcsForm>().ToList())
                form.Invoke(new Action(form.Close));
            // The working directory and the journal variable are process-wide, so both are
            // restored for the next test.
            Directory.SetCurrentDirectory(_previousDir);
            Environment.SetEnvironmentVariable("STUB_JOURNAL", null);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Read anew on each access, so a Wait on it sees lines written meanwhile.
        /// </summary>
        private string Journal => File.ReadAllText(Path.Combine(_dir, "journal.txt"));

        private Func<string, Task<CheckPrintingResult>> Printer(params bool[] outcomes)
        {
            return slip =>
            {
                _slips.Add(slip);
                // The nth slip gets outcomes[min(n, length) − 1], so the last outcome repeats:
                // with false, true the first slip fails and every later one succeeds.
                return Task.FromResult(new CheckPrintingResult { CheckPrintingSuccess = outcomes[Math.Min(_slips.Count, outcomes.Length) - 1] });
            };
        }

        private static void Wait(Func<bool> condition)
        {
            // Up to 100 polls 100 ms apart, about ten seconds; the final assert fails the test if
            // the condition never held.
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        private static string Text(Form form, string control)
        {
            // Runs on the form's thread; Find without searching children, followed by Single,
            // needs exactly one direct child with that name.
            return (string)form.Invoke(new Func<string>(() => form.Controls.Find(control, false).Single().Text));
        }

        [Fact]
        public async Task PaymentLogsInPaysAndOffersToPrintTheSlipAgain()
        {
            var service = new UcsService();
            // The amount is in kopecks, as the slip's 15.50 shows; the first print fails and a
            // reprint succeeds.
            var result = await service.Payment(1550, Printer(false, true));

            Assert.True(result.Success);
            Assert.Matches("^[0-9]{12}$", result.Result.Rrn);
            // The failed first print is reported in the result while the payment itself succeeds.
            Assert.False(result.Result.PrintCheckResult.CheckPrintingSuccess);
            Assert.Contains("SALE 15.50 RUB", _slips.Single());
            Assert.Contains("RRN " + result.Result.Rrn, _slips.Single());
            Assert.Contains("\"30000000000001\" -> 0 \"311000000001", Journal);
            Assert.Contains("\"1010000000010C000000001550\" -> 0 \"50", Journal);

            // The dialog stays open asking whether to print again; Yes, pressed while the next
            // payment talks to the terminal, prints and closes it and leaves that payment alone.
            var form = Application.OpenForms.OfType<UcsForm>().Single();
            Wait(() => Text(form, "UcsFormLabel") == UcsResource.error_while_printing_check);
            Assert.Equal(UcsResource.operation_completed_successfully, Text(form, "UcsTitleLabel"));
            // A second payment is started and left running until the terminal has answered its
            // request.
            var next = service.Payment(2000, Printer(true));
            Wait(() => Journal.Contains("\"1010000000010C000000002000\" -> 0 \"50"));
            // Mono's ShowDialog disables every open window, Windows only those of its own thread.
            form.Invoke(new Action(() => { form.Enabled = true; ((Button)form.Controls.Find("UcsFormYesButton", false).Single()).PerformClick(); }));
            Assert.True((await next).Success);
            Wait(() => !Application.OpenForms.OfType<UcsForm>().Any());
            // The first slip, its reprint, which equals it, and the second payment's slip.
            Assert.Equal(3, _slips.Count);
            Assert.Equal(_slips[0], _slips[1]);
        }

        [Fact]
        public async Task DeclinedPaymentPrintsItsSlipAndFails()
        {
            // The terminal answers this amount as declined, and the slip still goes to the
            // printer.
            var result = await new UcsService().Payment(6660, Printer(true));

            Assert.False(result.Success);
            Assert.Contains("DECLINED 05", _slips.Single());
            Assert.True(result.Result.PrintCheckResult.CheckPrintingSuccess);
        }

        [Fact]
        public async Task RefundReversesASaleAndFallsBackToCreditForAnUnknownOne()
        {
            // The RRN of this sale is what both refunds below refer to.
            var sale = await new UcsService().Payment(2000, Printer(true));
            var rrn = sale.Result.Rrn;

            // No refund amount given refunds the whole sale.
            var reversal = await new UcsService().Refund(2000, Printer(true), rrn);
            Assert.True(reversal.Success);
            Assert.Contains("REVERSAL 20.00 RUB", _slips[1]);
            // The reversal request carries the sale's RRN.
            Assert.Contains("\"1A100000000118" + rrn + "000000002000\" -> 0 \"50", Journal);

            // The sale is reversed now: the terminal answers 54 and the refund goes as a credit.
            var credit = await new UcsService().Refund(2000, Printer(true), rrn, 2000);
            Assert.True(credit.Success);
            Assert.Contains("REFUND 20.00 RUB", _slips[2]);
            // The credit is a new transaction with its own RRN.
            Assert.NotEqual(rrn, credit.Result.Rrn);
            // The 54 answer has to come before the credit request in the journal.
            Assert.Matches("-> 0 \"54[^\\n]*\\n(.*\\n)*.*\"1410000000010C000000002000\" -> 0 \"50", Journal);
        }

        [Fact]
        public async Task CheckCopyPrintsAPartialRefundAgain()
        {
            // A 12.00 refund from a 50.00 amount with an empty RRN is sent as the same kind of
            // request as the credit above.
            var refund = await new UcsService().Refund(5000, Printer(true), "", 1200);
            Assert.True(refund.Success);
            Assert.Contains("\"1410000000010C000000001200\"", Journal);
            // The four-digit check number printed on the slip is what CheckCopy is asked for.
            var number = Regex.Match(_slips.Single(), "CHECK ([0-9]{4})").Groups[1].Value;

            var copy = await new UcsService().CheckCopy(number);

            Assert.True(copy.Success);
            Assert.Contains("COPY\nREFUND 12.00 RUB\nCHECK " + number, copy.Result);
        }

        [Fact]
        public async Task CloseDayReturnsTheTotals()
        {
            var result = await new UcsService().CloseDay();

            Assert.True(result.Success);
            Assert.StartsWith("\nDAY CLOSED\nSALE ", result.Result);
            Assert.Contains("\"21100000000100\" -> 0", Journal);
        }

        [Fact]
        public async Task CloseDayIsSentAgainAfterTheTerminalAsksForLogin()
        {
            // Set only around this one call, since environment variables are process-wide.
            Environment.SetEnvironmentVariable("UCS_MS_LOGOUT", "1");
            var result = await new UcsService().CloseDay();
            Environment.SetEnvironmentVariable("UCS_MS_LOGOUT", null);

            Assert.True(result.Success);
            Assert.StartsWith("\nDAY CLOSED\n", result.Result);
            // The request was answered 51, sent again, and the day still closed.
            Assert.Contains("\"21100000000100\" -> 0 \"51", Journal);
        }

        [Fact]
        public async Task ShortReportReturnsTheTotals()
        {
            var result = await new UcsService().ShortReport();

            Assert.True(result.Success);
            Assert.StartsWith("\nSHORT REPORT\nSALE ", result.Result);
            Assert.Contains("\"251000000001012\" -> 0", Journal);
        }

        [Fact]
        public async Task FullReportListsTheTransactions()
        {
            var result = await new UcsService().FullReport();

            Assert.True(result.Success);
            Assert.StartsWith("\nFULL REPORT\n", result.Result);
            Assert.Contains("\"251000000001013\" -> 0", Journal);
        }

        [Fact]
        public async Task SetConfigurationRewritesTheComPort()
        {
            var service = new UcsService();

            Assert.True((await service.SetConfiguration(5)).Success);
            // Only the port number is replaced; the speed stays 9600.
            Assert.Equal("PORT=COM5:9600\n", File.ReadAllText(@"C:\UCS\micromgl.cfg"));

            File.WriteAllText(@"C:\UCS\micromgl.cfg", "PORT=USB\n");
            // With no COM port in the config, the call reports failure.
            Assert.False((await service.SetConfiguration(5)).Success);
        }
    }
}
