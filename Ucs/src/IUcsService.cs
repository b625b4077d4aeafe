/*
 * Card-terminal operations over UCS. Payment and refund take the amount in hundredths, as Program
 * passes total × 100, and a callback that prints the slip text and reports whether printing
 * worked.
 */
using System;
using System.Threading.Tasks;
using PilotNt;

namespace Ucs
{
    public interface IUcsService
    {
        Task<UcsResult<PaymentResult>> Payment(int money, Func<string, Task<CheckPrintingResult>> printCheck);

        Task<UcsResult<PaymentResult>> Refund(int allMoney, Func<string, Task<CheckPrintingResult>> printCheck, string rrn, int moneyForRefund = 0);

        Task<UcsResult<string>> CloseDay();

        Task<UcsResult<string>> ShortReport();

        Task<UcsResult<string>> FullReport();

        Task<UcsResult<string>> CheckCopy(string checkNumber);

        Task<UcsResult> SetConfiguration(int comPort);
    }
}
