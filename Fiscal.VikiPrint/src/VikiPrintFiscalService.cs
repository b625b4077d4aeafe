/*
 * Implements the fiscal service interface for VikiPrint devices as an abstract base. Subclasses
 * supply the device protocol through the protected abstract members, and the public members wrap
 * those calls in tasks that run under one shared lock, so documents from different callers never
 * interleave on the device. Any of three settings-change events in the repository sets a flag. The
 * next sale, refund or correction then first runs UpdateConnection, which sets the clock, applies
 * the settings, checks the shift query and starts the device. A service document opened by
 * PrintLeftString or PrintRightString stays open across calls until FullCutCheck closes it or an
 * error does. Members meant for other device families, Wi-Fi and OFD channels return fixed empty
 * or Ok results without touching the device.
 */
using Fiscal.Data;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Linq;

namespace Fiscal.VikiPrint
{
    public abstract class VikiPrintFiscalService : IVikiPrintFiscalService
    {
        #region Fileds

        /// <summary>
        /// The single monitor that guards every device call and both flags. Monitor locks are
        /// reentrant, so UpdateConnection can lock it again while PrintSaleReceipt,
        /// PrintRefundReceipt, CorrectionReceipt or UpdateScannerConnection already holds it,
        /// without deadlocking.
        /// </summary>
        private readonly object _locker = new object();
            
        /// <summary>
        /// Set at start and by any of the three settings-change events, and checked before sale,
        /// refund and correction documents. It is reset only after StartDevice has been reached in
        /// UpdateConnection.
        /// </summary>
        private bool _needForceUpdateConnection = true;

        private readonly IFiscalSettingsRepository _fiscalSettingsRepository;

        /// <summary>
        /// True while a service document opened by PrintLeftString or PrintRightString is still
        /// open on the device. FullCutCheck closes that document instead of cutting, and any
        /// failure in those two methods closes it and clears this flag. PrintPaymentSlip opens and
        /// closes its own document and never reads or sets this flag.
        /// </summary>
        private bool _serviceDocumentOpened;

        #endregion

        #region constructor

        /// <summary>
        /// The repository keeps a reference to this instance through the three handlers until
        /// Dispose removes them.
        /// </summary>
        public VikiPrintFiscalService(IFiscalSettingsRepository fiscalSettingsRepository)
        {
            _fiscalSettingsRepository = fiscalSettingsRepository;

            _fiscalSettingsRepository.VikiPrintConnectSettingsChanged += FiscalSettingsRepositoryOnVikiPrintConnectSettingsChanged;
            _fiscalSettingsRepository.PrintDocumentOnOpenSessionChanged += FiscalSettingsRepositoryOnPrintDocumentOnOpenSessionChanged;
            _fiscalSettingsRepository.ClicheChanged += FiscalSettingsRepositoryOnClicheChanged;
        }

        /// <summary>
        /// Each handler takes the lock, so a settings change raised while a document is printing
        /// waits for it and affects only the next document. The three handlers are separate methods
        /// so Dispose can remove each subscription by itself.
        /// </summary>
        private void FiscalSettingsRepositoryOnClicheChanged(object sender, EventArgs e)
        {
            lock (_locker)
                _needForceUpdateConnection = true;
        }

        private void FiscalSettingsRepositoryOnPrintDocumentOnOpenSessionChanged(object sender, EventArgs e)
        {
            lock (_locker)
                _needForceUpdateConnection = true;
        }

        private void FiscalSettingsRepositoryOnVikiPrintConnectSettingsChanged(object sender, EventArgs e)
        {
            lock (_locker)
                _needForceUpdateConnection = true;
        }

        #endregion

        #region VikiPrint specific methods

        protected abstract FiscalResult StartDevice();

        protected abstract FiscalResult SetSettings(VikiPrintSettings settings);

        protected abstract FiscalResult OpenCheck(byte type, string nameCashier);

        /// <summary>
        /// The price is the per-unit price after the per-unit discount. numPos is the position's
        /// 1-based index within the check, as counted by the receipt methods.
        /// </summary>
        protected abstract FiscalResult AddPositionToCheck(string name, string barcode, double quantity, double price, byte taxNumber, int numPos);

        protected abstract FiscalResult AddDiscountToCheck(byte type, string nameDiscount, int sum);

        protected abstract FiscalResult PrintBarcode(string barcode);

