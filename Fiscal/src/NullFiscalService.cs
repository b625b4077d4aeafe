/*
 * Stands in for a fiscal device: every operation returns an already completed task with a
 * successful result and touches no hardware. Queries answer with neutral values, such as zero,
 * empty strings and arrays, a Status built with false, or times derived from DateTime.Now. Setters
 * discard their arguments, so a later getter never reflects an earlier setter. No state is kept,
 * the class never raises BarcodeScanned, and Dispose does nothing, so calls need no particular
 * order.
 */
namespace Fiscal
{
    using Data;

    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Also implements IDisposable, though it holds nothing to release.
    /// </summary>
    public class NullFiscalService : IFiscalService, IDisposable
    {
        /// <summary>
        /// Each default-settings getter returns an empty string rather than null.
        /// </summary>
        public string GetDefaultAtolConnectSettings()
        {
            return string.Empty;
        }

        public string GetDefaultShtrihConnectSettings()
        {
            return string.Empty;
        }

        public string GetDefaultVikiPrintConnectSettings()
        {
            return string.Empty;
        }

        /// <summary>
        /// Declared for the interface; no code in this class raises it, so handlers subscribed here
        /// never run.
        /// </summary>
        public event EventHandler<BarcodeScannedArgs> BarcodeScanned;

        /// <summary>
        /// Arguments are ignored, including a null receipt, and no flag changes the outcome;
        /// awaiting the returned task completes without yielding.
        /// </summary>
        public Task<FiscalResult> PrintSaleReceipt(Receipt receipt, bool fz54, bool discountInsideProductPrice, bool needPrint)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> PrintRefundReceipt(Receipt receipt, bool fz54, bool discountInsideProductPrice, bool needPrint)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> UpdateScannerConnection()
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        /// <summary>
        /// Reports and session calls succeed without checking whether a session is open, so they
        /// can be called in any order.
        /// </summary>
        public Task<FiscalResult> ReportZ(string cashier, bool needPrint)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> ReportX(string cashier)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> ReportOfdTest(string cashier)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> OpenSession(string cashier, bool needPrint)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> CashIncome(decimal summ)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> CashOutcome(decimal summ)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> OpenMoneyBoxDrawer()
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        /// <summary>
        /// The drawer sum is always 0, whatever amounts CashIncome or CashOutcome were given.
        /// </summary>
        public Task<FiscalResult<decimal>> GetMoneyBoxSumm()
        {
            return Task.FromResult(FiscalResult.Ok(0m));
        }

        public Task<FiscalResult<Status>> GetStatus()
        {
            // Status is built with its constructor argument set to false.
            return Task.FromResult(FiscalResult.Ok(new Status(false)));
        }

        public Task<FiscalResult> TestConnection()
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> CancelCheck()
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        /// <summary>
        /// Option lists come back empty, while the index getters below still return 0.
        /// </summary>
        public Task<FiscalResult<string[]>> GetWifiModes()
        {
            return Task.FromResult(FiscalResult.Ok(new string[0]));
        }

        public Task<FiscalResult<string[]>> GetWifiChannelNumbers()
        {
            return Task.FromResult(FiscalResult.Ok(new string[0]));
        }

        public Task<FiscalResult<string[]>> GetWifiCryptTypes()
        {
            return Task.FromResult(FiscalResult.Ok(new string[0]));
        }

        public Task<FiscalResult<string[]>> GetOfdChannels()
        {
            return Task.FromResult(FiscalResult.Ok(new string[0]));
        }

        /// <summary>
        /// Network name and password read as empty strings, never null.
        /// </summary>
        public Task<FiscalResult<string>> GetWifiNetworkName()
        {
            return Task.FromResult(FiscalResult.Ok(string.Empty));
        }

        public Task<FiscalResult<string>> GetWifiNetworkPassword()
        {
            return Task.FromResult(FiscalResult.Ok(string.Empty));
        }

        /// <summary>
        /// Setters accept any value, including null, and discard it.
        /// </summary>
        public Task<FiscalResult> SetWifiNetworkName(string name)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> SetWifiNetworkPassword(string password)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        /// <summary>
        /// Index getters always return 0, regardless of earlier Set calls.
        /// </summary>
        public Task<FiscalResult<int>> GetWifiMode()
        {
            return Task.FromResult(FiscalResult.Ok(0));
        }

        public Task<FiscalResult> SetWifiMode(int number)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult<int>> GetWifiChannelNumber()
        {
            return Task.FromResult(FiscalResult.Ok(0));
        }

        public Task<FiscalResult> SetWifiChannelNumber(int number)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult<int>> GetWifiCryptType()
        {
            return Task.FromResult(FiscalResult.Ok(0));
        }

        public Task<FiscalResult> SetWifiCryptType(int number)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult<int>> GetOfdChannel()
        {
            return Task.FromResult(FiscalResult.Ok(0));
        }

        public Task<FiscalResult> SetOfdChannel(int number)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> FullCutCheck()
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult<int>> GetOfdUnsentCount()
        {
            return Task.FromResult(FiscalResult.Ok(0));
        }

        /// <summary>
        /// The unsent count is 0, yet this still returns the current local time, read anew on each
        /// call.
        /// </summary>
        public Task<FiscalResult<DateTime>> GetOfdFirstUnsentDate()
        {
            return Task.FromResult(FiscalResult.Ok(DateTime.Now));
        }

        public Task<FiscalResult<DateTime>> GetFnExpirationDate()
        {
            // One calendar month after now; AddMonths clamps the day to the length of the target
            // month.
            return Task.FromResult(FiscalResult.Ok(DateTime.Now.AddMonths(1)));
        }

        public Task<FiscalResult<DateTime>> GetShiftExpiredTime()
        {
            // Uses the same one-month offset as the storage expiry.
            return Task.FromResult(FiscalResult.Ok(DateTime.Now.AddMonths(1)));
        }

        /// <summary>
        /// Registration and correction data are not inspected.
        /// </summary>
        public Task<FiscalResult> FiscalModeRegister(FiscalRegistrationData fiscalRegistrationData)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> FiscalModeCorrectRegistration(FiscalRegistrationData fiscalRegistrationData)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> FiscalModeCloseArchive()
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> CorrectionReceipt(ReceiptCorrectionData receiptCorrectionData, bool needPrint)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> PrintPaymentSlip(string check)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> PrintLeftString(string @string)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> PrintRightString(string @string)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        /// <summary>
        /// Settings lists use the shared Array.Empty instance instead of allocating a new array.
        /// </summary>
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Models()
        {
            return Task.FromResult(FiscalResult.Ok(Array.Empty<Atol10SettingsElement>()));
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10BaudRates()
        {
            return Task.FromResult(FiscalResult.Ok(Array.Empty<Atol10SettingsElement>()));
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Ports()
        {
            return Task.FromResult(FiscalResult.Ok(Array.Empty<Atol10SettingsElement>()));
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10OfdChannels()
        {
            return Task.FromResult(FiscalResult.Ok(Array.Empty<Atol10SettingsElement>()));
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Bits()
        {
            return Task.FromResult(FiscalResult.Ok(Array.Empty<Atol10SettingsElement>()));
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10StopBits()
        {
            return Task.FromResult(FiscalResult.Ok(Array.Empty<Atol10SettingsElement>()));
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Parities()
        {
            return Task.FromResult(FiscalResult.Ok(Array.Empty<Atol10SettingsElement>()));
        }

        /// <summary>
        /// The body is empty, so repeated calls have no effect.
        /// </summary>
        public void Dispose()
        {
            
        }
    }
}
