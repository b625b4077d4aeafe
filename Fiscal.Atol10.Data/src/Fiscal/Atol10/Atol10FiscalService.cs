/*
 * Adapts a fiscal register driven by JSON commands to the application's fiscal service interfaces
 * by running each public operation as a background task that calls the device under one shared
 * lock. The device work is left to abstract methods that a derived class implements, so this class
 * only sets the order of those calls. A sale or correction first reconnects if settings have
 * changed, then cancels any open check, then builds and closes the receipt. A flag set by
 * settings-repository events forces that full reconnect, which reapplies settings and refreshes
 * the clock and cliche, before the next sale or correction. Wi-Fi, OFD-channel and registration
 * calls are forwarded to a NullFiscalService instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fiscal.Atol10.Data;
using Fiscal.Data;
using Newtonsoft.Json;

namespace Fiscal.Atol10
{
    /// <summary>
    /// Each public operation wraps its body in Task.Factory.StartNew and locks _locker inside the
    /// task. Calls made from several threads therefore reach the device one at a time, in whatever
    /// order they acquire the lock. Nested locking by UpdateConnection is allowed because Monitor
    /// locks are reentrant for the owning thread.
    /// </summary>
    public abstract class Atol10FiscalService : IAtol10FiscalService, ILocalFiscalService, IFiscalService, IDisposable
    {
        /// <summary>
        /// Static lookup tables from a numeric model code to a display name, one for the older
        /// model line and one for the newer line. The numbers are used only as dictionary keys and
        /// are kept exactly as listed.
        /// </summary>
        public static readonly Dictionary<int, string> OldModels = new Dictionary<int, string>()
        {
            [30] = "FPrint-02К / ЕНВД",
            [31] = "FPrint-03К / ЕНВД",
            [32] = "FPrint-88К / ЕНВД",
            [35] = "FPrint-5200К / ЕНВД",
            [47] = "FPrint-55ПТК / К / ЕНВД",
            [51] = "FPrint-11ПТК / К / ЕНВД",
            [52] = "FPrint-22ПТК / К / ЕНВД",
            [53] = "FPrint-77ПТК / ЕНВД",
            [54] = "FPrintPay-01ПТК / ЕНВД",
            [73] = "FPrint-30ЕНВД"
        };

        public static readonly Dictionary<int, string> NewModels = new Dictionary<int, string>()
        {
            [67] = "АТОЛ 11Ф",
            [78] = "АТОЛ 15Ф",
            [81] = "АТОЛ 20Ф",
            [63] = "АТОЛ 22Ф",
            [57] = "АТОЛ 25Ф",
            [61] = "АТОЛ 30Ф",
            [77] = "АТОЛ 42ФC",
            [80] = "АТОЛ 50Ф",
            [64] = "АТОЛ 52Ф",
            [62] = "АТОЛ 55Ф",
            [75] = "АТОЛ 60Ф",
            [69] = "АТОЛ 77Ф",
            [72] = "АТОЛ 90Ф",
            [82] = "АТОЛ 91Ф",
            [84] = "АТОЛ 92Ф",
            [86] = "АТОЛ Sigma 10 (АТОЛ 150Ф)",
            [76] = "Казначей ФА",
        };

        /// <summary>
        /// Guards every device call and _needForceUpdateConnection. Any code that talks to the
        /// device must hold it, because the abstract methods assume they have exclusive access to
        /// the device.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Set to true by the three repository event handlers. Only the final step of a fully
        /// successful UpdateConnection clears it, so a reconnect that fails partway leaves it set
        /// and the next sale or correction tries again.
        /// </summary>
        private bool _needForceUpdateConnection;
        private readonly IFiscalSettingsRepository _fiscalSettingsRepository;
        private readonly IComPortsService _comPortsService;
        private readonly NullFiscalService _nullFiscalService = new NullFiscalService();
        /// <summary>
        /// Holds the repository's FFD version until UpdateFfdVersion replaces it with the value the
        /// device reports. Derived classes read it when they build commands.
        /// </summary>
        protected FfdVersion _ffdVersion;

        #region C_tors

        /// <summary>
        /// Subscribes to three repository events so that any change to connection settings, the
        /// open-session print option or the cliche marks the connection as stale. Dispose removes
        /// these same three handlers.
        /// </summary>
        protected Atol10FiscalService(IFiscalSettingsRepository fiscalSettingsRepository,
            IComPortsService comPortsService)
        {
            _fiscalSettingsRepository = fiscalSettingsRepository;
            _comPortsService = comPortsService;

            // подписываемся на события об изменениях параметров фискального регистра
            _fiscalSettingsRepository.Atol10ConnectSettingsChanged += FiscalSettingsRepositoryOnAtolConnectSettingsChanged;
            _fiscalSettingsRepository.PrintDocumentOnOpenSessionChanged += FiscalSettingsRepositoryOnPrintDocumentOnOpenSessionChanged;
            _fiscalSettingsRepository.ClicheChanged += FiscalSettingsRepositoryOnClicheChanged;
        }

        #endregion

        #region Implementation IAtol10FiscalService

        /// <summary>
        /// Same wrapper pattern as the other query methods: the derived *Impl method runs on a pool
        /// thread while the lock is held, and its FiscalResult is passed through unchanged.
        /// </summary>
        public Task<FiscalResult<int>> GetOfdUnsentCount()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return GetOfdUnsentCountImpl();
                }
            });
        }

        public Task<FiscalResult<DateTime>> GetOfdFirstUnsentDate()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return GetOfdFirstUnsentDateImpl();
                }
            });
        }

        public Task<FiscalResult<DateTime>> GetFnExpirationDate()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return GetFnExpirationDateImpl();
                }
            });
        }

        /// <summary>
        /// This handler only raises the flag and does nothing else. The actual reconnect waits
        /// until the next operation that checks the flag.
        /// </summary>
        private void FiscalSettingsRepositoryOnAtolConnectSettingsChanged(object sender,
            EventArgs eventArgs)
        {
            lock (_locker)
            {
                _needForceUpdateConnection = true;
            }
        }

        private void FiscalSettingsRepositoryOnPrintDocumentOnOpenSessionChanged(object sender,
            EventArgs eventArgs)
        {
            lock (_locker)
            {
                _needForceUpdateConnection = true;
            }
        }

        private void FiscalSettingsRepositoryOnClicheChanged(object sender,
            EventArgs eventArgs)
        {
            lock (_locker)
            {
                _needForceUpdateConnection = true;
            }
        }

        /// <summary>
        /// Always returns the derived class's built-in default settings string, even when the
        /// repository holds its own settings. DeviceSettings is the member that prefers the
        /// repository value.
        /// </summary>
        public string GetDefaultAtolConnectSettings()
        {
            return GetSettings();
        }

        /// <summary>
        /// This service has no Shtrih or VikiPrint connection settings, so both of these methods
        /// return an empty string.
        /// </summary>
        public string GetDefaultShtrihConnectSettings()
        {
            return string.Empty;
        }

        public string GetDefaultVikiPrintConnectSettings()
        {
            return string.Empty;
        }

        public event EventHandler<BarcodeScannedArgs> BarcodeScanned;

        /// <summary>
        /// The fz54 argument is not forwarded. Only the check type differs between a sale and a
        /// refund.
        /// </summary>
        public Task<FiscalResult> PrintSaleReceipt(Receipt receipt,
            bool fz54,
            bool discountInsideProductPrice,
            bool needPrint)
        {
            return PrintSale(receipt, Atol10.Data.Atol10CheckType.Sell, discountInsideProductPrice, needPrint);
        }

        public Task<FiscalResult> PrintRefundReceipt(Receipt receipt,
            bool fz54,
            bool discountInsideProductPrice,
            bool needPrint)
        {
            return PrintSale(receipt, Atol10.Data.Atol10CheckType.SellReturn, discountInsideProductPrice, needPrint);
        }

        /// <summary>
        /// Steps run in a fixed order under the lock: merge receipt discounts, reconnect if
        /// settings are stale, cancel any open check, send the customer contact, open the check,
        /// add positions and their barcodes, add payments, send the contact again, then close. The
        /// first failure in opening, a position or a payment is returned at once, and the check
        /// stays open on the device until the next call's CancelCheck clears it.
        /// </summary>
        private Task<FiscalResult> PrintSale(Receipt receipt, Atol10.Data.Atol10CheckType checkType,
            bool discountInsideProductPrice, bool needPrint)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // The merged receipt replaces the caller's reference only inside this task.
                    // Every later step reads the per-position Discount values produced by the
                    // merge.
                    receipt = receipt.MergeDiscountToPositions();

                    if (_needForceUpdateConnection)
                    {
                        var connectResult = UpdateConnection();

                        if (connectResult.Code != ResultCode.Ok)
                            return connectResult;
                    }

                    // отменить уже пробитый чек, если необходимо
                    var cancelResult = CancelCheck();

                    // A failed cancel is tolerated when its raw code is -16 or 0x51, or when a
                    // reconnect then succeeds. Because && short-circuits, UpdateConnection runs
                    // only for other raw codes, and it is the original cancel failure that gets
                    // returned.
                    if ((cancelResult.Code != ResultCode.Ok) &&
                        (cancelResult.RawCode != -16) &&
                        (cancelResult.RawCode != 0x51) &&
                        (UpdateConnection().Code != ResultCode.Ok))
                    {
                        return cancelResult;
                    }

                    // отбиваем email или телефон клиена
                    if (!string.IsNullOrWhiteSpace(receipt.CustomerEmailOrPhone))
                    {
                        AddCustomerEmailOrPhone(receipt.CustomerEmailOrPhone);
                    }

                    // запускаем в работу пробитие чека
                    var openResult = OpenCheck(receipt.Cashier, receipt.CashierInn, receipt.TradePoint, checkType,
                        needPrint);

                    if (openResult.Code != ResultCode.Ok)
                        return openResult;

                    // добавляем в чек позиции покупки
                    foreach (var unit in receipt.CheckPositions)
                    {
                        // The last price argument depends on the mode. Inside-price mode gives a
                        // discounted unit price: price 100, quantity 2, discount 20 gives 100 -
                        // 20/2 = 90. Otherwise it gives the discounted line total: 100*2 - 20 =
                        // 180. A zero Quantity in inside-price mode makes the decimal division
                        // throw, which faults the returned task. All values are cast from decimal
                        // to double.
                        var unitResult = AddPositionToCheck(checkType, unit.Name, (double) unit.UnitPrice,
                            (double) unit.Quantity, unit.TaxNumber,
                            discountInsideProductPrice ? (double) (unit.UnitPrice - (unit.Discount / unit.Quantity)) :
                            (double) (unit.UnitPrice * unit.Quantity - unit.Discount),
                            unit.MarkingCode, discountInsideProductPrice, unit.ProductMeasureValue, unit.IsExcisable);


                        if (unitResult.Code != ResultCode.Ok)
                            return unitResult;

                        // Barcodes are printed right after their own position. Blank entries are
                        // skipped, and PrintBarcode results do not stop the receipt.
                        if (unit.PrintBarcode && (unit.Barcodes.Length > 0))
                        {
                            foreach (var barcode in unit.Barcodes)
                            {
                                if (!string.IsNullOrWhiteSpace(barcode))
                                {
                                    PrintBarcode(barcode);
                                }
                            }
                        }
                    }

                    // добавляем способы оплаты
                    foreach (var payment in receipt.Payments.OrderByDescending(t => t.PaymentType))
                    {
                        var paymentResult = AddPaymentToCheck(payment.PaymentType, (double) payment.PaymentSumm);

                        if (paymentResult.Code != ResultCode.Ok)
                            return paymentResult;
                    }

                    // отбиваем email или телефон клиена
                    if (!string.IsNullOrWhiteSpace(receipt.CustomerEmailOrPhone))
                    {
                        AddCustomerEmailOrPhone(receipt.CustomerEmailOrPhone);
                    }

                    // закрываем чек
                    return CloseCheck();
                }
            });
        }

        /// <summary>
        /// The repository value serves as the fallback. Only the device query runs under the lock,
        /// and a failed query leaves the repository value in place.
        /// </summary>
        protected void UpdateFfdVersion()
        {
            _ffdVersion = _fiscalSettingsRepository.FfdVersion;

            FiscalResult<FfdVersion> ffdVersionResult;
            lock (_locker)
            {
                ffdVersionResult = GetFfdVersion();
            }

            if (ffdVersionResult.Code != ResultCode.Ok)
                return;

            _ffdVersion = ffdVersionResult.Value;
        }

        /// <summary>
        /// Checks the device link and, if it is down, tries to recover by probing serial ports.
        /// Without a pending reconnect, a GetKktState request serves as the probe.
        /// </summary>
        public Task<FiscalResult> UpdateScannerConnection()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // Placeholder failure. Both branches below overwrite it before it is read.
                    var state = FiscalResult.Fail(ResultCode.OtherError, 0, string.Empty, string.Empty);

                    if (_needForceUpdateConnection)
                    {
                        state = UpdateConnection();
                    }
                    else
                    {
                        state = ProcessJson<GetKktStateResult>(new GetKktState());
                    }

                    if (state.Code != ResultCode.Ok)
                    {
                        // try update connection
                        if (!string.IsNullOrWhiteSpace(_fiscalSettingsRepository.Atol10ConnectSettings))
                        {
                            var cur = JsonConvert.DeserializeObject<AtolJsonSettings>(_fiscalSettingsRepository.Atol10ConnectSettings);

                            // Port searching is done only when the stored settings have Port set
                            // to 1. Each available COM port is written to the repository with Port
                            // set to 0 and then tested through UpdateConnection, and the first one
                            // that succeeds is returned.
                            if (cur?.Port == 1)
                            {
                                var atolJsonSettings = JsonConvert.DeserializeObject<AtolJsonSettings>(_fiscalSettingsRepository.Atol10ConnectSettings);
                                var ports = _comPortsService.GetAvailableComPorts();

                                if (ports != null && ports.Length > 0)
                                {
                                    foreach (var port in ports)
                                    {
                                        atolJsonSettings.Port = 0;
                                        atolJsonSettings.ComFile = port;
                                        _fiscalSettingsRepository.Atol10ConnectSettings =
                                            JsonConvert.SerializeObject(atolJsonSettings);

                                        var portTestingResult = UpdateConnection();

                                        if (portTestingResult.Code == ResultCode.Ok)
                                            return portTestingResult;
                                    }

                                    // If no port succeeded, Port goes back to 1 while ComFile
                                    // keeps the last port tried. This happens only when at least
                                    // one port was listed.
                                    atolJsonSettings.Port = 1;
                                    _fiscalSettingsRepository.Atol10ConnectSettings =
                                        JsonConvert.SerializeObject(atolJsonSettings);
                                }
                            }
                        }
                    }

                    // If the probe failed, one more reconnect is attempted with whatever settings
                    // are now stored, and its result is returned.
                    return (state.Code != ResultCode.Ok) ? UpdateConnection() : state;
                }
            });
        }

        /// <summary>
        /// Prefers the settings string stored in the repository and falls back to the derived
        /// class's default when the stored value is null, empty or whitespace.
        /// </summary>
        private string DeviceSettings
        {
            get
            {
                var settings = _fiscalSettingsRepository.Atol10ConnectSettings;
                return !string.IsNullOrWhiteSpace(settings) ? settings : GetSettings();
            }
        }

        /// <summary>
        /// Restarts the device with the current settings by disabling it, applying the settings and
        /// enabling it again. Only a failure to enable ends the method early with that failure.
        /// </summary>
        private FiscalResult UpdateConnection()
        {
            lock (_locker)
            {
                var currentSettings = DeviceSettings;

                EnableDevice(false);
                SetSettings(currentSettings);
                var result = EnableDevice(true);

                if (result.Code != ResultCode.Ok)
                {
                    return result;
                }

                try
                {
                    // An OFD channel value of 2 turns on EnableOfdEot. Any exception from
                    // deserializing or reading the settings is swallowed so that the reconnect can
                    // continue.
                    if (JsonConvert.DeserializeObject<AtolJsonSettings>(currentSettings).OfdChannel == 2)
                    {
                        EnableOfdEot();
                    }
                }
                catch {}

                // Clears any check left open. Its result is ignored here.
                CancelCheck();

                // If the shift state cannot be read, the successful enable result is returned but
                // the flag stays set. Callers therefore proceed, and the clock and cliche steps
                // run on a later reconnect.
                if (GetShiftOpened().Code != ResultCode.Ok)
                {
                    return result;
                }

                // установка даты-времени
                SetDateTime(DateTime.Now);

                // клише
                result = PutClicheToDevice(_fiscalSettingsRepository.Cliche);

                if (result.Code != ResultCode.Ok)
                    return result;

                // The flag is cleared only once the settings, clock and cliche have all been
                // applied successfully.
                _needForceUpdateConnection = false;

                return result;
            }
        }

        public Task<FiscalResult> ReportOfdTest(string cashier)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // The cashier registration result is ignored, so the OFD test result alone
                    // decides the outcome. ReportZ and ReportX register the cashier the same way.
                    RegisterCashier(cashier, string.Empty);
                    return OfdTest();
                }
            });
        }

        public Task<FiscalResult> ReportZ(string cashier, bool needPrint)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    RegisterCashier(cashier, string.Empty);

                    return CloseShift(needPrint);
                }
            });
        }

        public Task<FiscalResult> ReportX(string cashier)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    RegisterCashier(cashier, string.Empty);
                    // An X report has no payload that matters, so it is parsed as object and only
                    // its status is converted to a FiscalResult.
                    return (FiscalResult)ProcessJson<object>(new XReport());
                }
            });
        }

        /// <summary>
        /// The print mode is read outside the lock. Print never prints electronically and
        /// OnlyElectronically always does. ByRequest follows needPrint. Any other mode
        /// leaves OpenShift's default value.
        /// </summary>
        public Task<FiscalResult> OpenSession(string cashier, bool needPrint)
        {
            return Task.Factory.StartNew(() =>
            {
                var openShift = new OpenShift();

                switch (_fiscalSettingsRepository.PrintReceiptMode)
                {
                    case PrintReceiptMode.Print:
                        openShift.Electronically = false;
                        break;

                    case PrintReceiptMode.OnlyElectronically:
                        openShift.Electronically = true;
                        break;

                    case PrintReceiptMode.ByRequest:
                        openShift.Electronically = !needPrint;
                        break;
                }

                // The print mode is decided before the lock is taken. Under the lock the cashier
                // is registered and the device clock is set, with both results ignored, and the
                // open-shift command's result alone is returned.
                lock (_locker)
                {
                    RegisterCashier(cashier, string.Empty);

                    // установка даты-времени
                    SetDateTime(DateTime.Now);

                    return (FiscalResult)ProcessJson<Fiscal10Result>(openShift);
                }
            });
        }

        public Task<FiscalResult> CashIncome(decimal summ)
        {
            return Task.Factory.StartNew(() =>
            {
                // The command object is built outside the lock, and only the device call is
                // serialized. CashOutcome follows the same pattern.
                var cashIncome = new CashIncome() {CashSum = summ};
                lock (_locker)
                {
                    return (FiscalResult)ProcessJson<CashIncomeResult>(cashIncome);
                }
            });
        }

        public Task<FiscalResult> CashOutcome(decimal summ)
        {
            return Task.Factory.StartNew(() =>
            {
                var cashOutcome = new CashOutcome(){ CashSum = summ };
                lock (_locker)
                {
                    return (FiscalResult)ProcessJson<CashOutcomeResult>(cashOutcome);
                }
            });
        }

        public Task<FiscalResult> OpenMoneyBoxDrawer()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return (FiscalResult)ProcessJson<object>(new OpenMoneyBox());
                }
            });
        }

        /// <summary>
        /// Reads the cash counter from the money-box state. On failure it reconnects once and
        /// retries. If the reconnect itself fails, the first failure is returned, not the
        /// reconnect's.
        /// </summary>
        public Task<FiscalResult<decimal>> GetMoneyBoxSumm()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    var state = ProcessJson<GetMoneyBoxStateResult>(new GetMoneyBoxState());
                    if (state.Code != ResultCode.Ok)
                    {
                        var updateConnecion = UpdateConnection();
                        if (updateConnecion.Code == ResultCode.Ok)
                        {
                            state = ProcessJson<GetMoneyBoxStateResult>(new GetMoneyBoxState());
                            if (state.Code != ResultCode.Ok)
                            {
                                return FiscalResult.Fail<decimal>(state.Code, state.RawCode, state.Description, state.BadParamDescription);
                            }
                            return FiscalResult.Ok(state.Value.Counters.CashSum);
                        }
                        return FiscalResult.Fail<decimal>(state.Code, state.RawCode, state.Description, state.BadParamDescription);
                    }
                    return FiscalResult.Ok(state.Value.Counters.CashSum);
                }
            });
        }

        public Task<FiscalResult<Status>> GetStatus()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // A Status is built from the shift-opened flag. Any failure is copied field by
                    // field into a typed failure result.
                    var state = GetShiftOpened();
                    if (state.Code != ResultCode.Ok)
                    {
                        return FiscalResult.Fail<Status>(state.Code, state.RawCode, state.Description, state.BadParamDescription);
                    }

                    return FiscalResult.Ok(new Status(state.Value));
                }
            });
        }

        public Task<FiscalResult<DateTime>> GetShiftExpiredTime()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    var state = ProcessJson<GetShiftStateResult>(new GetShiftState());

                    if (state.Code != ResultCode.Ok)
                    {
                        return FiscalResult.Fail<DateTime>(state.Code, state.RawCode, state.Description, state.BadParamDescription);
                    }

                    // DateTime.Parse uses the current culture. A string it cannot parse throws
                    // inside the task, so the returned task faults instead of returning a failure
                    // result.
                    return FiscalResult.Ok(DateTime.Parse(state.Value.ShiftStatus.ExpiredTime));
                }
            });
        }

        public Task<FiscalResult> TestConnection()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // A shift-state request is used only as a connectivity probe, and its payload
                    // is thrown away.
                    var result = ProcessJson<GetShiftStateResult>(new GetShiftState());

                    if (result.Code != ResultCode.Ok)
                    {
                        return FiscalResult.Fail(result.Code, result.RawCode, result.Description, result.BadParamDescription);
                    }

                    return FiscalResult.Ok();
                }
            });
        }

        public Task<FiscalResult> FullCutCheck()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return CutCheck();
                }
            });
        }

        public Task<FiscalResult> CorrectionReceipt(ReceiptCorrectionData receiptCorrectionData, bool needPrint)
        {
            // The argument check throws synchronously on the caller's thread before any task is
            // created. A null Atol part is reported under the same parameter name.
            if (receiptCorrectionData?.Atol == null)
                throw new ArgumentNullException(nameof(receiptCorrectionData));

            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    if (_needForceUpdateConnection)
                    {
                        var connectResult = UpdateConnection();

                        if (connectResult.Code != ResultCode.Ok)
                            return connectResult;
                    }

                    // отменить уже пробитый чек, если необходимо
                    var cancelResult = CancelCheck();

                    // Same cancel tolerance as a sale: raw codes -16 and 0x51 are accepted, and
                    // any other failure is accepted only if a reconnect succeeds.
                    if ((cancelResult.Code != ResultCode.Ok) &&
                        (cancelResult.RawCode != -16) &&
                        (cancelResult.RawCode != 0x51) &&
                        (UpdateConnection().Code != ResultCode.Ok))
                    {
                        return cancelResult;
                    }

                    return Correction(receiptCorrectionData, needPrint);
                }
            });
        }

        public Task<FiscalResult> PrintPaymentSlip(string check)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // Refuses to print when the shift has expired, returning OverSessionError with
                    // raw code -3822 and the SessionExpired text. A failed expiry query is
                    // returned as a non-generic result.
                    var result = GetShiftExpired();
                    if (result.Code != ResultCode.Ok)
                    {
                        return (FiscalResult)result;
                    }

                    if (result.Value)
                    {
                        return FiscalResult.Fail(ResultCode.OverSessionError, -3822, FiscalStrings.SessionExpired, null);
                    }

                    return PrintString(check, Atol10.Data.CheckElementAlignment.center);
                }
            });
        }

        public Task<FiscalResult> PrintLeftString(string @string)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return PrintString(@string, Atol10.Data.CheckElementAlignment.left);
                }
            });
        }

        public Task<FiscalResult> PrintRightString(string @string)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return PrintString(@string, Atol10.Data.CheckElementAlignment.right);
                }
            });
        }

        /// <summary>
        /// These settings lists come from the derived class under the lock and are passed through
        /// unchanged.
        /// </summary>
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Models()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return GetAtolModels();
                }
            });
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10BaudRates()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return GetAtolBaudRates();
                }
            });
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Ports()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return GetAtolPorts();
                }
            });
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10OfdChannels()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return GetAtolOfdChannels();
                }
            });
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Bits()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return GetAtolBits();
                }
            });
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10StopBits()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return GetAtolStopBits();
                }
            });
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Parities()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return GetAtolParities();
                }
            });
        }

        public Task<FiscalResult> FiscalModeRegister(FiscalRegistrationData fiscalRegistrationData)
        {
            // Registration and the Wi-Fi and OFD-channel methods below are forwarded to the held
            // NullFiscalService without taking the lock.
            return _nullFiscalService.FiscalModeRegister(fiscalRegistrationData);
        }

        public Task<FiscalResult> FiscalModeCorrectRegistration(FiscalRegistrationData fiscalRegistrationData)
        {
            return _nullFiscalService.FiscalModeCorrectRegistration(fiscalRegistrationData);
        }

        public Task<FiscalResult> FiscalModeCloseArchive()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // Closing the fiscal archive sends a CloseFn command under the lock and
                    // returns only its status.
                    return (FiscalResult)ProcessJson<Fiscal10Result>(new CloseFn());
                }
            });
        }

        public Task<FiscalResult<string[]>> GetWifiModes()
        {
            return _nullFiscalService.GetWifiModes();
        }

        public Task<FiscalResult<string[]>> GetWifiChannelNumbers()
        {
            return _nullFiscalService.GetWifiChannelNumbers();
        }

        public Task<FiscalResult<string[]>> GetWifiCryptTypes()
        {
            return _nullFiscalService.GetWifiCryptTypes();
        }

        public Task<FiscalResult<string[]>> GetOfdChannels()
        {
            return _nullFiscalService.GetOfdChannels();
        }

        public Task<FiscalResult<string>> GetWifiNetworkName()
        {
            return _nullFiscalService.GetWifiNetworkName();
        }

        public Task<FiscalResult<string>> GetWifiNetworkPassword()
        {
            return _nullFiscalService.GetWifiNetworkPassword();
        }

        public Task<FiscalResult> SetWifiNetworkName(string name)
        {
            return _nullFiscalService.SetWifiNetworkName(name);
        }

        public Task<FiscalResult> SetWifiNetworkPassword(string password)
        {
            return _nullFiscalService.SetWifiNetworkPassword(password);
        }

        public Task<FiscalResult<int>> GetWifiMode()
        {
            return _nullFiscalService.GetWifiMode();
        }

        public Task<FiscalResult> SetWifiMode(int number)
        {
            return _nullFiscalService.SetWifiMode(number);
        }

        public Task<FiscalResult<int>> GetWifiChannelNumber()
        {
            return _nullFiscalService.GetWifiChannelNumber();
        }

        public Task<FiscalResult> SetWifiChannelNumber(int number)
        {
            return _nullFiscalService.SetWifiChannelNumber(number);
        }

        public Task<FiscalResult<int>> GetWifiCryptType()
        {
            return _nullFiscalService.GetWifiCryptType();
        }

        public Task<FiscalResult> SetWifiCryptType(int number)
        {
            return _nullFiscalService.SetWifiCryptType(number);
        }

        public Task<FiscalResult<int>> GetOfdChannel()
        {
            return _nullFiscalService.GetOfdChannel();
        }

        public Task<FiscalResult> SetOfdChannel(int number)
        {
            return _nullFiscalService.SetOfdChannel(number);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disables the device and detaches from the settings repository's events.
        /// </summary>
        public void Dispose()
        {
            // The device is disabled first, and then the three handlers added in the constructor
            // are detached. Neither step takes _locker.
            EnableDevice(false);
            _fiscalSettingsRepository.Atol10ConnectSettingsChanged -= FiscalSettingsRepositoryOnAtolConnectSettingsChanged;
            _fiscalSettingsRepository.PrintDocumentOnOpenSessionChanged -= FiscalSettingsRepositoryOnPrintDocumentOnOpenSessionChanged;
            _fiscalSettingsRepository.ClicheChanged -= FiscalSettingsRepositoryOnClicheChanged;
        }

        #endregion

        #region Local IFiscalService

        /// <summary>
        /// Explicit interface implementation, so callers reach it only through IFiscalService. It
        /// applies the same cancel tolerance as a sale and reports a tolerated failure as Ok.
        /// </summary>
        Task<FiscalResult> IFiscalService.CancelCheck()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    var cancelResult = CancelCheck();

                    if ((cancelResult.Code != ResultCode.Ok) &&
                        (cancelResult.RawCode != -16) &&
                        (cancelResult.RawCode != 0x51) &&
                        (UpdateConnection().Code != ResultCode.Ok))
                    {
                        // Repackages the cancel failure as a new non-generic result that copies
                        // every field.
                        return FiscalResult.Fail(cancelResult.Code, cancelResult.RawCode,
                            cancelResult.Description, cancelResult.BadParamDescription);
                    }

                    return FiscalResult.Ok();
                }
            });
        }

        #endregion

        #region Atol methods

        /// <summary>
        /// Sends a command object to the device and parses the reply as TResult. Callers pass
        /// object when only the status matters and cast the result to a non-generic FiscalResult.
        /// </summary>
        protected abstract FiscalResult<TResult> ProcessJson<TResult>(object json);

        /// <summary>
        /// Supplies the default connection settings string that DeviceSettings and
        /// GetDefaultAtolConnectSettings fall back on.
        /// </summary>
        protected abstract string GetSettings();

        protected abstract FiscalResult<Atol10SettingsElement[]> GetAtolModels();
        protected abstract FiscalResult<Atol10SettingsElement[]> GetAtolBaudRates();
        protected abstract FiscalResult<Atol10SettingsElement[]> GetAtolPorts();
        protected abstract FiscalResult<Atol10SettingsElement[]> GetAtolOfdChannels();
        protected abstract FiscalResult<Atol10SettingsElement[]> GetAtolBits();
        protected abstract FiscalResult<Atol10SettingsElement[]> GetAtolStopBits();
        protected abstract FiscalResult<Atol10SettingsElement[]> GetAtolParities();
        /// <summary>
        /// UpdateConnection disables, reconfigures and enables the device, and Dispose also calls
        /// EnableDevice(false). Only the result of enabling is checked.
        /// </summary>
        protected abstract FiscalResult EnableDevice(bool enable);
        protected abstract FiscalResult SetSettings(string settings);
        protected abstract FiscalResult OpenCheck(string cashierName, string cashierInn, string tradePoint, Atol10.Data.Atol10CheckType checkType, bool needPrint);
        /// <summary>
        /// Receives a discounted unit price or a discounted line total in positionPrice. The
        /// discountInsideProductPrice argument tells the implementation which one it got.
        /// </summary>
        protected abstract FiscalResult AddPositionToCheck(Atol10.Data.Atol10CheckType checkType, string productName, double pricePerUnit, double amount,
            TaxNumber tax, double positionPrice, string markingCode, bool discountInsideProductPrice, int productMeasureValue, bool isExcisable);

        protected abstract FiscalResult PrintBarcode(string barcode);
        protected abstract FiscalResult AddPaymentToCheck(PaymentType type, double sum);
        protected abstract FiscalResult AddCustomerEmailOrPhone(string clientData);
        protected abstract FiscalResult CloseCheck();
        protected abstract FiscalResult CutCheck();
        protected abstract FiscalResult CloseShift(bool needPrint);
        /// <summary>
        /// Called before every sale and correction, and during reconnects, so it has to cope with
        /// no check being open.
        /// </summary>
        protected abstract FiscalResult CancelCheck();
        protected abstract FiscalResult OfdTest();
        protected abstract FiscalResult<FfdVersion> GetFfdVersion();
        protected abstract FiscalResult Correction(ReceiptCorrectionData receiptCorrectionData, bool needPrint);
        protected abstract FiscalResult RegisterCashier(string name, string inn);
        protected abstract FiscalResult PutClicheToDevice(Cliche cliche);
        protected abstract FiscalResult SetDateTime(DateTime dateTime);
        protected abstract FiscalResult PrintString(string str, Atol10.Data.CheckElementAlignment alignment);
        protected abstract FiscalResult<string[]> GetValueMapping(int valuePurpose);
        /// <summary>
        /// Its success or failure decides whether UpdateConnection goes on to set the clock and
        /// cliche, and its value feeds Status.
        /// </summary>
        protected abstract FiscalResult<bool> GetShiftOpened();
        protected abstract FiscalResult<bool> GetShiftExpired();
        protected abstract FiscalResult<DateTime> GetFnExpirationDateImpl();
        protected abstract FiscalResult<DateTime> GetOfdFirstUnsentDateImpl();
        protected abstract FiscalResult<int> GetOfdUnsentCountImpl();
        protected abstract FiscalResult EnableOfdEot();
        #endregion
    }
}