        /// <summary>
        /// Callers pass the sum in hundredths of the currency unit, truncated by a long cast.
        /// CashIn and CashOut receive their sums the same way.
        /// </summary>
        protected abstract FiscalResult AddPaymentToCheck(byte type, long sum);

        protected abstract FiscalResult CashIn(long sum);

        protected abstract FiscalResult CashOut(long sum);

        protected abstract FiscalResult AddCustomerEmailOrPhone(string clientData);

        protected abstract FiscalResult OpenCashDrawer();

        protected abstract FiscalResult<decimal> GetCashDrawerMoneySum();

        protected abstract FiscalResult CloseCheck();

        protected abstract FiscalResult CutCheck();

        protected abstract FiscalResult OpenShift(string cashierName);

        protected abstract FiscalResult CloseShift(string cashierName);

        protected abstract FiscalResult PrintXReport(string cashierName);

        protected abstract FiscalResult CancelCheck();

        protected abstract FiscalResult OfdTest();

        protected abstract FiscalResult ClosePort();

        protected abstract FiscalResult SubTotal();

        protected abstract FiscalResult<FfdVersion> GetFfdVersion();

        protected abstract FiscalResult Correction(ReceiptCorrectionData receiptCorrectionData);

        protected abstract FiscalResult RegisterCashier(string name, string inn);

        protected abstract FiscalResult PutClicheToDevice(Cliche cliche);

        protected abstract FiscalResult SetDateTime(DateTime dateTime);

        protected abstract FiscalResult PrintString(string str);

        /// <summary>
        /// This is the only task-returning device call. Every caller blocks on its Result while it
        /// holds the lock.
        /// </summary>
        protected abstract Task<FiscalResult<bool>> GetShiftOpened();

        protected abstract FiscalResult<bool> GetShiftExpired();

        protected abstract FiscalResult<DateTime> GetFnExpirationDateImpl();

        protected abstract FiscalResult<DateTime> GetOfdFirstUnsentDateImpl();

        protected abstract FiscalResult<DateTime> GetShiftExpirationDate();

        protected abstract FiscalResult<int> GetOfdUnsentCountImpl();

        /// <summary>
        /// Reconnects in a fixed order: set the device clock to local time, apply the JSON
        /// settings, check that the shift-state query succeeds, then start the device. A failure in
        /// the settings step or the shift query returns early and leaves _needForceUpdateConnection
        /// set, so the next sale, refund or correction tries again. For example, if SetSettings
        /// fails, the flag stays true and the following PrintSaleReceipt repeats the whole
        /// sequence.
        /// </summary>
        private FiscalResult UpdateConnection()
        {
            lock (_locker)
            {
                var deviceSettings = DeviceSettings;
                // The result of setting the clock is not checked, so a clock failure does not stop
                // the reconnect.
                SetDateTime(DateTime.Now);
                // DeviceSettings never returns blank text, because it falls back to the defaults.
                // A JSON deserialization exception would propagate out and fault the calling task.
                var setResult = SetSettings(JsonConvert.DeserializeObject<VikiPrintSettings>(deviceSettings));
                if (setResult.Code != ResultCode.Ok)
                    return setResult;
                // Only the query's success matters here. Whether the shift is open or closed does
                // not stop the device from starting.
                var shiftOpened = GetShiftOpened();
                if (shiftOpened.Result.Code != ResultCode.Ok)
                    return shiftOpened.Result;
                setResult = StartDevice();
                // The flag is cleared whatever StartDevice returns, so a failed start is not
                // retried automatically. The caller still receives the failed result and stops.
                _needForceUpdateConnection = false;
                return setResult;
            }
        }

        /// <summary>
        /// Returns the stored connection JSON, or the default from
        /// GetDefaultVikiPrintConnectSettings when the stored value is null, empty or whitespace.
        /// </summary>
        private string DeviceSettings
        {
            get
            {
                var settings = _fiscalSettingsRepository.VikiPrintConnectSettings;
                if (!string.IsNullOrWhiteSpace(settings))
                    return settings;
                return GetDefaultVikiPrintConnectSettings();
            }
        }

