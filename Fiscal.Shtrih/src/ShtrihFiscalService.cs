/*
 * Drives a Shtrih fiscal printer through a JavaPOS-style interface (IShtrihFiscalPrinter) to print
 * sale and refund receipts, reports, cash in/out documents and status queries. Each public device
 * operation runs on a Task.Factory task and holds _locker, so device commands from different
 * callers never interleave. Connection settings and the cliche come from
 * IFiscalSettingsRepository. Its change events only raise _needForceUpdateConnection, and the next
 * operation then rebuilds the connection in UpdateConnection before it runs. RunFiscalOperation
 * converts device exceptions into FiscalResult and reconnects and retries once. Calls that this
 * printer family does not cover either return fixed Ok values or go to NullFiscalService.
 */
using Fiscal.Data;
using Fiscal.Shtrih.Data;
using Fiscal.Shtrih.PlatformDepended;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Fiscal.Shtrih
{
    /// <summary>
    /// Сервис подготовки фискальных чеков к печати на ККМ семейства Штрих.
    /// Потокобезопасен
    /// </summary>
    public sealed class ShtrihFiscalService : IShtrihFiscalService
    {
        /// <summary>
        /// Key of the device entry looked up in the printer's JposEntryRegistry, and the logical
        /// name passed to Open.
        /// </summary>
        private const string _deviceName = "ShtrihFptr";
        /// <summary>
        /// Timeout passed to Claim when the device is taken after Open; a value of 3000 means 3000
        /// ms if the library counts in milliseconds, as JavaPOS does.
        /// </summary>
        private const int _claimTimeout = 3000;

        private readonly IFiscalSettingsRepository _fiscalSettingsRepository;
        private readonly IShtrihFiscalPrinter _printer;

        /// <summary>
        /// Receives the Atol10 and registration calls, so this class returns whatever that service
        /// returns for them.
        /// </summary>
        private readonly NullFiscalService _nullFiscalService = new NullFiscalService();

        /// <summary>
        /// Starts as true so the first device operation always opens and configures the device.
        /// Only the successful end of UpdateConnection clears it, so a failed reconnect leaves it
        /// set and the next call tries again.
        /// </summary>
        private bool _needForceUpdateConnection = true;

        /// <summary>
        /// Guards the device and _needForceUpdateConnection. C# lock is re-entrant on the same
        /// thread, so UpdateConnection and GetStatusSync can lock again while a caller already
        /// holds it.
        /// </summary>
        private readonly object _locker = new object();

        #region ctor
        public ShtrihFiscalService(
            IShtrihFiscalPrinter shtrihFiscalPrinter,
            IFiscalSettingsRepository fiscalSettingsRepository)
        {
            // Both dependencies are required; null throws before any event subscription is made.
            _printer = shtrihFiscalPrinter ?? throw new ArgumentNullException(nameof(shtrihFiscalPrinter));
            _fiscalSettingsRepository = fiscalSettingsRepository ?? throw new ArgumentNullException(nameof(fiscalSettingsRepository));
            // All three subscriptions point at handlers that only set the reconnect flag. Dispose
            // removes them again, so the repository does not keep calling a disposed service.
            _fiscalSettingsRepository.ShtrihConnectSettingsChanged += FiscalSettingsRepositoryOnShtrihConnectSettingsChanged;
            _fiscalSettingsRepository.PrintDocumentOnOpenSessionChanged += FiscalSettingsRepositoryOnPrintDocumentOnOpenSessionChanged;
            _fiscalSettingsRepository.ClicheChanged += FiscalSettingsRepositoryOnClicheChanged;
        }
        #endregion
        #region Обработка событий изменения конфигурации

        /// <summary>
        /// Cliche lines are written into the device header and trailer during UpdateConnection, so
        /// a cliche change needs a reconnect to reach the device.
        /// </summary>
        private void FiscalSettingsRepositoryOnClicheChanged(object sender, EventArgs eventArgs)
        {
            lock (_locker)
            {
                // Set under _locker so the flag does not change while a device operation is
                // running. The reconnect itself waits for the next operation.
                _needForceUpdateConnection = true;
            }
        }

        /// <summary>
        /// Any change of this setting also forces a full reconnect before the next device
        /// operation.
        /// </summary>
        private void FiscalSettingsRepositoryOnPrintDocumentOnOpenSessionChanged(object sender, EventArgs eventArgs)
        {
            lock (_locker)
            {
                _needForceUpdateConnection = true;
            }
        }

        /// <summary>
        /// New port or protocol settings only take effect once UpdateConnection writes them into
        /// the registry entry and reopens the device.
        /// </summary>
        private void FiscalSettingsRepositoryOnShtrihConnectSettingsChanged(object sender, EventArgs eventArgs)
        {
            lock (_locker)
            {
                _needForceUpdateConnection = true;
            }
        }

        #endregion
        #region Реализация публичных функций
        #region Операции над чеками
        /// <summary>
        /// Печать чека продажи.
        /// </summary>
        /// <param name="receipt"></param>
        /// <param name="fz54"></param>
        /// <param name="discountInsideProductPrice"></param>
        /// <param name="needPrint">Надо ли печатать чек на чековой ленте ?</param>
        /// <returns></returns>
        public Task<FiscalResult> PrintSaleReceipt(Receipt receipt, bool fz54, bool discountInsideProductPrice, bool needPrint)
        {
            // Routes to the shared receipt builder with the sales receipt type, which selects
            // PrintRecItem for each position.
            return PrintReceipt(receipt, FiscalPrinterConst.FptrRtSales);
        }

        /// <summary>
        /// Печать чека возврата.
        /// </summary>
        /// <param name="receipt"></param>
        /// <param name="fz54"></param>
        /// <param name="discountInsideProductPrice"></param>
        /// <param name="needPrint">Надо ли печатать чек на чековой ленте ?</param>
        /// <returns></returns>
        public Task<FiscalResult> PrintRefundReceipt(Receipt receipt, bool fz54, bool discountInsideProductPrice, bool needPrint)
        {
            // Same builder as a sale, but the refund type makes each position go through
            // PrintRecItemRefund.
            return PrintReceipt(receipt, FiscalPrinterConst.FptrRtRefund);
        }

        /// <summary>
        /// Runs on a task under _locker, so no other device command comes between its steps. The
        /// receipt is built in a fixed order: header cliche, receipt info, separator, items with
        /// discounts, subtotal, one total per payment, footer cliche, customer contact, end. A
        /// JposException at any step is turned into a FiscalResult rather than thrown.
        /// </summary>
        private Task<FiscalResult> PrintReceipt(Receipt receipt, FiscalPrinterConst fptrRtType)
        {
            // The receipt is built inside the task, so the caller gets a task right away; the
            // result or the converted device error arrives through it.
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    try
                    {
                        // Discounts are merged into the positions first, so every later step reads
                        // the merged receipt, including the per-position Discount values.
                        receipt = receipt.MergeDiscountToPositions();
                        // A pending reconnect runs before anything is sent. If it fails, its
                        // result is returned and no receipt is started.
                        if (_needForceUpdateConnection)
                        {
                            FiscalResult updateConnectionResult = UpdateConnection();
                            if (updateConnectionResult.Code != ResultCode.Ok)
                            {
                                return updateConnectionResult;
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(receipt.Cashier))
                        {
                            // The cashier name is sent before the receipt is begun, separately
                            // from the printed cashier line further down.
                            _printer.WriteCashierName(receipt.Cashier);
                        }
                        try
                        {
                            // First attempt at starting the receipt. It asks for the device header
                            // only when the device reports CapSetHeader.
                            _printer.ResetPrinter();
                            _printer.FiscalReceiptType = fptrRtType;
                            _printer.BeginFiscalReceipt(_printer.CapSetHeader);
                        }
                        catch (JposException)
                        {
                            // A device error while starting the receipt triggers one reconnect.
                            // UpdateConnection returns its own errors as a result instead of
                            // throwing.
                            var result = this.UpdateConnection();
                            if (result.Code != ResultCode.Ok)
                            {
                                // Rethrows the original start error, which the outer catch turns
                                // into a FiscalResult through GetResult.
                                throw;
                            }
                            else
                            {
                                _printer.ResetPrinter();
                                _printer.FiscalReceiptType = fptrRtType;
                                // After a successful reconnect the receipt starts again with the
                                // header flag forced to true, whatever CapSetHeader says.
                                _printer.BeginFiscalReceipt(true);
                            }
                        }
                        // Header cliche lines are printed as text in the receipt body. Extended
                        // lines use DoubleFont, and that font's line length is also passed to
                        // GetInternalString for centering.
                        foreach (FiscalFormatedString fiscalFormatedString in _fiscalSettingsRepository.Cliche.HeaderLines)
                        {
                            _printer.PrintText(
                                GetInternalString(fiscalFormatedString.String,
                                fiscalFormatedString.AlignCenter,
                                fiscalFormatedString.ExtendChars,
                                _printer.GetTextLength(fiscalFormatedString.ExtendChars ? FontNumber.DoubleFont : FontNumber.NormalFont)),
                                fiscalFormatedString.ExtendChars ? FontNumber.DoubleFont : FontNumber.NormalFont);
                        }
                        // Width of a normal-font line, read once and used to center the receipt
                        // info lines below.
                        int textLength = _printer.GetTextLength(FontNumber.NormalFont);
                        if (!string.IsNullOrWhiteSpace(receipt.TradePoint))
                        {
                            _printer.PrintText(receipt.TradePoint.CenterLine(textLength), FontNumber.NormalFont);
                        }
                        if (!string.IsNullOrWhiteSpace(receipt.Cashier))
                        {
                            _printer.PrintText((FiscalStrings.Cashier + ": " + receipt.Cashier).CenterLine(textLength), FontNumber.NormalFont);
                        }
                        if (!string.IsNullOrWhiteSpace(receipt.Client))
                        {
                            _printer.PrintText((FiscalStrings.Client + ": " + receipt.Client).CenterLine(textLength), FontNumber.NormalFont);
                        }
                        if (!string.IsNullOrWhiteSpace(receipt.SaleNumber))
                        {
                            _printer.PrintText((FiscalStrings.SaleNumber + ": " + receipt.SaleNumber).CenterLine(textLength), FontNumber.NormalFont);
                        }
                        // The separator after the info block prints when a trade point, cashier or
                        // sale number was printed.
                        if (!string.IsNullOrWhiteSpace(receipt.TradePoint)
                            || !string.IsNullOrWhiteSpace(receipt.Cashier)
                            || !string.IsNullOrWhiteSpace(receipt.SaleNumber)
                        )
                        {
                            PrintSeparator();
                        }
                        // Each position prints a discount adjustment either before or after its
                        // item line, depending on CapOrderAdjustmentFirst. Only one of the two
                        // adjustment branches can run, so a non-zero discount is printed once.
                        foreach (ReceiptPosition receiptPosition in receipt.CheckPositions)
                        {
                            if (_printer.CapOrderAdjustmentFirst && receiptPosition.Discount != decimal.Zero)
                            {
                                _printer.PrintRecItemAdjustment(
                                    FiscalPrinterConst.FptrAtAmountDiscount,
                                    FiscalStrings.Discount,
                                    ToJposDiscount(receiptPosition.Discount),
                                    0);
                            }
                            switch (fptrRtType)
                            {
                                case FiscalPrinterConst.FptrRtSales:
                                    // NetPrice goes in as the item amount and UnitPrice as the
                                    // unit price, both in device money units. Quantity uses
                                    // QuantityDecimalPlaces, so with 3 places a quantity of 1.5 is
                                    // sent as 1500.
                                    _printer.PrintRecItem(
                                        receiptPosition.Name,
                                        ToJposMoney(receiptPosition.NetPrice),
                                        ToJposAmount(receiptPosition.Quantity),
                                        0,
                                        ToJposMoney(receiptPosition.UnitPrice),
                                        "");
                                    break;
                                case FiscalPrinterConst.FptrRtRefund:
                                    _printer.PrintRecItemRefund(
                                        receiptPosition.Name,
                                        ToJposMoney(receiptPosition.NetPrice),
                                        ToJposAmount(receiptPosition.Quantity),
                                        0,
                                        ToJposMoney(receiptPosition.UnitPrice),
                                        "");
                                    break;
                                default:
                                    // This exception is not a JposException, so no catch here
                                    // handles it and the returned task faults instead of yielding
                                    // a FiscalResult.
                                    throw new ArgumentOutOfRangeException("unknown FiscalPrinterConst");
                            }
                            if (!_printer.CapOrderAdjustmentFirst && receiptPosition.Discount != decimal.Zero)
                            {
                                _printer.PrintRecItemAdjustment(
                                    FiscalPrinterConst.FptrAtAmountDiscount,
                                    FiscalStrings.Discount,
                                    ToJposDiscount(receiptPosition.Discount),
                                    0);
                            }
                        }
                        // The subtotal is the sum of payments, not of positions. For example, with
                        // 2 amount decimals a cash payment of 100 and a card payment of 50.50 give
                        // 15050.
                        long fullPrice = ToJposMoney(receipt.Payments.Sum(t => t.PaymentSumm));
                        PrintSeparator();
                        _printer.PrintRecSubtotal(fullPrice);
                        // One PrintRecTotal is sent per payment, each with the same full amount
                        // and that payment's own amount and description.
                        foreach (Payment payment in receipt.Payments)
                        {
                            string paymentTypeDescription;
                            switch (payment.PaymentType)
                            {
                                case PaymentType.Cash:
                                    paymentTypeDescription = FiscalStrings.ByCash;
                                    break;
                                case PaymentType.Advance:
                                    paymentTypeDescription = FiscalStrings.ByAdvance;
                                    break;
                                case PaymentType.Other:
                                    paymentTypeDescription = FiscalStrings.ByOther;
                                    break;
                                case PaymentType.PayCard:
                                    paymentTypeDescription = FiscalStrings.ByPayCard;
                                    break;
                                case PaymentType.Credit:
                                    paymentTypeDescription = FiscalStrings.ByCredit;
                                    break;
                                default:
                                    // An unmapped payment type escapes as a non-device exception,
                                    // like an unknown receipt type above.
                                    throw new ArgumentOutOfRangeException("PaymentType");
                            }
                            _printer.PrintRecTotal(
                                fullPrice,
                                ToJposMoney(payment.PaymentSumm),
                                paymentTypeDescription);
                        }
                        // Footer cliche lines print after the totals, with the same font choice
                        // and centering as the header lines.
                        foreach (FiscalFormatedString fiscalFormatedString in _fiscalSettingsRepository.Cliche.FooterLines)
                        {
                            _printer.PrintText(
                                GetInternalString(fiscalFormatedString.String,
                                fiscalFormatedString.AlignCenter,
                                fiscalFormatedString.ExtendChars,
                                _printer.GetTextLength(fiscalFormatedString.ExtendChars ? FontNumber.DoubleFont : FontNumber.NormalFont)),
                                fiscalFormatedString.ExtendChars ? FontNumber.DoubleFont : FontNumber.NormalFont);
                        }
                        // Customer contact goes to the fiscal storage before the receipt ends. Any
                        // value containing "@" is sent as an email and anything else as a phone.
                        if (!string.IsNullOrWhiteSpace(receipt.CustomerEmailOrPhone))
                        {
                            if (receipt.CustomerEmailOrPhone.Contains("@"))
                            {
                                _printer.FsWriteCustomerEmail(receipt.CustomerEmailOrPhone);
                            }
                            else
                            {
                                _printer.FsWriteCustomerPhone(receipt.CustomerEmailOrPhone);
                            }
                        }
                        // The device trailer is requested only when CapSetTrailer is true,
                        // matching the trailer lines UpdateConnection loads in that case.
                        _printer.EndFiscalReceipt(_printer.CapSetTrailer);
                        return FiscalResult.Ok();
                    }
                    catch (JposException jposException)
                    {
                        // Any device error from these steps becomes a FiscalResult with a mapped
                        // code. The receipt is not cancelled here.
                        return GetResult(jposException);
                    }
                }
            });
        }

        /// <summary>
        /// Draws a black line between two white lines; the numeric arguments go to PrintLine
        /// unchanged. Used after the info block and before the subtotal.
        /// </summary>
        private void PrintSeparator()
        {
            _printer.PrintLine(SmFptrConst.SmfptrLineTypeWhite, 5);
            _printer.PrintLine(SmFptrConst.SmfptrLineTypeBlack, 3);
            _printer.PrintLine(SmFptrConst.SmfptrLineTypeWhite, 5);
        }

        /// <summary>
        /// Получить настройки <see langword="Штрих"/> по умолчанию.
        /// </summary>
        /// <returns></returns>
        public string GetDefaultShtrihConnectSettings()
        {
            // Used as the fallback JSON in UpdateConnection when the repository holds no
            // connection settings.
            return _printer.GetDefaultSettings();
        }

        /// <summary>
        /// Получить настройки <see langword="Viki Print"/> по умолчанию.
        /// </summary>
        /// <returns></returns>
        public string GetDefaultVikiPrintConnectSettings()
        {
            // This service has no such settings and returns an empty string.
            return string.Empty;
        }

        #endregion
        #region Реализация интерфейса <see cref="ILocalFiscalService"/>

        /// <summary>
        /// Событие, сигнализирующее о получени ККМ данных сканером штрих кода.
        /// </summary>
        public event EventHandler<BarcodeScannedArgs> BarcodeScanned;

        #endregion
        #region Реализация интерфейса <see cref="IFiscalService"/> 

        /// <summary>
        /// Форсирует обновление настроек подключения к ККМ.
        /// </summary>
        /// <returns></returns>
        public Task<FiscalResult> UpdateScannerConnection()
        {
            // Reconnects when a reconnect is pending. Otherwise it checks status first and
            // reconnects only if the check is not Ok.
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    if (_needForceUpdateConnection)
                    {
                        return UpdateConnection();
                    }
                    else
                    {
                        // GetStatusSync goes through RunFiscalOperation, which may already have
                        // reconnected and retried once. A failed status here therefore leads to
                        // one more UpdateConnection.
                        FiscalResult<Fiscal.Data.Status> status = GetStatusSync();
                        if (status.Code == ResultCode.Ok)
                        {
                            return status;
                        }
                        else
                        {
                            return UpdateConnection();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Rebuilds the device connection. It reads the settings JSON, writes port, protocol and
        /// zero header/trailer counts into the registry entry, closes and reopens the device,
        /// claims and enables it, then loads cliche lines into the device header and trailer.
        /// </summary>
        private FiscalResult UpdateConnection()
        {
            lock (_locker)
            {
                try
                {
                    // Blank repository settings fall back to the printer's defaults. The result is
                    // deserialized with Newtonsoft.Json into ShtrihSettings.
                    var shtrihConnectSettings = JsonConvert.DeserializeObject<ShtrihSettings>(
                        string.IsNullOrWhiteSpace(_fiscalSettingsRepository.ShtrihConnectSettings) ? GetDefaultShtrihConnectSettings()
                            : _fiscalSettingsRepository.ShtrihConnectSettings
                    );
                    // A missing registry entry raises a plain Exception. The catch below handles
                    // only JposException, so this exception leaves UpdateConnection and the
                    // calling task faults.
                    if (!_printer.JposEntryRegistry.HasJposEntry(_deviceName))
                    {
                        throw new Exception("if (!_registry.Value.HasJposEntry(_deviceName))");
                    }
                    var jposEntry = _printer.JposEntryRegistry.GetJposEntry(_deviceName);
                    if (jposEntry == null)
                    {
                        throw new Exception("if (jposEntry == null)");
                    }
                    // Each property is both added and then modified with the same value.
                    jposEntry.AddProperty("portName", shtrihConnectSettings.PortName);
                    jposEntry.ModifyPropertyValue("portName", shtrihConnectSettings.PortName);
                    jposEntry.AddProperty("protocolType", $"{(int) shtrihConnectSettings.ProtocolType}");
                    jposEntry.ModifyPropertyValue("protocolType", $"{(int) shtrihConnectSettings.ProtocolType}");
                    // Port-type specific settings are applied to the same entry before the device
                    // is opened with it.
                    _printer.ConfigurePortType(jposEntry, shtrihConnectSettings);
                    Cliche cliche = _fiscalSettingsRepository.Cliche;
                    // Header and trailer line counts in the entry are set to "0"; the loops below
                    // then use NumHeaderLines and NumTrailerLines as the device reports them after
                    // opening.
                    jposEntry.AddProperty("numHeaderLines", "0");
                    jposEntry.ModifyPropertyValue("numHeaderLines", "0");
                    jposEntry.AddProperty("numTrailerLines", "0");
                    jposEntry.ModifyPropertyValue("numTrailerLines", "0");
                    // Close ECR if it is not already closed
                    if (_printer.State != JposConst.JposSClosed)
                    {
                        // Close is called only when State differs from JposSClosed, so a
                        // reconnect always starts from a closed device.
                        _printer.Close();
                    }
                    // Order matters: Open, then Claim, then enabling. Header and trailer lines are
                    // written only after this, on an enabled device.
                    _printer.Open(_deviceName);
                    _printer.Claim(_claimTimeout);
                    _printer.DeviceEnabled = true;
                    if (_printer.CapSetHeader)
                    {
                        for (var num = 0; num < Math.Min(cliche.HeaderLines.Count, _printer.NumHeaderLines); num++)
                        {
                            var headerLine = cliche.HeaderLines[num];
                            _printer.SetHeaderLine(num + 1, 
                                GetInternalString(headerLine.String, 
                                    headerLine.AlignCenter,
                                    headerLine.ExtendChars, 
                                    _printer.GetTextLength(headerLine.ExtendChars 
                                        ? FontNumber.DoubleFont
                                        : FontNumber.NormalFont)), 
                                headerLine.ExtendChars);
                        }
                    }
                    if (_printer.CapSetTrailer)
                    {
                        // Same bounded, one-based loop for trailer lines, using the cliche's
                        // footer lines.
                        for (var num = 0; num < Math.Min(cliche.FooterLines.Count, _printer.NumTrailerLines); num++)
                        {
                            FiscalFormatedString trailerLine = cliche.FooterLines[num];
                            _printer.SetTrailerLine(num + 1, 
                                GetInternalString(trailerLine.String, 
                                    trailerLine.AlignCenter, 
                                    trailerLine.ExtendChars,
                                    _printer.GetTextLength(trailerLine.ExtendChars 
                                        ? FontNumber.DoubleFont 
                                        : FontNumber.NormalFont)), 
                                trailerLine.ExtendChars);
                        }
                    }
                    // Cleared only after every step above succeeded, so any thrown error leaves
                    // the next operation to reconnect again.
                    _needForceUpdateConnection = false;
                    return FiscalResult.Ok();
                }
                catch (JposException jposException)
                {
                    // Device errors come back as a result instead of an exception. PrintReceipt
                    // and RunFiscalOperation depend on this to decide whether to retry.
                    return GetResult(jposException);
                }
            }
        }

        private static FiscalResult GetResult(JposException jposException)
        {
            // Keeps the raw ErrorCode and Message next to the mapped ResultCode; the last argument
            // is passed as null.
            return new FiscalResult(GetResultCode(jposException), jposException.ErrorCode, jposException.Message, null);
        }

        /// <summary>
        /// Maps device errors to ResultCode. Extended error 224 is reported as OverSessionError and
        /// every other extended code as OtherError.
        /// </summary>
        private static ResultCode GetResultCode(JposException jposException)
        {
            // ErrorCode is cast to JposConst to pick the case. Only JposSuccess maps to Ok, and
            // any code not listed maps to OtherError.
            switch ((JposConst)jposException.ErrorCode)
            {
                case JposConst.JposSuccess:
                    return ResultCode.Ok;
                case JposConst.JposEExtended:
                    // The extended code is compared with the FiscalPrinterConst day-end-required
                    // value.
                    if (jposException.ErrorCodeExtended == (int)FiscalPrinterConst.JposEfptrDayEndRequired)
                        return ResultCode.OverSessionError;
                    else
                        return ResultCode.OtherError;
                default:
                    return ResultCode.OtherError;
            }
        }

        /// <summary>
        /// Wraps a void operation as a Func that returns null, so both overloads share the same
        /// reconnect and retry logic.
        /// </summary>
        private FiscalResult RunFiscalOperation(Action fiscalOperation)
        {
            return RunFiscalOperation<object>(() => { fiscalOperation.Invoke(); return null; });
        }

        /// <summary>
        /// Callers must already hold _locker; this method reads and changes connection state
        /// without taking it. Every caller shown here holds it.
        /// </summary>
        private FiscalResult<T> RunFiscalOperation<T>(Func<T> fiscalOperation)
        {
            var updatedConnection = false;
            // A pending reconnect runs first. If it succeeds, updatedConnection records that this
            // call has already reconnected.
            if (_needForceUpdateConnection)
            {
                FiscalResult result = UpdateConnection();
                if (result.Code != ResultCode.Ok)
                {
                    // A failed reconnect is passed through ReplaceValue with default(T), so it
                    // fits FiscalResult<T>, and the operation does not run.
                    return result.ReplaceValue(default(T));
                }
                else
                {
                    updatedConnection = true;
                }
            }
            try
            {
                return FiscalResult.Ok(fiscalOperation.Invoke());
            }
            catch (JposException jposException)
            {
                // If this call just reconnected, the error is returned with no second reconnect,
                // so one call never reconnects twice.
                if (updatedConnection)
                {
                    return GetResult(jposException).ReplaceValue(default(T));
                }
                // Otherwise the error may come from a stale connection, so it reconnects once and
                // runs the operation one more time.
                FiscalResult<T> updateResult = UpdateConnection().ReplaceValue<T>(default(T));
                if (updateResult.Code != ResultCode.Ok)
                {
                    return updateResult;
                }
                else
                {
                    try
                    {
                        return FiscalResult.Ok(fiscalOperation.Invoke());
                    }
                    catch (JposException innerException)
                    {
                        // A second failure is returned as-is; there is no further retry.
                        return GetResult(innerException).ReplaceValue(default(T));
                    }
                }
            }
        }

        /// <summary>
        /// Печать Z-отчета.
        /// </summary>
        /// <returns></returns>
        public Task<FiscalResult> ReportZ(string cashier, bool needPrint)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // Holding _locker keeps any other device command from running during the Z
                    // report; RunFiscalOperation supplies reconnect and retry.
                    return RunFiscalOperation(_printer.PrintZReport);
                }
            });
        }

        /// <summary>
        /// Печать X-отчета.
        /// </summary>
        /// <returns></returns>
        public Task<FiscalResult> ReportX(string cashier)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // Same locking and retry path as the Z report, for the X report.
                    return RunFiscalOperation(_printer.PrintXReport);
                }
            });
        }

        /// <summary>
        /// Печать тестового OFD-отчета.
        /// </summary>
        /// <returns></returns>
        public Task<FiscalResult> ReportOfdTest(string cashier)
        {
            // Returns Ok at once without contacting the device.
            return Task.FromResult(FiscalResult.Ok());
        }

        /// <summary>
        /// Открытие смены.
        /// </summary>
        /// <returns></returns>
        public Task<FiscalResult> OpenSession(string cashier, bool needPrint)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return RunFiscalOperation(() =>
                    {
                        // If the device throws, the day opening is tried again once after a
                        // reconnect, through RunFiscalOperation.
                        _printer.OpenFiscalDay();
                    });
                }
            });
        }

        /// <summary>
        /// Cash deposit as a separate cash-in document. The receipt starts and ends with false, so
        /// no header or trailer is requested.
        /// </summary>
        public Task<FiscalResult> CashIncome(decimal summ)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return RunFiscalOperation(() =>
                    {
                        // The whole sequence sits in one delegate, so a retry after a reconnect
                        // repeats it from ResetPrinter.
                        _printer.ResetPrinter();
                        _printer.FiscalReceiptType = FiscalPrinterConst.FptrRtCashIn;
                        _printer.BeginFiscalReceipt(false);
                        // The amount goes in as device money units; with 2 amount decimals, 250.75
                        // becomes 25075.
                        _printer.PrintRecCash(ToJposMoney(summ));
                        _printer.EndFiscalReceipt(false);
                    });
                }
            });
        }

        /// <summary>
        /// Cash withdrawal, built exactly like CashIncome but with the cash-out receipt type.
        /// </summary>
        public Task<FiscalResult> CashOutcome(decimal summ)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return RunFiscalOperation(() =>
                    {
                        _printer.ResetPrinter();
                        _printer.FiscalReceiptType = FiscalPrinterConst.FptrRtCashOut;
                        _printer.BeginFiscalReceipt(false);
                        _printer.PrintRecCash(ToJposMoney(summ));
                        _printer.EndFiscalReceipt(false);
                    });
                }
            });
        }

        /// <summary>
        /// Открытие денежного ящика.
        /// </summary>
        /// <returns></returns>
        public Task<FiscalResult> OpenMoneyBoxDrawer()
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // Drawer number 0 is passed to OpenCashDrawer as given.
                    return RunFiscalOperation(() => { _printer.OpenCashDrawer(0); });
                }
            });
        }
        /// <summary>
        /// Получение суммы в денежном ящике.
        /// </summary>
        /// <returns></returns>
        public Task<FiscalResult<decimal>> GetMoneyBoxSumm()
        {
            // Reads cash register 241 and converts its Value from device units back to decimal
            // with ToMoney.
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return RunFiscalOperation(() =>
                    {
                        var cash = _printer.ReadCashRegister(241);
                        return ToMoney(cash.Value);
                    });
                }
            });
        }

        /// <summary>
        /// Получение состояния ККМ.
        /// </summary>
        /// <returns></returns>
        public Task<FiscalResult<Fiscal.Data.Status>> GetStatus()
        {
            // GetStatusSync takes _locker itself, so no extra lock is needed around this task.
            return Task.Factory.StartNew(GetStatusSync);
        }

        /// <summary>
        /// Тестирование подключения к ККМ.
        /// </summary>
        /// <returns></returns>
        public Task<FiscalResult> TestConnection()
        {
            // Reconnection test that turns DeviceEnabled off and on again. A device error on
            // either step goes through the normal reconnect-and-retry path.
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return RunFiscalOperation(() =>
                    {
                        _printer.DeviceEnabled = false;
                        _printer.DeviceEnabled = true;
                    });
                }
            });
        }

        /// <summary>
        /// Returns Ok at once without sending anything to the device.
        /// </summary>
        public Task<FiscalResult> CancelCheck()
        {
            return Task.FromResult(FiscalResult.Ok());
        }

        /// <summary>
        /// The Wi-Fi, OFD and cutting members from here down return fixed Ok values or empty arrays
        /// and never reach the device.
        /// </summary>
        public Task<FiscalResult<string[]>> GetWifiModes()
        {
            return Task.FromResult(FiscalResult.Ok(new string[] {}));
        }

        public Task<FiscalResult<string[]>> GetWifiChannelNumbers()
        {
            return Task.FromResult(FiscalResult.Ok(new string[] { }));
        }

        public Task<FiscalResult<string[]>> GetWifiCryptTypes()
        {
            return Task.FromResult(FiscalResult.Ok(new string[] { }));
        }

        public Task<FiscalResult<string[]>> GetOfdChannels()
        {
            return Task.FromResult(FiscalResult.Ok(new string[] { }));
        }

        public Task<FiscalResult<string>> GetWifiNetworkName()
        {
            return Task.FromResult(FiscalResult.Ok(string.Empty));
        }

        public Task<FiscalResult<string>> GetWifiNetworkPassword()
        {
            return Task.FromResult(FiscalResult.Ok(string.Empty));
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
        /// Returns the current time at the moment of the call rather than a value read from the
        /// device.
        /// </summary>
        public Task<FiscalResult<DateTime>> GetOfdFirstUnsentDate()
        {
            return Task.FromResult(FiscalResult.Ok(DateTime.Now));
        }

        public Task<FiscalResult<DateTime>> GetFnExpirationDate()
        {
            // Reports a date one month after the moment of the call.
            return Task.FromResult(FiscalResult.Ok(DateTime.Now.AddMonths(1)));
        }

        public Task<FiscalResult<DateTime>> GetShiftExpiredTime()
        {
            // Reports a time 24 hours before the moment of the call.
            return Task.FromResult(FiscalResult.Ok(DateTime.Now.AddHours(-24)));
        }

        /// <summary>
        /// The slip text goes to PrintText in normal font without centering or line splitting here.
        /// </summary>
        public Task<FiscalResult> PrintPaymentSlip(string check)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    return RunFiscalOperation(() => { _printer.PrintText(check, FontNumber.NormalFont); });
                }
            });
        }

        /// <summary>
        /// Печать левой строки чека коррекции.
        /// </summary>
        /// <returns></returns>
        public Task<FiscalResult> PrintLeftString(string @string)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // Prints the string as it is; left or right placement is not applied in this
                    // method.
                    return RunFiscalOperation(() => { _printer.PrintText(@string, FontNumber.NormalFont); });
                }
            });
        }

        /// <summary>
        /// Печать правой строки чека коррекции.
        /// </summary>
        /// <returns></returns>
        public Task<FiscalResult> PrintRightString(string @string)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locker)
                {
                    // Identical to PrintLeftString; both send the string unchanged in normal font.
                    return RunFiscalOperation(() => { _printer.PrintText(@string, FontNumber.NormalFont); });
                }
            });

        }

        /// <summary>
        /// The Atol10 members below pass straight through to NullFiscalService and return its tasks
        /// unchanged.
        /// </summary>
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Models()
        {
            return _nullFiscalService.GetAtol10Models();
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10BaudRates()
        {
            return _nullFiscalService.GetAtol10BaudRates();
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Ports()
        {
            return _nullFiscalService.GetAtol10Ports();
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10OfdChannels()
        {
            return _nullFiscalService.GetAtol10OfdChannels();
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Bits()
        {
            return _nullFiscalService.GetAtol10Bits();
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10StopBits()
        {
            return _nullFiscalService.GetAtol10StopBits();
        }

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Parities()
        {
            return _nullFiscalService.GetAtol10Parities();
        }

        /// <summary>
        /// Fiscal registration, correction and archive closing are also handed to NullFiscalService
        /// without touching the device.
        /// </summary>
        public Task<FiscalResult> FiscalModeRegister(FiscalRegistrationData fiscalRegistrationData)
        {
            return _nullFiscalService.FiscalModeRegister(fiscalRegistrationData);
        }

        public Task<FiscalResult> FiscalModeCorrectRegistration(FiscalRegistrationData fiscalRegistrationData)
        {
            return _nullFiscalService.FiscalModeCorrectRegistration(fiscalRegistrationData);
        }

        public Task<FiscalResult> FiscalModeCloseArchive()
        {
            return _nullFiscalService.FiscalModeCloseArchive();
        }

        public Task<FiscalResult> CorrectionReceipt(ReceiptCorrectionData receiptCorrectionData, bool needPrint)
        {
            return _nullFiscalService.CorrectionReceipt(receiptCorrectionData, needPrint);
        }

        #endregion
        #region Реализация <see cref="IDisposable"/> 

        /// <summary>
        /// Освобождение неуправляемых ресурсов
        /// </summary>
        public void Dispose()
        {
            // Held so Dispose cannot close the device while an operation is running on it.
            lock (_locker)
            {
                // Unsubscribes the same three handlers the constructor attached.
                _fiscalSettingsRepository.ShtrihConnectSettingsChanged -= FiscalSettingsRepositoryOnShtrihConnectSettingsChanged;
                _fiscalSettingsRepository.PrintDocumentOnOpenSessionChanged -= FiscalSettingsRepositoryOnPrintDocumentOnOpenSessionChanged;
                _fiscalSettingsRepository.ClicheChanged -= FiscalSettingsRepositoryOnClicheChanged;
                // Close ECR if it is not already closed; closing also releases the claim
                if (_printer.State != JposConst.JposSClosed)
                {
                    // Closed only when not already closed, the same guard UpdateConnection uses
                    // before reopening.
                    _printer.Close();
                }
            }
        }
        #endregion
        #endregion
        #region Внутренняя реализация
        /// <summary>
        /// Синхронная операция получения состояния ККМ.
        /// </summary>
        /// <returns></returns>
        private FiscalResult<Fiscal.Data.Status> GetStatusSync()
        {
            // Locks on its own because GetStatus calls it straight from a task; when
            // UpdateScannerConnection calls it, the re-entrant lock is already held.
            lock (_locker)
            {
                return RunFiscalOperation(() =>
                {
                    // Status carries only whether the fiscal day is open, read from DayOpened.
                    return new Fiscal.Data.Status(_printer.DayOpened);

                });
            }
        }

        /// <summary>
        /// Scales by 10 to the power of AmountDecimalPlaces. For example, 12.34 with 2 places gives
        /// 1234. Convert.ToInt64 rounds any remaining fraction to the nearest whole value, with
        /// ties going to the even one, so 12.345 becomes 1234.
        /// </summary>
        private long ToJposMoney(decimal money)
        {
            return Convert.ToInt64(money * Convert.ToDecimal(Math.Pow(10, _printer.AmountDecimalPlaces)));
        }

        private decimal ToMoney(long jposMoney)
        {
            // Reverse of ToJposMoney: 1234 with 2 places gives 12.34. It is computed in decimal,
            // so no binary rounding is added after the power is taken.
            return Convert.ToDecimal(jposMoney) / Convert.ToDecimal(Math.Pow(10, _printer.AmountDecimalPlaces));
        }

        /// <summary>
        /// Amount discounts use the same scaling as money.
        /// </summary>
        private long ToJposDiscount(decimal discount)
        {
            return ToJposMoney(discount);
        }

        /// <summary>
        /// Scales exactly like an amount discount; there is no percent-specific conversion.
        /// </summary>
        private long ToJposPercentDiscount(decimal discount)
        {
            return ToJposMoney(discount);
        }

        private int ToJposAmount(decimal amount)
        {
            // Uses QuantityDecimalPlaces and converts to int, so 2.25 with 3 places becomes 2250.
            return Convert.ToInt32(amount * Convert.ToDecimal(Math.Pow(10, _printer.QuantityDecimalPlaces)));
        }

        public string GetDefaultAtolConnectSettings()
        {
            // Returns null for this service rather than an empty string.
            return null;
        }

        /// <summary>
        /// Centers cliche text when AlignCenter is set, and otherwise returns it unchanged. For
        /// extended characters the given line length is halved first, so 32 with extendChars
        /// centers within 16.
        /// </summary>
        private static string GetInternalString(string @string, bool alignCenter, bool extendChars, int lineLength)
        {
            if (alignCenter)
            {
                return @string.CenterLine(lineLength / (extendChars ? 2 : 1));
            }
            else
            {
                return @string;
            }
        }
        #endregion
    }
}
