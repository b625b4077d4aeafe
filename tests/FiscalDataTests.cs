/*
 * Tests types from Fiscal.Data: spreading a receipt-level discount over the positions, the size
 * limit and default of a cliche, whitespace handling in formatted strings, result mapping,
 * resource strings, and a fiscal service that does nothing. The helpers build positions whose
 * second argument is net plus discount. They also build receipts with one cash payment made from
 * paid + 5 and 5, so the tests reason about the paid value alone.
 */
using System;
using System.Linq;
using Fiscal;
using Fiscal.Data;
using Xunit;

namespace Tests
{
    public class FiscalDataTests
    {
        /// <summary>
        /// The second argument is netPrice + discount, so each position's gross price agrees with
        /// its own discount.
        /// </summary>
        private static ReceiptPosition Position(decimal netPrice, decimal discount = 0m) =>
            new ReceiptPosition(1m, netPrice + discount, netPrice, "item", discount, TaxNumber.TaxVat18, null, null, null, false, false, 0);

        private static Receipt Receipt(decimal discount, decimal paid, params ReceiptPosition[] positions) =>
            new Receipt(positions, discount, new[] { new Payment(PaymentType.Cash, paid + 5m, 5m) },
                "cashier", null, null, "1", null, null, null, Guid.NewGuid());

        [Fact]
        public void ReceiptDiscountIsSpreadSoNetPricesAddUpToThePayments()
        {
            // Three positions of 10 with a receipt discount of 1 and payments of 29. The positions
            // sum to 30, so the 1 must move into them.
            var merged = Receipt(1m, 29m, Position(10m), Position(10m), Position(10m)).MergeDiscountToPositions();

            // After merging, the receipt keeps no discount of its own.
            Assert.Equal(0m, merged.Discount);
            Assert.Equal(29m, merged.CheckPositions.Sum(p => p.NetPrice));
            // 0.33 each, and the cent left over goes to the first position.
            Assert.Equal(new[] { 9.66m, 9.67m, 9.67m }, merged.CheckPositions.Select(p => p.NetPrice));
            // The discounts mirror the net prices: 10 - 9.66 = 0.34 on the first position and 0.33
            // on each other, together 1.
            Assert.Equal(new[] { 0.34m, 0.33m, 0.33m }, merged.CheckPositions.Select(p => p.Discount));
        }

        [Fact]
        public void ReceiptThatCannotMatchItsPaymentsThrows()
        {
            // No position can give up a cent without a negative discount.
            Assert.Throws<InvalidOperationException>(() => Receipt(0m, 20.01m, Position(10m), Position(10m)).MergeDiscountToPositions());
            // A gap that is not whole cents cannot be closed.
            Assert.Throws<InvalidOperationException>(() => Receipt(0m, 19.995m, Position(10m), Position(10m)).MergeDiscountToPositions());
        }

        [Fact]
        public void ClicheHoldsAtMostTwentyLinesAndHasADefault()
        {
            // A local helper that makes n plain one-character lines.
            FiscalFormatedString[] Lines(int n) => Enumerable.Range(0, n).Select(i => new FiscalFormatedString("l", false, false)).ToArray();

            // 15 header lines plus 6 footer lines is 21, one over the limit of twenty, so the
            // constructor rejects them.
            Assert.Throws<ArgumentException>(() => new Cliche(Lines(15), Lines(6)));
            // 10 plus 10 is exactly twenty and is accepted.
            Assert.Equal(10, new Cliche(Lines(10), Lines(10)).FooterLines.Count);
            var cliche = Cliche.GetDefaultCliche();
            Assert.Equal("ДОБРО ПОЖАЛОВАТЬ", cliche.HeaderLines[1].String);
            Assert.Equal("ЗА ПОКУПКУ!", cliche.FooterLines[1].String);
        }

        [Fact]
        public void FormattedStringsAndCenteredLinesFollowTheWhitespaceRules()
        {
            // The tab and newline collapse into one space and trailing spaces are removed, but the
            // leading space stays. A null input becomes an empty string.
            Assert.Equal(" a b", new FiscalFormatedString(" a\t\nb  ", false, false).String);
            Assert.Equal(string.Empty, new FiscalFormatedString(null, false, false).String);
            // Width 7 minus length 2 leaves 5. The left pad is 2, which is 5 / 2 rounded down, and
            // no right pad is added.
            Assert.Equal("  ab", "ab".CenterLine(7));
            // A line longer than the width comes back unchanged, not cut.
            Assert.Equal("abcdef", "abcdef".CenterLine(4));
        }

        [Fact]
        public void ReplaceValueKeepsTheCodesOfAFailure()
        {
            var failed = FiscalResult.Fail<int>(ResultCode.NetworkError, -5, "no link");
            // Mapping a failure still applies the selector to the default value 0, giving "0",
            // while the code, raw code and description pass through.
            var mapped = failed.ReplaceValue(v => v.ToString());

            Assert.Equal((ResultCode.NetworkError, -5, "no link", "0"), (mapped.Code, mapped.RawCode, mapped.Description, mapped.Value));
            // On success, the overload that takes a value simply becomes Ok with that value.
            Assert.Equal("x", FiscalResult.Ok().ReplaceValue("x").Value);
        }

        [Fact]
        public void ReceiptStringsComeFromTheEmbeddedResource()
        {
            // These texts come from the embedded resource, so changing the resource text makes
            // this test fail.
            Assert.Equal("Кассир", FiscalStrings.Cashier);
            Assert.Equal("Превышен интервал ожидания данных", FiscalStrings.SessionExpired);
        }

        [Fact]
        public async System.Threading.Tasks.Task NullFiscalServiceAnswersEveryCallWithSuccessAndEmptyValues()
        {
            IFiscalService service = new NullFiscalService();
            // Reflection walks every interface method that returns a Task and calls it with
            // default arguments: zero for value types and null otherwise.
            foreach (var method in typeof(IFiscalService).GetMethods().Where(m => typeof(System.Threading.Tasks.Task).IsAssignableFrom(m.ReturnType)))
            {
                var args = method.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
                var task = (System.Threading.Tasks.Task)method.Invoke(service, args);
                await task;
                // Result is read by reflection because its generic type differs from method to
                // method. Each one must be a FiscalResult with code Ok.
                var result = (FiscalResult)task.GetType().GetProperty("Result").GetValue(task);
                Assert.Equal(ResultCode.Ok, result.Code);
            }

            // Beyond reporting success, the values are empty: a zero sum, a closed session, empty
            // lists and an empty settings string.
            Assert.Equal(0m, (await service.GetMoneyBoxSumm()).Value);
            Assert.False((await service.GetStatus()).Value.SessionOpened);
            Assert.Empty((await service.GetWifiModes()).Value);
            Assert.Empty((await service.GetAtol10Models()).Value);
            Assert.Equal(string.Empty, service.GetDefaultAtolConnectSettings());
        }
    }
}
