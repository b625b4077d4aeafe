/*
 * Routes every fiscal printer operation to one of five driver-specific services, chosen from the
 * printer driver setting at the moment of each call. The services are held behind Lazy wrappers,
 * so a driver's service is only built once something actually reaches it. The Current property
 * reads the settings repository on every access, so changing the setting redirects the next call
 * without recreating this object. Almost every interface member is a one-line pass-through to
 * Current. The three default-connect-settings getters instead go to one fixed service each.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using Fiscal;
using Fiscal.Data;
using Fiscal.Shtrih;
using Fiscal.Modulkassa;
using Fiscal.Lanvarel;
using Fiscal.Atol10;
using Fiscal.VikiPrint;

namespace Fiscal.Switch
{
    public sealed class SwitchFiscalService : ISwitchFiscalService
    {
        /// <summary>
        /// Lazy&lt;T&gt;.Value creates the instance on first access and returns that same instance
        /// afterwards, so each driver service is built at most once, and only if some call reaches
        /// it.
        /// </summary>
        private readonly Lazy<IShtrihFiscalService> _shtrihFiscalService;
        private readonly Lazy<ILanvarelFiscalService> _lanvarelFiscalService;
        private readonly Lazy<IModulkassaFiscalService> _modulkassaFiscalService;
        private readonly Lazy<IAtol10FiscalService> _atol10FiscalService;
        private readonly Lazy<IVikiPrintFiscalService> _vikiPrintFiscalService;

        /// <summary>
        /// Supplies PrinterDriver, which Current queries on every access rather than caching, so
        /// the selected driver can change over this object's lifetime.
        /// </summary>
        private readonly IFiscalSettingsRepository _fiscalSettingsRepository;

        /// <summary>
        /// Every argument is required; a null one throws ArgumentNullException naming that
        /// parameter. The lazies are stored without touching Value, so constructing the switch
        /// creates none of the driver services.
        /// </summary>
        public SwitchFiscalService(Lazy<IShtrihFiscalService> shtrihFiscalService,
                       Lazy<ILanvarelFiscalService> lanvarelFiscalService,
                       Lazy<IModulkassaFiscalService> modulkassaFiscalService,
                       Lazy<IAtol10FiscalService> atol10FiscalService,
                       Lazy<IVikiPrintFiscalService> vikiPrintFiscalService,
                       IFiscalSettingsRepository fiscalSettingsRepository)
        {
            _shtrihFiscalService = shtrihFiscalService ?? throw new ArgumentNullException(nameof(shtrihFiscalService));
            _fiscalSettingsRepository = fiscalSettingsRepository ?? throw new ArgumentNullException(nameof(fiscalSettingsRepository));
            _lanvarelFiscalService = lanvarelFiscalService ?? throw new ArgumentNullException(nameof(lanvarelFiscalService));
            _modulkassaFiscalService = modulkassaFiscalService ?? throw new ArgumentNullException(nameof(modulkassaFiscalService));
            _atol10FiscalService = atol10FiscalService ?? throw new ArgumentNullException(nameof(atol10FiscalService));
            _vikiPrintFiscalService = vikiPrintFiscalService ?? throw new ArgumentNullException(nameof(vikiPrintFiscalService));
        }

        /// <summary>
        /// Chooses the target service for each forwarded call. For example, with the setting on
        /// Modulkassa, the first access creates the Modulkassa service through its Lazy and later
        /// accesses reuse it, while the other four stay unbuilt.
        /// </summary>
        private ILocalFiscalService Current
        {
            get
            {
                // The setting is read anew each time. If it changes from Shtrih to VikiPrint
                // between two calls, the first call goes to the Shtrih service and the second
                // builds (on first use) and uses the VikiPrint service.
                switch (_fiscalSettingsRepository.PrinterDriver)
                {
                    case PrinterDriver.Shtrih:
                        return _shtrihFiscalService.Value;
                    case PrinterDriver.Lanvarel:
                        return _lanvarelFiscalService.Value;
                    case PrinterDriver.Modulkassa:
                        return _modulkassaFiscalService.Value;
                    case PrinterDriver.Atol10:
                        return _atol10FiscalService.Value;
                    case PrinterDriver.VikiPrint:
                        return _vikiPrintFiscalService.Value;
                    // Any value not matched above falls back to the Atol10 service. This includes
                    // an integer cast to PrinterDriver with no named member, so an unrecognised
                    // setting behaves like Atol10.
                    default:
                        return _atol10FiscalService.Value;
                }
            }
        }

        /// <summary>
        /// These bypass Current and always use their own driver's service, so a driver's defaults
        /// can be read while a different driver is selected. Calling one forces that service to be
        /// created.
        /// </summary>
        public string GetDefaultAtolConnectSettings() => _atol10FiscalService.Value.GetDefaultAtolConnectSettings();
        public string GetDefaultShtrihConnectSettings() => _shtrihFiscalService.Value.GetDefaultShtrihConnectSettings();
        public string GetDefaultVikiPrintConnectSettings() => _vikiPrintFiscalService.Value.GetDefaultVikiPrintConnectSettings();

        #region ISwitchFiscalService methods
        /// <summary>
        /// Handlers attach to whichever service is current when they subscribe, and a later driver
        /// change does not move them. Remove reaches the service current at removal time, so it
        /// detaches the handler only if the same driver is still selected.
        /// </summary>
        public event EventHandler<BarcodeScannedArgs> BarcodeScanned
        {
            add
            {
                Current.BarcodeScanned += value;
            }
            remove
            {
                Current.BarcodeScanned -= value;
            }
        }
        /// <summary>
        /// Arguments are passed through unchanged, and the returned task, including any failure or
        /// exception, is the selected service's own.
        /// </summary>
        public Task<FiscalResult> PrintSaleReceipt(Receipt receipt, bool fz54, bool discountInsideProductPrice, bool needPrint)
         => Current.PrintSaleReceipt(receipt, fz54, discountInsideProductPrice, needPrint);
        public Task<FiscalResult> PrintRefundReceipt(Receipt receipt, bool fz54, bool discountInsideProductPrice, bool needPrint)
            => Current.PrintRefundReceipt(receipt, fz54, discountInsideProductPrice, needPrint);
        /// <summary>
        /// Like every member below, the target is resolved again from the setting on each call, so
        /// consecutive calls can reach different services if the setting changes in between.
        /// </summary>
        public Task<FiscalResult> UpdateScannerConnection()
            => Current.UpdateScannerConnection();
        public Task<FiscalResult> ReportZ(string cashier, bool needPrint)
            => Current.ReportZ(cashier, needPrint);
        public Task<FiscalResult> ReportX(string cashier)
            => Current.ReportX(cashier);
        public Task<FiscalResult> ReportOfdTest(string cashier)
            => Current.ReportOfdTest(cashier);
        public Task<FiscalResult> OpenSession(string cashier, bool needPrint)
            => Current.OpenSession(cashier, needPrint);
        /// <summary>
        /// No check on summ is made here; the value goes to the selected service as given, and the
        /// same holds for CashOutcome.
        /// </summary>
        public Task<FiscalResult> CashIncome(decimal summ)
            => Current.CashIncome(summ);
        public Task<FiscalResult> CashOutcome(decimal summ)
            => Current.CashOutcome(summ);
        public Task<FiscalResult> OpenMoneyBoxDrawer()
            => Current.OpenMoneyBoxDrawer();
        public Task<FiscalResult<decimal>> GetMoneyBoxSumm()
            => Current.GetMoneyBoxSumm();
        public Task<FiscalResult<Status>> GetStatus()
            => Current.GetStatus();
        public Task<FiscalResult> TestConnection()
            => Current.TestConnection();
        public Task<FiscalResult> CancelCheck()
            => Current.CancelCheck();
        public Task<FiscalResult<string[]>> GetWifiModes()
            => Current.GetWifiModes();
        public Task<FiscalResult<string[]>> GetWifiChannelNumbers()
            => Current.GetWifiChannelNumbers();
        public Task<FiscalResult<string[]>> GetWifiCryptTypes()
            => Current.GetWifiCryptTypes();
        public Task<FiscalResult<string[]>> GetOfdChannels()
            => Current.GetOfdChannels();
        public Task<FiscalResult<string>> GetWifiNetworkName()
            => Current.GetWifiNetworkName();
        public Task<FiscalResult<string>> GetWifiNetworkPassword()
            => Current.GetWifiNetworkPassword();
        /// <summary>
        /// Name and password setters take the string as given, with no null or length handling at
        /// this layer.
        /// </summary>
        public Task<FiscalResult> SetWifiNetworkName(string name)
            => Current.SetWifiNetworkName(name);
        public Task<FiscalResult> SetWifiNetworkPassword(string password)
            => Current.SetWifiNetworkPassword(password);
        public Task<FiscalResult<int>> GetWifiMode()
            => Current.GetWifiMode();
        public Task<FiscalResult> SetWifiMode(int number)
            => Current.SetWifiMode(number);
        public Task<FiscalResult<int>> GetWifiChannelNumber()
            => Current.GetWifiChannelNumber();
        public Task<FiscalResult> SetWifiChannelNumber(int number)
            => Current.SetWifiChannelNumber(number);
        public Task<FiscalResult<int>> GetWifiCryptType()
            => Current.GetWifiCryptType();
        public Task<FiscalResult> SetWifiCryptType(int number)
            => Current.SetWifiCryptType(number);
        public Task<FiscalResult<int>> GetOfdChannel()
            => Current.GetOfdChannel();
        public Task<FiscalResult> SetOfdChannel(int number)
            => Current.SetOfdChannel(number);
        public Task<FiscalResult> FullCutCheck()
            => Current.FullCutCheck();
        public Task<FiscalResult<int>> GetOfdUnsentCount()
            => Current.GetOfdUnsentCount();
        public Task<FiscalResult<DateTime>> GetOfdFirstUnsentDate()
            => Current.GetOfdFirstUnsentDate();
        public Task<FiscalResult<DateTime>> GetFnExpirationDate()
            => Current.GetFnExpirationDate();
        public Task<FiscalResult<DateTime>> GetShiftExpiredTime()
            => Current.GetShiftExpiredTime();
        /// <summary>
        /// Registration, correction and archive-closing calls are forwarded like the rest, so they
        /// act on whichever device the current driver setting points to.
        /// </summary>
        public Task<FiscalResult> FiscalModeRegister(FiscalRegistrationData fiscalRegistrationData)
            => Current.FiscalModeRegister(fiscalRegistrationData);
        public Task<FiscalResult> FiscalModeCorrectRegistration(FiscalRegistrationData fiscalRegistrationData)
            => Current.FiscalModeCorrectRegistration(fiscalRegistrationData);
        public Task<FiscalResult> FiscalModeCloseArchive()
            => Current.FiscalModeCloseArchive();
        public Task<FiscalResult> CorrectionReceipt(ReceiptCorrectionData receiptCorrectionData, bool needPrint)
            => Current.CorrectionReceipt(receiptCorrectionData, needPrint);
        public Task<FiscalResult> PrintPaymentSlip(string check)
            => Current.PrintPaymentSlip(check);
        public Task<FiscalResult> PrintLeftString(string @string)
            => Current.PrintLeftString(@string);
        public Task<FiscalResult> PrintRightString(string @string)
            => Current.PrintRightString(@string);
        /// <summary>
        /// Despite the Atol10 names, these go through Current like the other members, so with
        /// another driver selected they reach that driver's service rather than the Atol10 one.
        /// </summary>
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Models()
            => Current.GetAtol10Models();
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10BaudRates()
            => Current.GetAtol10BaudRates();
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Ports()
            => Current.GetAtol10Ports();
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10OfdChannels()
            => Current.GetAtol10OfdChannels();
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Bits()
            => Current.GetAtol10Bits();
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10StopBits()
            => Current.GetAtol10StopBits();
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Parities()
            => Current.GetAtol10Parities();
        #endregion

        public void Dispose()
        {
        }
    }
}
