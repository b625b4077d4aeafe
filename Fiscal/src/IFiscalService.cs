/*
 * Declares the asynchronous operations of a fiscal cash register behind one disposable interface:
 * sale and refund receipts, correction receipts, shift opening, X, Z and OFD test reports, cash in
 * and out, the money drawer, Wi-Fi and OFD channel settings, fiscal registration and Atol10
 * setting lists. Every operation except the three default-connection-string getters returns a Task
 * of FiscalResult, and the generic form carries a value such as a Status, a count or a date.
 * Scanned barcodes arrive through an event rather than a return value.
 */
using Fiscal.Data;
using System;
using System.Threading.Tasks;

namespace Fiscal
{
    public interface IFiscalService : IDisposable
    {
        /// <summary>
        /// Synchronous, unlike the other methods; there is one default connection string each for
        /// Atol, Shtrih and VikiPrint.
        /// </summary>
        string GetDefaultAtolConnectSettings();

        string GetDefaultShtrihConnectSettings();

        string GetDefaultVikiPrintConnectSettings();

        event EventHandler<BarcodeScannedArgs> BarcodeScanned;

        /// <summary>
        /// Sale and refund share one parameter list. needPrint also appears on ReportZ, OpenSession
        /// and CorrectionReceipt, while ReportX and ReportOfdTest take only a cashier.
        /// </summary>
        Task<FiscalResult> PrintSaleReceipt(Receipt receipt, bool fz54, bool discountInsideProductPrice, bool needPrint);

        Task<FiscalResult> PrintRefundReceipt(Receipt receipt, bool fz54, bool discountInsideProductPrice, bool needPrint);

        Task<FiscalResult> UpdateScannerConnection();

        Task<FiscalResult> ReportZ(string cashier, bool needPrint);

        Task<FiscalResult> ReportX(string cashier);

        Task<FiscalResult> ReportOfdTest(string cashier);

        Task<FiscalResult> OpenSession(string cashier, bool needPrint);

        Task<FiscalResult> CashIncome(decimal summ);

        Task<FiscalResult> CashOutcome(decimal summ);

        Task<FiscalResult> OpenMoneyBoxDrawer();

        Task<FiscalResult<decimal>> GetMoneyBoxSumm();

        /// <summary>
        /// The returned Status carries only whether a session is open.
        /// </summary>
        Task<FiscalResult<Status>> GetStatus();

        Task<FiscalResult> TestConnection();

        /// <summary>
        /// Аннулировать чек, открытый на регистрацию
        /// </summary>
        Task<FiscalResult> CancelCheck();

        /// <summary>
        /// These list getters return strings, while the matching single-value getters and setters
        /// use an int number.
        /// </summary>
        Task<FiscalResult<string[]>> GetWifiModes();

        Task<FiscalResult<string[]>> GetWifiChannelNumbers();

        Task<FiscalResult<string[]>> GetWifiCryptTypes();

        Task<FiscalResult<string[]>> GetOfdChannels();

        Task<FiscalResult<string>> GetWifiNetworkName();

        Task<FiscalResult<string>> GetWifiNetworkPassword();

        Task<FiscalResult> SetWifiNetworkName(string name);

        Task<FiscalResult> SetWifiNetworkPassword(string password);

        Task<FiscalResult<int>> GetWifiMode();

        Task<FiscalResult> SetWifiMode(int number);

        Task<FiscalResult<int>> GetWifiChannelNumber();

        Task<FiscalResult> SetWifiChannelNumber(int number);

        Task<FiscalResult<int>> GetWifiCryptType();

        Task<FiscalResult> SetWifiCryptType(int number);

        Task<FiscalResult<int>> GetOfdChannel();

        Task<FiscalResult> SetOfdChannel(int number);

        Task<FiscalResult> FullCutCheck();

        Task<FiscalResult<int>> GetOfdUnsentCount();

        Task<FiscalResult<DateTime>> GetOfdFirstUnsentDate();

        Task<FiscalResult<DateTime>> GetFnExpirationDate();

        Task<FiscalResult<DateTime>> GetShiftExpiredTime();

        Task<FiscalResult> FiscalModeRegister(FiscalRegistrationData fiscalRegistrationData);

        Task<FiscalResult> FiscalModeCorrectRegistration(FiscalRegistrationData fiscalRegistrationData);

        Task<FiscalResult> FiscalModeCloseArchive();

        /// <summary>
        /// ReceiptCorrectionData holds separate Lanvarel, Atol and VikiPrint sections, and its
        /// IsEmpty reports false whenever the Lanvarel section is null.
        /// </summary>
        Task<FiscalResult> CorrectionReceipt(ReceiptCorrectionData receiptCorrectionData, bool needPrint);

        Task<FiscalResult> PrintPaymentSlip(string check);

        Task<FiscalResult> PrintLeftString(string @string);

        Task<FiscalResult> PrintRightString(string @string);

        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Models();

        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10BaudRates();

        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Ports();

        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10OfdChannels();

        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Bits();

        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10StopBits();

        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Parities();
    }
}
