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
            File.WriteAllText(Path.Combine(_dir, @"C:\UCS\micromgl.cfg"), "PORT=COM3:9600\n");
            Environment.SetEnvironmentVariable("STUB_JOURNAL", Path.Combine(_dir, "journal.txt"));
            Directory.SetCurrentDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previousDir);
            Environment.SetEnvironmentVariable("STUB_JOURNAL", null);
            Directory.Delete(_dir, true);
        }

        private string Journal => File.ReadAllText(Path.Combine(_dir, "journal.txt"));

        private Func<string, Task<CheckPrintingResult>> Printer(params bool[] outcomes)
        {
            return slip =>
            {
                _slips.Add(slip);
                return Task.FromResult(new CheckPrintingResult { CheckPrintingSuccess = outcomes[Math.Min(_slips.Count, outcomes.Length) - 1] });
            };
        }

        private static void Wait(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        private static string Text(Form form, string control)
        {
            return (string)form.Invoke(new Func<string>(() => form.Controls.Find(control, false).Single().Text));
        }

        [Fact]
        public async Task PaymentLogsInPaysAndOffersToPrintTheSlipAgain()
        {
            var result = await new UcsService().Payment(1550, Printer(false, true));

            Assert.True(result.Success, Journal + "|" + result.Data);
            Assert.Matches("^[0-9]{12}$", result.Result.Rrn);
            Assert.False(result.Result.PrintCheckResult.CheckPrintingSuccess);
            Assert.Contains("SALE 15.50 RUB", _slips.Single());
            Assert.Contains("RRN " + result.Result.Rrn, _slips.Single());
            Assert.Contains("\"30000000000001\" -> 0 \"311000000001", Journal);
            Assert.Contains("\"1010000000010C000000001550\" -> 0 \"50", Journal);

            // The dialog stays open asking whether to print again; Yes prints and closes it.
            var form = Application.OpenForms.OfType<UcsForm>().Single();
            Wait(() => Text(form, "UcsFormLabel") == UcsResource.error_while_printing_check);
            Assert.Equal(UcsResource.operation_completed_successfully, Text(form, "UcsTitleLabel"));
            form.Invoke(new Action(() => ((Button)form.Controls.Find("UcsFormYesButton", false).Single()).PerformClick()));
            Wait(() => !Application.OpenForms.OfType<UcsForm>().Any());
            Assert.Equal(2, _slips.Count);
            Assert.Equal(_slips[0], _slips[1]);
        }
    }
}
