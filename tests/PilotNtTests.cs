/*
 * Drives the PilotNt terminal functions through GlobalMembers. Each test checks both the answer
 * structures the library fills in and a text journal the library writes to the file named by
 * STUB_JOURNAL. Every test gets its own journal path from the constructor and loses it in Dispose,
 * so journal indexes count from that test's first call. Some state persists in the loaded library
 * between tests, such as day totals and the last authorisation. Tests that depend on it clear it
 * first with close_day.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using PilotNt;
using Xunit;
using Api = PilotNt.PilotNtApi.GlobalMembers;

namespace Tests
{
    // Calls the pilot_nt.dll bindings over the libpilot_nt.so stand-in, as a caller of PilotNt does.
    public class PilotNtTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each test, which xUnit runs on a fresh instance, its own
        /// empty journal.
        /// </summary>
        private readonly string _journal = Path.Combine(Path.GetTempPath(), "pilot_nt_" + Guid.NewGuid() + ".log");

        public PilotNtTests()
        {
            // The journal is read back from this path, so the variable must be set before the
            // first library call.
            Environment.SetEnvironmentVariable("STUB_JOURNAL", _journal);
        }

        public void Dispose()
        {
            // Clearing the variable and deleting the file stops later tests from writing to or
            // reading this test's journal.
            Environment.SetEnvironmentVariable("STUB_JOURNAL", null);
            File.Delete(_journal);
        }

        /// <summary>
        /// A missing file means nothing has been logged yet and is read as an empty journal.
        /// </summary>
        private string[] Journal() => File.Exists(_journal) ? File.ReadAllLines(_journal) : new string[0];

        private static PilotNtApi.auth_answer Authorize(PilotNtApi.OpetationTypes type, uint amount, string track2, out int result)
        {
            // TType and Amount go in through the answer struct. It is passed by ref so the library
            // can fill in the reply fields on the same value.
            var answer = new PilotNtApi.auth_answer { TType = (int)type, Amount = amount };
            result = Api.card_authorize(track2, ref answer);
            return answer;
        }

        /// <summary>
        /// Extracts the six-digit code from the receipt text. With no match, Groups[1].Value is
        /// empty, which the declined test relies on.
        /// </summary>
        private static string AuthCode(PilotNtApi.auth_answer answer) =>
            Regex.Match(answer.Check, @"Код авторизации: (\d{6})").Groups[1].Value;

        [Fact]
        public void PurchaseAndReturnAnswerThroughAuthAnswer()
        {
            // Amounts are in hundredths: 12345 prints as 123.45 and 2500 as 25.00.
            var purchase = Authorize(PilotNtApi.OpetationTypes.OP_PURCHASE, 12345, "5469380041234567=2812", out var purchaseResult);
            var refund = Authorize(PilotNtApi.OpetationTypes.OP_RETURN, 2500, "4276380098765432=2812", out var refundResult);

            Assert.Equal(0, purchaseResult);
            Assert.Equal("00", purchase.RCode);
            Assert.Equal("APPROVED", purchase.AMessage);
            // The card type follows the card number: the 5469 card reports 2 and MasterCard, and
            // the 4276 card reports 1 and VISA.
            Assert.Equal(2, purchase.CType);
            Assert.Contains("ОПЛАТА\nMasterCard ************4567\nСумма: 123.45 руб", purchase.Check);
            Assert.Matches(@"\d{6}", AuthCode(purchase));
            Assert.Equal(0, refundResult);
            Assert.Equal("00", refund.RCode);
            Assert.Equal(1, refund.CType);
            Assert.Contains("ВОЗВРАТ ПОКУПКИ\nVISA ************5432\nСумма: 25.00 руб", refund.Check);
            var journal = Journal();
            // The journal records OP_PURCHASE as TType 1 and OP_RETURN as TType 3, with the result
            // code after the arrow.
            Assert.StartsWith("card_authorize track2=5469380041234567=2812 TType=1 Amount=12345 -> 0 RCode=00", journal[0]);
            Assert.StartsWith("card_authorize track2=4276380098765432=2812 TType=3 Amount=2500 -> 0", journal[1]);
        }

        [Fact]
        public void DeclinedAmountAndUnknownOperationAreRefused()
        {
            // 99999 is refused with RCode 51 and a nonzero result. A null track2 is passed here as
            // well.
            var declined = Authorize(PilotNtApi.OpetationTypes.OP_PURCHASE, 99999, null, out var declinedResult);
            // OP_BALANCE is refused too; only its result is checked.
            Authorize(PilotNtApi.OpetationTypes.OP_BALANCE, 100, null, out var balanceResult);

            Assert.NotEqual(0, declinedResult);
            Assert.Equal("51", declined.RCode);
            Assert.Equal("DECLINED", declined.AMessage);
            Assert.Contains("ОТКАЗАНО", declined.Check);
            Assert.Equal("", AuthCode(declined));
            Assert.NotEqual(0, balanceResult);
            // The declined call logs result 2 next to RCode 51.
            Assert.Contains("TType=1 Amount=99999 -> 2 RCode=51", Journal()[0]);
        }

        [Fact]
        public void DayCloseAndStatisticsReportTheDaysTotals()
        {
            var answer = new PilotNtApi.auth_answer();
            // Closing the day first clears totals left by earlier tests in this process, so the
            // statistics count only the three operations below.
            Api.close_day(ref answer);
            Authorize(PilotNtApi.OpetationTypes.OP_PURCHASE, 10000, null, out _);
            Authorize(PilotNtApi.OpetationTypes.OP_PURCHASE, 550, null, out _);
            Authorize(PilotNtApi.OpetationTypes.OP_RETURN, 2500, null, out _);

            // Purchases of 100.00 and 5.50 make 105.50. The 25.00 return is counted separately,
            // not subtracted.
            Assert.Equal(0, Api.get_statistics(ref answer));
            Assert.Contains("Оплата: 2 на 105.50 руб\nВозврат: 1 на 25.00 руб", answer.Check);
            // Closing the day reports the same totals under a reconciliation heading and then
            // resets them, as the next statistics call shows.
            Assert.Equal(0, Api.close_day(ref answer));
            Assert.Equal("00", answer.RCode);
            Assert.Contains("СВЕРКА ИТОГОВ\nОплата: 2 на 105.50 руб", answer.Check);
            Api.get_statistics(ref answer);
            Assert.Contains("Оплата: 0 на 0.00 руб", answer.Check);
            // Index 5 follows close_day, the three authorisations and get_statistics, at one
            // journal line each.
            Assert.Equal("close_day purchases=2/10550 returns=1/2500 -> 0", Journal()[5]);
        }

        [Fact]
        public void CommitAndRollbackActOnTheLastAuthorisation()
        {
            var answer = new PilotNtApi.auth_answer();
            var first = AuthCode(Authorize(PilotNtApi.OpetationTypes.OP_PURCHASE, 700, null, out _));
            // Suspend and then commit on the last authorisation both succeed, and once it is
            // committed it can no longer be rolled back.
            Assert.Equal(0, Api.SuspendTrx(700, first));
            Assert.Equal(0, Api.CommitTrx(700, first));
            Assert.NotEqual(0, Api.RollbackTrx(700, first));

            Api.close_day(ref answer);
            // A new authorisation replaces the first, so only the newest one can be rolled back,
            // and only with its exact amount.
            var second = AuthCode(Authorize(PilotNtApi.OpetationTypes.OP_PURCHASE, 800, null, out _));
            // first is no longer the last authorisation, and 801 does not match the amount of
            // second.
            Assert.NotEqual(0, Api.RollbackTrx(800, first));
            Assert.NotEqual(0, Api.RollbackTrx(801, second));
            Assert.Equal(0, Api.RollbackTrx(800, second));
            Api.get_statistics(ref answer);

            // The rolled-back purchase is gone from the totals that close_day had reset, so the
            // statistics show none.
            Assert.Contains("Оплата: 0 на 0.00 руб", answer.Check);
            Assert.Contains($"CommitTrx amount=700 authCode={first} -> 0", Journal());
            Assert.Contains($"RollbackTrx amount=800 authCode={second} -> 0", Journal());
        }

        [Fact]
        public void PinpadTestAndCardReadGiveTheCardOnTheReader()
        {
            // The card on the reader comes from PILOT_NT_CARD. It is cleared in finally so that
            // other tests do not see it.
            Environment.SetEnvironmentVariable("PILOT_NT_CARD", "2200150012349876=2912");
            try
            {
                // The caller sizes both buffers and the library fills them: four digits for last4
                // and a hash of CARD_HASH_LEN characters.
                var last4 = new StringBuilder(5);
                var hash = new StringBuilder(PilotNtApi.DefineConstants.CARD_HASH_LEN);
                Assert.Equal(0, Api.TestPinpad());
                Assert.Equal(0, Api.ReadCard(last4, hash));

                Assert.Equal("9876", last4.ToString());
                Assert.Matches("^[0-9a-f]{40}$", hash.ToString());
                // The journal shows the same hash that was returned, so both sides saw one value.
                Assert.Equal(new[] { "TestPinpad -> 0", "ReadCard -> 0 Last4Digits=9876 Hash=" + hash }, Journal());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PILOT_NT_CARD", null);
            }
        }

        [Fact]
        public void CardHolderAnswerComesBackInTheCallersBuffer()
        {
            var answer = new StringBuilder(PilotNtApi.DefineConstants.CARD_HOLDER_ANSWER_LEN);

            // The buffer's capacity is also passed as the answer length, which tells the library
            // how much it may write.
            Assert.Equal(0, Api.AskCardHolderAbout("Печатать чек?", answer, (uint)answer.Capacity));

            Assert.Equal("ДА", answer.ToString());
            Assert.Equal($"AskCardHolderAbout question=Печатать чек? answerLength={answer.Capacity} -> 0 ДА", Journal()[0]);
        }

        [Fact]
        public void PaymentInfoChainReachesTheAuthorisation()
        {
            var goods = new PilotNtApi.payment_info_item { dwTag = 2, Value = "Молоко", Flags = 1 };
            // The second item is copied to unmanaged memory because pNextItem is a raw pointer.
            // The first item links to it, and finally frees it after the call.
            var next = Marshal.AllocHGlobal(Marshal.SizeOf(goods));
            try
            {
                // false, because the fresh block holds no earlier structure that would need
                // releasing first.
                Marshal.StructureToPtr(goods, next, false);
                var payinfo = new PilotNtApi.payment_info_item { dwTag = 1, Value = "4607001", pNextItem = next };
                var answer = new PilotNtApi.auth_answer14 { ans = { TType = (int)PilotNtApi.OpetationTypes.OP_PURCHASE, Amount = 8990 } };

                Assert.Equal(0, Api.card_authorize14(null, ref answer, ref payinfo));

                Assert.Equal("00", answer.ans.RCode);
                // The journal lists each item as tag:value/flags in chain order, which shows that
                // the library followed pNextItem.
                Assert.EndsWith(" payinfo=1:4607001/0 2:Молоко/1", Journal()[0]);
            }
            finally
            {
                Marshal.FreeHGlobal(next);
            }
        }

        [Fact]
        public void MultiAuthCompletionGetsThePreauthorisationChain()
        {
            var answer = new PilotNtApi.auth_answer8();
            var preauths = new[]
            {
                new PilotNtApi.preauth_rec { Amount = 10000, RRN = "000000000011", Last4Digits = "5678" },
                new PilotNtApi.preauth_rec { Amount = 2550, RRN = "000000000012", Last4Digits = "5678" },
            };

            // The array and its length go in together, and the journal shows both records as
            // amount/RRN/last digits in order.
            Assert.Equal(0, Api.card_complete_multi_auth8(null, ref answer, preauths, preauths.Length));

            Assert.Equal("00", answer.auth_answ.RCode);
            Assert.Equal("card_complete_multi_auth8 track2=(null) NumAuths=2 preauths=10000/000000000011/5678 2550/000000000012/5678 -> 0", Journal()[0]);
        }

        [Fact]
        public void TerminalIdAndVersionComeBack()
        {
            // MAX_TERM + 1 leaves room for the terminator after the terminal id.
            var id = new StringBuilder(PilotNtApi.DefineConstants.MAX_TERM + 1);
            var answer = new PilotNtApi.auth_answer();

            Assert.Equal(0, Api.GetTerminalID(id));
            Assert.NotEqual(0u, Api.GetVer());
            Api.get_statistics(ref answer);

            Assert.Matches(@"^\d{8}$", id.ToString());
            // The statistics begin with the same id, so both calls read the same terminal.
            Assert.StartsWith("Терминал: " + id, answer.Check);
            Assert.Equal("GetTerminalID -> 0 " + id, Journal()[0]);
            Assert.StartsWith("GetVer -> 0x", Journal()[1]);
        }

        [Fact]
        public void ContextKeepsValuesUntilFreed()
        {
            // ctxAlloc returns a nonzero handle that every later ctx call uses.
            var ctx = Api.ctxAlloc();
            var pan = new StringBuilder(PilotNtApi.DefineConstants.MAX_PAN_N + 1);
            int cardType = 0;

            Assert.NotEqual(0, ctx);
            Assert.Equal(0, Api.ctxSetString(ctx, PilotNtApi.EParameterName.PAR_PAN, "4276380012345678"));
            Assert.Equal(0, Api.ctxSetInt(ctx, PilotNtApi.EParameterName.PAR_CARD_TYPE, 2));
            Assert.Equal(0, Api.ctxGetString(ctx, PilotNtApi.EParameterName.PAR_PAN, pan, pan.Capacity));
            Assert.Equal(0, Api.ctxGetInt(ctx, PilotNtApi.EParameterName.PAR_CARD_TYPE, ref cardType));
            // An unset parameter reads as a nonzero error and leaves cardType unchanged at 2, as
            // checked below.
            Assert.NotEqual(0, Api.ctxGetInt(ctx, PilotNtApi.EParameterName.PAR_OWN_CARD, ref cardType));
            Api.ctxFree(ctx);

            Assert.Equal("4276380012345678", pan.ToString());
            Assert.Equal(2, cardType);
            // After ctxFree the handle no longer reads, so stored values last only until the
            // context is freed.
            Assert.NotEqual(0, Api.ctxGetString(ctx, PilotNtApi.EParameterName.PAR_PAN, pan, pan.Capacity));
            // PAR_PAN appears in the journal by its number, 2.
            Assert.Equal($"ctxSetString ctx={ctx} name=2 str=4276380012345678 -> 0", Journal()[1]);
            // ctxFree is the second-last line because the failed ctxGetString after it also logs a
            // line.
            Assert.Equal($"ctxFree ctx={ctx}", Journal().AsEnumerable().Reverse().Skip(1).First());
        }
    }
}
