// A checkout's use of these libraries: the fiscal switch over the three printer handlers, the
// scale, and a UCS card payment whose bank slip the fiscal printer prints.
// Usage: Example.exe Atol10|Shtrih|VikiPrint
using System;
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
using PilotNt;
using Scale1CConnector;
using Ucs;

namespace Example
{
    internal static class Program
    {
        private const string Cashier = "Иванова";

        /// <summary>
        /// The first argument must be given, or indexing throws. The exit code is Run's result: 0
        /// after the sale and X report, and 1 when weighing or the card payment fails.
        /// </summary>
        private static int Main(string[] args) => Run(args[0]).GetAwaiter().GetResult();

        private static async Task<int> Run(string driverName)
        {
            var settings = new WindowsFiscalSettingsRepository();
            // The handlers and the switch all get this one settings repository.
            var fiscal = new SwitchFiscalService(
                new Lazy<IShtrihFiscalService>(() => new ShtrihFiscalService(new WindowsShtrihFiscalPrinter(), settings)),
                // This project has no Lanvarel or Modulkassa handler: a caller that has one hands it
                // in here. These are created only if that driver is chosen.
                new Lazy<ILanvarelFiscalService>(() => throw new NotSupportedException("no Lanvarel handler here")),
                new Lazy<IModulkassaFiscalService>(() => throw new NotSupportedException("no Modulkassa handler here")),
                new Lazy<IAtol10FiscalService>(() => new WindowsAtol10FiscalService(settings, new NullComPortsService())),
                new Lazy<IVikiPrintFiscalService>(() => new WindowsVikiPrintFiscalService(settings)),
                settings);

            // Enum.Parse is case-sensitive here, so "atol10" or an unknown name throws
            // ArgumentException.
            settings.PrinterDriver = (PrinterDriver)Enum.Parse(typeof(PrinterDriver), driverName);
            // Defaults from the switch are written only when no connect settings are saved, so
            // saved ones are kept.
            if (settings.PrinterDriver == PrinterDriver.Atol10 && string.IsNullOrWhiteSpace(settings.Atol10ConnectSettings))
                settings.Atol10ConnectSettings = fiscal.GetDefaultAtolConnectSettings();
            if (settings.PrinterDriver == PrinterDriver.Shtrih && string.IsNullOrWhiteSpace(settings.ShtrihConnectSettings))
                settings.ShtrihConnectSettings = fiscal.GetDefaultShtrihConnectSettings();
            if (settings.PrinterDriver == PrinterDriver.VikiPrint && string.IsNullOrWhiteSpace(settings.VikiPrintConnectSettings))
                settings.VikiPrintConnectSettings = fiscal.GetDefaultVikiPrintConnectSettings();

            // The connection is made before the shift is opened. Results are only printed, so a
            // failure here does not stop the run.
            Print("connect", await fiscal.UpdateScannerConnection());
            Print("open shift", await fiscal.OpenSession(Cashier, true));

            var scale = new Scale1CService();
            var weighing = scale.ReadWeight();
            // The weight is rounded to grams with decimal (banker's) rounding, e.g. 0.4567 → 0.457
            // and 0.4565 → 0.456.
            var quantity = Math.Round((decimal)scale.Weight, 3);
            Console.WriteLine($"scale: {weighing.Success} {weighing.Result}, {quantity} kg");
            if (!weighing.Success)
                return 1;

            // The third argument is quantity × price rounded to 2 places, e.g. 0.457 kg × 650 =
            // 297.05.
            var cheese = new ReceiptPosition(quantity, 650m, Math.Round(quantity * 650m, 2), "Сыр весовой", 0m, TaxNumber.TaxVat10, new string[0], "100", null, false, false, 0);
            var bread = new ReceiptPosition(2m, 45m, 90m, "Хлеб", 0m, TaxNumber.TaxVat10, new string[0], "200", null, false, false, 0);
            const decimal discount = 5m;
            // The fixed 5 discount comes off the sum of both positions, e.g. 297.05 + 90 − 5 =
            // 382.05.
            var total = cheese.NetPrice + bread.NetPrice - discount;

            // Because total has at most two decimals, the cast to hundredths is exact: 382.05 →
            // 38205.
            var card = await new UcsService().Payment((int)(total * 100), async slip =>
            {
                // When bank slips are not to be printed, the callback reports success without
                // printing, so the payment goes on.
                if (settings.PrintBankReceiptMode != PrintBankReceiptMode.Print)
                    return new CheckPrintingResult { CheckPrintingSuccess = true };
                var printed = await fiscal.PrintPaymentSlip(slip);
                Print("bank slip", printed);
                // The slip counts as printed only on ResultCode.Ok, and the printer's result goes
                // back with it.
                return new CheckPrintingResult { CheckPrintingSuccess = printed.Code == ResultCode.Ok, CheckPrintingData = printed };
            });
            // Result may be absent when the payment fails, so the RRN is read null-safely.
            Console.WriteLine($"card payment of {total}: {card.Success} {card.ErrorCode}, RRN {card.Result?.Rrn}");
            if (!card.Success)
                return 1;

            // One card payment covers the whole discounted total, the same sum charged on the
            // terminal.
            var receipt = new Receipt(new[] { cheese, bread }, discount, new[] { new Payment(PaymentType.PayCard, total, 0m) },
                Cashier, null, null, "1", null, null, null, Guid.NewGuid());
            // Whether the sale receipt is printed follows the receipt print mode setting.
            Print("sale", await fiscal.PrintSaleReceipt(receipt, true, false, settings.PrintReceiptMode == PrintReceiptMode.Print));
            Print("X report", await fiscal.ReportX(Cashier));
            return 0;
        }

        private static void Print(string what, FiscalResult result) =>
            Console.WriteLine($"{what}: {result.Code} {result.RawCode} {result.Description}");
    }
}