        /// <summary>
        /// Encodes the text as windows-1251 bytes, converts them to CP866 bytes, then decodes those
        /// bytes with Encoding.Default. The resulting string therefore carries the CP866 byte
        /// values only as read through the process's default encoding, and characters that
        /// windows-1251 cannot represent are replaced during the first encoding.
        /// </summary>
        protected string ConvertTo866(string str)
        {
            return Encoding.Default.GetString(Encoding.Convert(Encoding.GetEncoding("windows-1251"), Encoding.GetEncoding("CP866"), Encoding.GetEncoding("windows-1251").GetBytes(str)));
        }

        /// <summary>
        /// Closes the port and removes the event subscriptions made in the constructor.
        /// </summary>
        public void Dispose()
        {
            _fiscalSettingsRepository.VikiPrintConnectSettingsChanged -= FiscalSettingsRepositoryOnVikiPrintConnectSettingsChanged;
            _fiscalSettingsRepository.PrintDocumentOnOpenSessionChanged -= FiscalSettingsRepositoryOnPrintDocumentOnOpenSessionChanged;
            _fiscalSettingsRepository.ClicheChanged -= FiscalSettingsRepositoryOnClicheChanged;
            // The subscriptions are removed before the port is closed, so a settings change raised
            // afterwards no longer touches this instance. ClosePort's result is discarded.
            ClosePort();
        }

        #endregion

        #region interface members realisation
        
        /// <summary>
        /// Atol and Shtrih settings do not apply to this device family, so both getters return an
        /// empty string.
        /// </summary>
        public string GetDefaultAtolConnectSettings()
        {
            return string.Empty;
        }

        public string GetDefaultShtrihConnectSettings()
        {
            return string.Empty;
        }

        /// <summary>
        /// Serializes a fresh VikiPrintSettings with ComPortNumber set to 1 and every other
        /// property at its default. DeviceSettings uses this text whenever the stored settings are
        /// blank.
        /// </summary>
        public string GetDefaultVikiPrintConnectSettings()
        {
            return JsonConvert.SerializeObject(new VikiPrintSettings { ComPortNumber = 1 });
        }

        public event EventHandler<BarcodeScannedArgs> BarcodeScanned;

        /// <summary>
        /// Builds a sale document in the order the device needs: open check, each position with any
        /// barcodes, subtotal, payments, close. Each failing step returns that step's result at
        /// once, and the later steps do not run.
        /// </summary>
        public Task<FiscalResult> PrintSaleReceipt(Receipt receipt, bool fz54, bool discountInsideProductPrice, bool needPrint)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // A sale is refused with the device's result when the shift query fails,
                    // before any document is opened, unless the reconnect below is still pending.
                    var shiftOpened = GetShiftOpened().Result;
                    if (shiftOpened.Code != ResultCode.Ok && !_needForceUpdateConnection)
                        return shiftOpened;
                    
                    // Discounts are merged into the positions before the loop, because each
                    // position's Discount is used below to lower its unit price.
                    receipt = receipt.MergeDiscountToPositions();

                    // The reconnect runs after the shift query. That is why a failed shift query
                    // is tolerated above when the flag is set: UpdateConnection queries the shift
                    // again and returns its error.
                    if (_needForceUpdateConnection)
                    {
                        var result = UpdateConnection();
                        if (result.Code != ResultCode.Ok)
                            return result;
                    }

                    var openCheckResult = OpenCheck((byte)VikiPrintData.VikiPrintDocumentType.DOC_TYPE_SALE, receipt.Cashier);
                    if (openCheckResult.Code != ResultCode.Ok)
                        return openCheckResult;

                    var numPos = 1;
                    foreach (var position in receipt.CheckPositions)
                    {
                        // Spreads the position's discount over its quantity. For example,
                        // UnitPrice 100, Discount 30 and Quantity 3 give 100 − 30/3 = 90 per unit,
                        // a total of 270. The price is converted to double for the device call.
                        var addPositionResult = AddPositionToCheck(position.Name, position.Article, (double)position.Quantity,
                            (double)(position.UnitPrice - position.Discount / position.Quantity), (byte)position.TaxNumber.ToVikiPrintTaxType(), numPos);

                        if (addPositionResult.Code != ResultCode.Ok)
                            return addPositionResult;

                        // Barcodes print right after their position, and only when the position
                        // asks for it. Blank entries are skipped, and PrintBarcode results are
                        // ignored, so a failed barcode does not stop the receipt.
                        if (position.PrintBarcode && position.Barcodes.Length > 0)
                            foreach (var barcode in position.Barcodes)
                                if (!string.IsNullOrWhiteSpace(barcode))
                                    PrintBarcode(barcode);

                        numPos++;
                    }
                    
                    // The subtotal is taken after all positions and before any payment is added.
                    var subTotalResult = SubTotal();

                    if (subTotalResult.Code != ResultCode.Ok)
                        return subTotalResult;

                    // Payments are sent in descending order of the PaymentType enum value, so the
                    // payment type with the higher value is registered first.
                    var paymentsByType = receipt.Payments.OrderByDescending(t => t.PaymentType);
                    foreach (var payment in paymentsByType)
                    {
                        // Converts the amount to hundredths, and the long cast truncates toward
                        // zero. For example, 123.456 becomes 12345.
                        var addPaymentResult = AddPaymentToCheck((byte)payment.PaymentType.ToVikiPrintPaymentType(), (long)(payment.PaymentSumm * 100));
                        if (addPaymentResult.Code != ResultCode.Ok)
                            return addPaymentResult;
                    }
                    
                    // The result of closing the check becomes the result of the whole sale.
                    return CloseCheck();
                }
            });
        }

        /// <summary>
        /// Runs the same sequence as PrintSaleReceipt, with the same shift check, reconnect rule,
        /// price formula and payment order, but opens a return document.
        /// </summary>
        public Task<FiscalResult> PrintRefundReceipt(Receipt receipt, bool fz54, bool discountInsideProductPrice, bool needPrint)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    var shiftOpened = GetShiftOpened().Result;
                    if (shiftOpened.Code != ResultCode.Ok && !_needForceUpdateConnection)
                        return shiftOpened;

                    receipt = receipt.MergeDiscountToPositions();

                    if (_needForceUpdateConnection)
                    {
                        var result = UpdateConnection();
                        if (result.Code != ResultCode.Ok)
                            return result;
                    }

                    var openCheckResult = OpenCheck((byte)VikiPrintData.VikiPrintDocumentType.DOC_TYPE_RETURN, receipt.Cashier);
                    if (openCheckResult.Code != ResultCode.Ok)
                        return openCheckResult;

                    var numPos = 1;
                    foreach (var position in receipt.CheckPositions)
                    {
                        var addPositionResult = AddPositionToCheck(position.Name, position.Article, (double)position.Quantity, 
                            (double)(position.UnitPrice - position.Discount / position.Quantity), (byte)position.TaxNumber.ToVikiPrintTaxType(), numPos);
                        if (addPositionResult.Code != ResultCode.Ok)
                            return addPositionResult;

                        if (position.PrintBarcode && position.Barcodes.Length > 0)
                            foreach (var barcode in position.Barcodes)
                                if (!string.IsNullOrWhiteSpace(barcode))
                                    PrintBarcode(barcode);

                        numPos++;
                    }

                    var subTotalResult = SubTotal();

                    if (subTotalResult.Code != ResultCode.Ok)
                        return subTotalResult;

                    var paymentsByType = receipt.Payments.OrderByDescending(t => t.PaymentType);
                    foreach (var payment in paymentsByType)
                    {
                        var addPaymentResult = AddPaymentToCheck((byte)payment.PaymentType.ToVikiPrintPaymentType(), (long)(payment.PaymentSumm * 100));
                        if (addPaymentResult.Code != ResultCode.Ok)
                            return addPaymentResult;
                    }

                    return CloseCheck();
                }
            });
        }

        /// <summary>
        /// Forces a reconnect whether or not a settings change is pending. On success or on a
        /// failed StartDevice it clears _needForceUpdateConnection.
        /// </summary>
        public Task<FiscalResult> UpdateScannerConnection()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                    return UpdateConnection();
            });
        }

        /// <summary>
        /// The Z report, X report, OFD test and open-session members pass the cashier name straight
        /// to the device call under the lock, with no reconnect step.
        /// </summary>
        public Task<FiscalResult> ReportZ(string cashier, bool needPrint)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                    return CloseShift(cashier);
            });
        }

        public Task<FiscalResult> ReportX(string cashier)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                    return PrintXReport(cashier);
            });
        }

        public Task<FiscalResult> ReportOfdTest(string cashier)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                    return OfdTest();
            });
        }

        public Task<FiscalResult> OpenSession(string cashier, bool needPrint)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                    return OpenShift(cashier);
            });
        }

        /// <summary>
        /// Registers cash income as its own document: open an income check under a fixed cashier
        /// name, add the sum, close. The sum goes in hundredths, so 1500.5 becomes 150050. Unlike
        /// sales, it does not check _needForceUpdateConnection.
        /// </summary>
        public Task<FiscalResult> CashIncome(decimal summ)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    var openCheckResult = OpenCheck((byte)VikiPrintData.VikiPrintDocumentType.DOC_TYPE_INCOME, "Кассир");
                    if (openCheckResult.Code != ResultCode.Ok)
                        return openCheckResult;

                    var cashInResult = CashIn((long)(summ * 100));
                    if (cashInResult.Code != ResultCode.Ok)
                        return cashInResult;

                    return CloseCheck();
                }
            });
        }

        /// <summary>
        /// Mirrors CashIncome with an outcome document and CashOut, and follows the same scaling
        /// and early-return rules.
        /// </summary>
        public Task<FiscalResult> CashOutcome(decimal summ)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    var openCheckResult = OpenCheck((byte)VikiPrintData.VikiPrintDocumentType.DOC_TYPE_OUTCOME, "Кассир");
                    if (openCheckResult.Code != ResultCode.Ok)
                        return openCheckResult;

                    var cashOutResult = CashOut((long)(summ * 100));
                    if (cashOutResult.Code != ResultCode.Ok)
                        return cashOutResult;
                    
                    return CloseCheck();
                }
            });
        }

        /// <summary>
        /// The cash-drawer members only serialize the device call under the lock.
        /// </summary>
        public Task<FiscalResult> OpenMoneyBoxDrawer()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                    return OpenCashDrawer();
            });
        }

        public Task<FiscalResult<decimal>> GetMoneyBoxSumm()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                    return GetCashDrawerMoneySum();
            });
        }

        /// <summary>
        /// Status is built only from whether the shift is open. A failed query is copied into a
        /// failed Status result, keeping its code, raw code, description and bad-parameter text.
        /// </summary>
        public Task<FiscalResult<Status>> GetStatus()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    var shiftOpened = GetShiftOpened().Result;
                    if (shiftOpened.Code != ResultCode.Ok)
                        return FiscalResult.Fail<Status>(shiftOpened.Code, shiftOpened.RawCode, shiftOpened.Description, shiftOpened.BadParamDescription);
                    return FiscalResult.Ok<Status>(new Status(shiftOpened.Value));
                }
            });
        }

        /// <summary>
        /// Returns a completed failed result with ResultCode.NetworkError and raw code -228 without
        /// contacting the device.
        /// </summary>
        public Task<FiscalResult> TestConnection()
        {
            return Task.FromResult(FiscalResult.Fail(ResultCode.NetworkError, -228, string.Empty, string.Empty));
        }

        /// <summary>
        /// Implemented explicitly because the protected abstract CancelCheck has the same name and
        /// no parameters, and C# cannot declare two such methods that differ only in return type.
        /// </summary>
        Task<FiscalResult> IFiscalService.CancelCheck()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                    return CancelCheck();
            });
        }

        /// <summary>
        /// If a service document from PrintLeftString or PrintRightString is open, this closes it
        /// instead of cutting. The flag is cleared before CloseCheck runs, so it is false even if
        /// the close fails. Otherwise it only cuts.
        /// </summary>
        public Task<FiscalResult> FullCutCheck()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    if (_serviceDocumentOpened)
                    {
                        _serviceDocumentOpened = false;
                        return CloseCheck();
                    }
                    return CutCheck();
                }
            });
        }
        public Task<FiscalResult<int>> GetOfdUnsentCount()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                    return GetOfdUnsentCountImpl();
            });
        }

        /// <summary>
        /// Both dates are returned as DateTime.MinValue without querying the device.
        /// </summary>
        public Task<FiscalResult<DateTime>> GetOfdFirstUnsentDate()
        {
            return Task.FromResult(FiscalResult.Ok<DateTime>(DateTime.MinValue));
        }

        public Task<FiscalResult<DateTime>> GetFnExpirationDate()
        {
            return Task.FromResult(FiscalResult.Ok<DateTime>(DateTime.MinValue));
        }

        /// <summary>
        /// Unlike the two dates above, the shift expiration date is read from the device.
        /// </summary>
        public Task<FiscalResult<DateTime>> GetShiftExpiredTime()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                    return GetShiftExpirationDate();
            });
        }

        /// <summary>
        /// The fiscal registration members report success without sending anything to the device.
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

        /// <summary>
        /// A pending reconnect runs first, as it does for sales. Unlike sales, there is no separate
        /// shift query before it.
        /// </summary>
        public Task<FiscalResult> CorrectionReceipt(ReceiptCorrectionData receiptCorrectionData, bool needPrint)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    if (_needForceUpdateConnection)
                    {
                        var result = UpdateConnection();
                        if (result.Code != ResultCode.Ok)
                            return result;
                    }

                    return Correction(receiptCorrectionData);
                }
            });
        }

        /// <summary>
        /// Prints a whole slip as one self-contained service document. It refuses with raw code
        /// -3822 and FiscalStrings.SessionExpired when the shift has expired, and passes on the
        /// error when the expiry query itself fails. If printing fails, the document is still
        /// closed, but the print failure is returned rather than the close result.
        /// </summary>
        public Task<FiscalResult> PrintPaymentSlip(string check)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    var shiftExpired = GetShiftExpired();
                    if (shiftExpired.Code != ResultCode.Ok)
                        return shiftExpired;
                    if(shiftExpired.Value)
                        return FiscalResult.Fail(ResultCode.OtherError,-3822, FiscalStrings.SessionExpired, null);

                    var openCheckResult = OpenCheck((byte)VikiPrintData.VikiPrintDocumentType.DOC_TYPE_SERVICE, "Кассир");
                    if (openCheckResult.Code != ResultCode.Ok)
                        return openCheckResult;

                    var printResult = PrintString(check);

                    if (printResult.Code != ResultCode.Ok)
                    {
                        CloseCheck();
                        return printResult;
                    }

                    return CloseCheck();
                }
            });
        }

        /// <summary>
        /// Appends one line to a service document that stays open between calls. For example,
        /// PrintLeftString("A"), PrintRightString("B"), FullCutCheck opens the document once,
        /// prints two lines and closes it once. Before printing, a failed or expired shift query
        /// closes any document already open and returns the error. The flag is set only after
        /// OpenCheck succeeds, so a failed open leaves nothing recorded as open.
        /// </summary>
        public Task<FiscalResult> PrintLeftString(string @string)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    var shiftExpired = GetShiftExpired();
                    if (shiftExpired.Code != ResultCode.Ok)
                    {
                        if (_serviceDocumentOpened)
                        {
                            CloseCheck();
                            _serviceDocumentOpened = false;
                        }
                        return shiftExpired;
                    }
                    if (shiftExpired.Value)
                    {
                        if (_serviceDocumentOpened)
                        {
                            CloseCheck();
                            _serviceDocumentOpened = false;
                        }
                        return FiscalResult.Fail(ResultCode.OtherError, -3822, FiscalStrings.SessionExpired, null);
                    }

                    if (!_serviceDocumentOpened)
                    {
                        var openCheckResult = OpenCheck((byte)VikiPrintData.VikiPrintDocumentType.DOC_TYPE_SERVICE, "Кассир");
                        if (openCheckResult.Code != ResultCode.Ok)
                            return openCheckResult;
                        _serviceDocumentOpened = true;
                    }
                        

                    // On success the document is deliberately left open for more lines or for
                    // FullCutCheck. On failure it is closed and the flag cleared, so the next call
                    // starts a new document.
                    var printResult = PrintString(@string);

                    if (printResult.Code != ResultCode.Ok)
                    {
                        if (_serviceDocumentOpened)
                        {
                            CloseCheck();
                            _serviceDocumentOpened = false;
                        }
                        return printResult;
                    }
                    
                    return printResult;
                }
            });
        }

        /// <summary>
        /// Follows the same open, print and close rules as PrintLeftString. The only difference is
        /// that the text is indented by four leading spaces, for example "Total" is printed as "
        /// Total".
        /// </summary>
        public Task<FiscalResult> PrintRightString(string @string)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    var shiftExpired = GetShiftExpired();
                    if (shiftExpired.Code != ResultCode.Ok)
                    {
                        if (_serviceDocumentOpened)
                        {
                            CloseCheck();
                            _serviceDocumentOpened = false;
                        }
                        return shiftExpired;
                    }
                    if (shiftExpired.Value)
                    {
                        if (_serviceDocumentOpened)
                        {
                            CloseCheck();
                            _serviceDocumentOpened = false;
                        }
                        return FiscalResult.Fail(ResultCode.OtherError, -3822, FiscalStrings.SessionExpired, null);
                    }

                    if (!_serviceDocumentOpened)
                    {
                        var openCheckResult = OpenCheck((byte)VikiPrintData.VikiPrintDocumentType.DOC_TYPE_SERVICE, "Кассир");
                        if (openCheckResult.Code != ResultCode.Ok)
                            return openCheckResult;
                        _serviceDocumentOpened = true;
                    }

                    var printResult = PrintString("    " + @string);

                    if (printResult.Code != ResultCode.Ok)
                    {
                        if (_serviceDocumentOpened)
                        {
                            CloseCheck();
                            _serviceDocumentOpened = false;
                        }
                        return printResult;
                    }

                    return printResult;
                }
            });
        }

        /// <summary>
        /// The Atol 10 option lists do not apply here, so each one returns a successful empty
        /// array.
        /// </summary>
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Models()
        {
            return Task.FromResult(FiscalResult.Ok<Atol10SettingsElement[]>(new Atol10SettingsElement[0]));
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10BaudRates()
        {
            return Task.FromResult(FiscalResult.Ok<Atol10SettingsElement[]>(new Atol10SettingsElement[0]));
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Ports()
        {
            return Task.FromResult(FiscalResult.Ok<Atol10SettingsElement[]>(new Atol10SettingsElement[0]));
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10OfdChannels()
        {
            return Task.FromResult(FiscalResult.Ok<Atol10SettingsElement[]>(new Atol10SettingsElement[0]));
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Bits()
        {
            return Task.FromResult(FiscalResult.Ok<Atol10SettingsElement[]>(new Atol10SettingsElement[0]));
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10StopBits()
        {
            return Task.FromResult(FiscalResult.Ok<Atol10SettingsElement[]>(new Atol10SettingsElement[0]));
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Parities()
        {
            return Task.FromResult(FiscalResult.Ok<Atol10SettingsElement[]>(new Atol10SettingsElement[0]));
        }

        /// <summary>
        /// The Wi-Fi and OFD-channel getters return empty lists, empty strings or 0. The setters
        /// report success without writing anything to the device.
        /// </summary>
        public Task<FiscalResult<string[]>> GetWifiModes()
        {
            return Task.FromResult(FiscalResult.Ok<string[]>(new string[0]));
        }

        public Task<FiscalResult<string[]>> GetWifiChannelNumbers()
        {
            return Task.FromResult(FiscalResult.Ok<string[]>(new string[0]));
        }

        public Task<FiscalResult<string[]>> GetWifiCryptTypes()
        {
            return Task.FromResult(FiscalResult.Ok<string[]>(new string[0]));
        }

        public Task<FiscalResult<string[]>> GetOfdChannels()
        {
            return Task.FromResult(FiscalResult.Ok<string[]>(new string[0]));
        }

        public Task<FiscalResult<string>> GetWifiNetworkName()
        {
            return Task.FromResult(FiscalResult.Ok<string>(string.Empty));
        }

        public Task<FiscalResult<string>> GetWifiNetworkPassword()
        {
            return Task.FromResult(FiscalResult.Ok<string>(string.Empty));
        }

        public Task<FiscalResult> SetWifiNetworkName(string name)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult> SetWifiNetworkPassword(string password)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult<int>> GetWifiMode()
        {
            return Task.FromResult(FiscalResult.Ok<int>(0));
        }

        public Task<FiscalResult> SetWifiMode(int number)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult<int>> GetWifiChannelNumber()
        {
            return Task.FromResult(FiscalResult.Ok<int>(0));
        }

        public Task<FiscalResult> SetWifiChannelNumber(int number)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult<int>> GetWifiCryptType()
        {
            return Task.FromResult(FiscalResult.Ok<int>(0));
        }

        public Task<FiscalResult> SetWifiCryptType(int number)
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        public Task<FiscalResult<int>> GetOfdChannel()
        {
            return Task.FromResult(FiscalResult.Ok<int>(0));
        }

        public Task<FiscalResult> SetOfdChannel(int number)
        {
            return Task.FromResult(FiscalResult.Ok());
        }
        #endregion
    }
}
