/*
 * Drives a fiscal device through one native driver object on Windows, filling in the operations of
 * Atol10FiscalService. Nearly every method follows the same steps: set numbered parameters on
 * _fptr, call one driver method, compare its return code with LIBFPTR_OK, and on failure wrap the
 * driver's error code and text through GetResultCode. The state shared across calls is the driver
 * object itself, the FFD version in _ffdVersion that decides which tags a receipt gets, and the
 * printer line width that PutClicheToDevice stores. Correction shows the order a receipt takes:
 * operator login, openReceipt, AddPositionToCheck, AddPaymentToCheck, then CloseCheck.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Atol.Drivers10.Fptr;
using Fiscal.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Fiscal.Atol10.Data;
using Newtonsoft.Json.Converters;
using System.Runtime.InteropServices;
using System.Linq;
using CorrectionType = Fiscal.Data.CorrectionType;

namespace Fiscal.Atol10.Windows
{
    public sealed class WindowsAtol10FiscalService : Atol10FiscalService
    {
        #region Concrete members

        /// <summary>
        /// Every method sets its parameters on this one object and then calls the driver method
        /// that reads them. The set-then-call steps of a method therefore depend on nothing else
        /// using the object in between.
        /// </summary>
        private readonly Fptr _fptr;
        private readonly IFiscalSettingsRepository _fiscalSettingsRepository;
        /// <summary>
        /// Characters per printed line. It stays zero until PutClicheToDevice reads it from the
        /// device, and SeparatorString and the centring in GetInternalFormatString depend on it.
        /// </summary>
        private int _charLineLength;
        /// <summary>
        /// Repeats _separatorSymbol to fill one printed line, so a line width of 32 gives 32 dash
        /// characters.
        /// </summary>
        private string SeparatorString => new string(_separatorSymbol, _charLineLength);
        /// <summary>
        /// Always false, so the INN checks in OpenCheck, Correction and RegisterCashier never pass
        /// an INN to the driver.
        /// </summary>
        private bool _printCashierInn => false;
        private char _separatorSymbol = '—';

        [DllImport("kernel32.dll")]
        private static extern bool LoadLibraryA(string lpLibFileName);

        public WindowsAtol10FiscalService(IFiscalSettingsRepository fiscalSettingsRepository, IComPortsService comPortsService) : base(fiscalSettingsRepository, comPortsService)
        {
            // Loads the native driver library from a path relative to the working directory before
            // the Fptr wrapper is created. The bool result is not checked.
            LoadLibraryA(@"Atol10DriverLibs/fptr10.dll");
            _fptr = new Fptr();
            _fiscalSettingsRepository = fiscalSettingsRepository;
        }

        #endregion

        protected override FiscalResult<TResult> ProcessJson<TResult>(object json)
        {
            // Null properties are dropped, property names are camel-cased and enums are written by
            // name. An object with TaxType set to an enum member Vat10 and a null Comment becomes
            // {"taxType":"Vat10"}.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Converters = new List<JsonConverter> { new StringEnumConverter() }
            };
            var str = JsonConvert.SerializeObject(json, settings);
            // The same parameter number carries the request in and, after processJson, the reply
            // out.
            _fptr.setParam(65645, str);
            var fpResult = _fptr.processJson();
            var result = _fptr.getParamString(65645);
            if (fpResult != FptrConstants.LIBFPTR_OK)
            {
                return FiscalResult.Fail<TResult>(GetResultCode(_fptr.errorCode()), _fptr.errorCode(), _fptr.errorDescription());
            }
            // When TResult is object the reply is never parsed and default(TResult), which is
            // null, is returned. Any other type is deserialized from the reply string.
            return FiscalResult.Ok(typeof(TResult) == typeof(object) ? default(TResult) : JsonConvert.DeserializeObject<TResult>(result));
        }

        protected override string GetSettings() => _fptr.getSettings();

        /// <summary>
        /// utilMapping looks up the mapping whose name is set in parameter 65652 and leaves a JSON
        /// array in 65653, which is parsed into elements. The return code of utilMapping is not
        /// compared. Any exception in these steps becomes a Fail built from the driver's last error
        /// code and text. The next five methods repeat this shape with other mapping names.
        /// </summary>
        protected override FiscalResult<Atol10SettingsElement[]> GetAtolModels()
        {
            try
            {
                _fptr.setParam(65652, "Model");
                _fptr.utilMapping();
                return FiscalResult.Ok(JsonConvert.DeserializeObject<Atol10SettingsElement[]>(_fptr.getParamString(65653)));
            }
            catch (Exception)
            {
                return FiscalResult.Fail<Atol10SettingsElement[]>(
                    GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription());
            }
        }

        /// <summary>
        /// Same lookup as GetAtolModels, for the "BaudRate" mapping.
        /// </summary>
        protected override FiscalResult<Atol10SettingsElement[]> GetAtolBaudRates()
        {
            try
            {
                _fptr.setParam(65652, "BaudRate");
                _fptr.utilMapping();
                return FiscalResult.Ok(JsonConvert.DeserializeObject<Atol10SettingsElement[]>(_fptr.getParamString(65653)));
            }
            catch (Exception)
            {
                return FiscalResult.Fail<Atol10SettingsElement[]>(
                    GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription());
            }
        }

        /// <summary>
        /// Same lookup as GetAtolModels, for the "Port" mapping.
        /// </summary>
        protected override FiscalResult<Atol10SettingsElement[]> GetAtolPorts()
        {
            try
            {
                _fptr.setParam(65652, "Port");
                _fptr.utilMapping();
                return FiscalResult.Ok(JsonConvert.DeserializeObject<Atol10SettingsElement[]>(_fptr.getParamString(65653)));
            }
            catch (Exception)
            {
                return FiscalResult.Fail<Atol10SettingsElement[]>(
                    GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription());
            }
        }

        /// <summary>
        /// Same lookup as GetAtolModels, for the "OfdChannel" mapping.
        /// </summary>
        protected override FiscalResult<Atol10SettingsElement[]> GetAtolOfdChannels()
        {
            try
            {
                _fptr.setParam(65652, "OfdChannel");
                _fptr.utilMapping();
                return FiscalResult.Ok(JsonConvert.DeserializeObject<Atol10SettingsElement[]>(_fptr.getParamString(65653)));
            }
            catch (Exception)
            {
                return FiscalResult.Fail<Atol10SettingsElement[]>(
                    GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription());
            }
        }

        /// <summary>
        /// Same lookup as GetAtolModels, for the "Bits" mapping.
        /// </summary>
        protected override FiscalResult<Atol10SettingsElement[]> GetAtolBits()
        {
            try
            {
                _fptr.setParam(65652, "Bits");
                _fptr.utilMapping();
                return FiscalResult.Ok(JsonConvert.DeserializeObject<Atol10SettingsElement[]>(_fptr.getParamString(65653)));
            }
            catch (Exception)
            {
                return FiscalResult.Fail<Atol10SettingsElement[]>(
                    GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription());
            }
        }

        /// <summary>
        /// Same lookup as GetAtolModels, for the "StopBits" mapping.
        /// </summary>
        protected override FiscalResult<Atol10SettingsElement[]> GetAtolStopBits()
        {
            try
            {
                _fptr.setParam(65652, "StopBits");
                _fptr.utilMapping();
                return FiscalResult.Ok(JsonConvert.DeserializeObject<Atol10SettingsElement[]>(_fptr.getParamString(65653)));
            }
            catch (Exception)
            {
                return FiscalResult.Fail<Atol10SettingsElement[]>(
                    GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription());
            }
        }

        /// <summary>
        /// Same lookup as GetAtolModels, for the "Parity" mapping.
        /// </summary>
        protected override FiscalResult<Atol10SettingsElement[]> GetAtolParities()
        {
            try
            {
                _fptr.setParam(65652, "Parity");
                _fptr.utilMapping();
                return FiscalResult.Ok(JsonConvert.DeserializeObject<Atol10SettingsElement[]>(_fptr.getParamString(65653)));
            }
            catch (Exception)
            {
                return FiscalResult.Fail<Atol10SettingsElement[]>(
                    GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription());
            }
        }

        /// <summary>
        /// true calls open and false calls close. On success the driver's raw return value is
        /// carried in the Ok result.
        /// </summary>
        protected override FiscalResult EnableDevice(bool enable)
        {
            var fpResult = enable ? _fptr.open() : _fptr.close();
            return fpResult != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription())
                : FiscalResult.Ok(fpResult);
        }

        /// <summary>
        /// Hands the settings string to the driver unchanged. The driver's return value rides in
        /// the Ok result.
        /// </summary>
        protected override FiscalResult SetSettings(string settings)
        {
            var fpResult = _fptr.setSettings(settings);
            return fpResult != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription())
                : FiscalResult.Ok(fpResult);
        }

        protected override FiscalResult OpenCheck(string cashierName, string cashierInn, string tradePoint, Atol10CheckType checkType, bool needPrint)
        {
            // Runs before _ffdVersion is read below. AddPositionToCheck and AddPaymentToCheck
            // later read _ffdVersion without calling this themselves.
            UpdateFfdVersion();

            // For any FFD version except 1.00, the cashier details are set and operatorLogin runs
            // before the receipt opens. A login failure returns before openReceipt. Under 1.00 the
            // whole block is skipped.
            if (_ffdVersion != FfdVersion.Ffd1_00)
            {
                if (!string.IsNullOrWhiteSpace(cashierName))
                    _fptr.setParam(1021, cashierName);

                if (!string.IsNullOrWhiteSpace(cashierInn) && _printCashierInn)
                    _fptr.setParam(1203, cashierInn);

                if (!string.IsNullOrWhiteSpace(tradePoint))
                    _fptr.setParam(1187, tradePoint);

                var result = _fptr.operatorLogin();
                if (result != FptrConstants.LIBFPTR_OK)
                    return FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                        _fptr.errorDescription());

                // Under FFD 1.2, marking-code validation is cancelled and its result cleared
                // before a new receipt. This way the begin, poll and accept steps in
                // AddPositionToCheck start fresh. Exceptions from these two calls are swallowed so
                // they cannot stop the receipt from opening.
                try
                {
                    if (_ffdVersion == FfdVersion.Ffd1_2)
                    {
                        _fptr.cancelMarkingCodeValidation();
                        _fptr.clearMarkingCodeValidationResult();
                    }
                }
                catch (Exception) {}
            }

            // Stays 1 for Sell and for any check type not listed. For example,
            // SellReturnCorrection gives 8. The correction numbers 7 to 10 match those Correction
            // picks for the same kinds.
            var title = 1;
            switch (checkType)
            {
                case Atol10CheckType.SellReturn:
                    title = 2;
                    break;
                case Atol10CheckType.SellCorrection:
                    title = 7;
                    break;
                case Atol10CheckType.SellReturnCorrection:
                    title = 8;
                    break;
                case Atol10CheckType.BuyCorrection:
                    title = 9;
                    break;
                case Atol10CheckType.BuyReturnCorrection:
                    title = 10;
                    break;
            }
            _fptr.setParam(65545, (double)title);

            // The flag is set to the opposite of needPrint in ByRequest mode, so a customer who
            // asks for a printed receipt gets false. OnlyElectronically sends true and Print sends
            // false. Any other mode leaves the flag unset. CloseShift and Correction follow the
            // same pattern.
            switch (_fiscalSettingsRepository.PrintReceiptMode)
            {
                case PrintReceiptMode.OnlyElectronically:
                    _fptr.setParam(65572, true);
                    break;
                case PrintReceiptMode.Print:
                    _fptr.setParam(65572, false);
                    break;
                case PrintReceiptMode.ByRequest:
                    _fptr.setParam(65572, !needPrint);
                    break;
            }

            var fpResult = _fptr.openReceipt();
            return fpResult != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(), _fptr.errorDescription())
                : FiscalResult.Ok(fpResult);
        }

        /// <summary>
        /// Has two phases: an optional marking-code check under FFD 1.2, then the position
        /// parameters and registration. The marking parameters set in phase two carry the result
        /// read in phase one.
        /// </summary>
        protected override FiscalResult AddPositionToCheck(Atol10CheckType checkType, string productName, double pricePerUnit, double amount, TaxNumber tax, double positionPrice, string markingCode, bool discountInsideProductPrice, int productMeasureValue, bool isExcisable)
        {
            uint validationResult = 0;
            // Validation runs only for a non-blank marking code under FFD 1.2. Otherwise
            // validationResult stays 0 and is never sent.
            if (!string.IsNullOrWhiteSpace(markingCode) && _ffdVersion == FfdVersion.Ffd1_2)
            {
                _fptr.setParam(65826, 256u);
                _fptr.setParam(65760,  markingCode);
                // 3 for SellReturn and 1 for every other type. The same choice is made again for
                // registration, so the two values always agree.
                _fptr.setParam(65846, checkType == Atol10CheckType.SellReturn ? 3 : 1);
                _fptr.setParam(65852, 0u);
                _fptr.beginMarkingCodeValidation();
                var validationStart = DateTime.Now;
                int validationTimeoutMs = 10000;
                // Polls the status until the ready flag in 65850 is true or about 10 000 ms have
                // passed, with no pause between polls. The result is read and the code accepted
                // whether or not the flag was ever seen.
                do
                {
                    _fptr.getMarkingCodeValidationStatus();
                    if (_fptr.getParamBool(65850))
                        break;
                }
                while ((DateTime.Now - validationStart).TotalMilliseconds <= validationTimeoutMs);
                validationResult = _fptr.getParamInt(65886);
                _fptr.acceptMarkingCode();
            }
            _fptr.setParam(65631, productName);
            // With the discount outside the price, pricePerUnit 100, amount 2 and positionPrice
            // 180 send price 100, quantity 2 and sum 180. With discountInsideProductPrice true,
            // the price is 180, the quantity 2, and no sum is set.
            _fptr.setParam(65632, discountInsideProductPrice ? positionPrice : pricePerUnit);
            _fptr.setParam(65633, amount);
            if (!discountInsideProductPrice)
                _fptr.setParam(65634, positionPrice);
            int atolTaxNumber;
            // Maps the tax enum to driver numbers. Any value not listed is sent as 0. Correction
            // uses the same table in a different order, so a change here must be made there too.
            switch (tax)
            {
                case TaxNumber.TaxVat10: atolTaxNumber = 2; break;
                case TaxNumber.TaxVat110: atolTaxNumber = 4; break;
                case TaxNumber.TaxVat0: atolTaxNumber = 5; break;
                case TaxNumber.TaxVatNo: atolTaxNumber = 6; break;
                case TaxNumber.TaxVat18: atolTaxNumber = 7; break;
                case TaxNumber.TaxVat118: atolTaxNumber = 8; break;
                case TaxNumber.TaxVat5: atolTaxNumber = 9; break;
                case TaxNumber.TaxVat105: atolTaxNumber = 11; break;
                case TaxNumber.TaxVat7: atolTaxNumber = 10; break;
                case TaxNumber.TaxVat107: atolTaxNumber = 12; break;
                default: atolTaxNumber = 0; break;
            }
            _fptr.setParam(65569, atolTaxNumber);
            if (!string.IsNullOrWhiteSpace(markingCode))
            {
                // Under FFD 1.2 the position gets 31 when excisable and 33 otherwise, plus 1214
                // set to 4, the code again and the validation result from above. Under 1.05 and
                // 1.1 the code is sent as ASCII bytes, where Encoding.ASCII turns non-ASCII
                // characters into '?'. Under 1.00 the code is not sent at all.
                if (_ffdVersion == FfdVersion.Ffd1_2)
                {
                    if (isExcisable)
                        _fptr.setParam(1212, 31u);
                    else
                        _fptr.setParam(1212, 33u);
                    _fptr.setParam(1214, 4u);
                    _fptr.setParam(65760,  markingCode);
                    _fptr.setParam(65846, checkType == Atol10CheckType.SellReturn ? 3 : 1);
                    _fptr.setParam(65886, validationResult);
                    _fptr.setParam(65852, 0u);
                }else if (_ffdVersion == FfdVersion.Ffd1_05 || _ffdVersion == FfdVersion.Ffd1_1)
                {
                    _fptr.setParam(65826, 0u);
                    _fptr.setParam(65760, Encoding.ASCII.GetBytes(markingCode));
                }

            }

            // An excisable item without a marking code gets 30 here. An excisable item with a code
            // gets 31, and only under FFD 1.2.
            if (isExcisable && string.IsNullOrWhiteSpace(markingCode))
            {
                _fptr.setParam(1212, 30u);
            }
            var fpResult = _fptr.registration();
            return fpResult != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(), _fptr.errorDescription())
                : FiscalResult.Ok(fpResult);
        }

        /// <summary>
        /// The line feed after the barcode is issued only when printing succeeded. A failure
        /// returns before it.
        /// </summary>
        protected override FiscalResult PrintBarcode(string barcode)
        {
            _fptr.setParam(65576, barcode);
            _fptr.setParam(65578, true);
            _fptr.setParam(65538, 1u);
            _fptr.setParam(65577, 6u);
            var fpResult = _fptr.printBarcode();
            if (fpResult != FptrConstants.LIBFPTR_OK)
            {
                return FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                        _fptr.errorDescription());
            }
            _fptr.lineFeed();
            return FiscalResult.Ok(fpResult);
        }

        protected override FiscalResult AddPaymentToCheck(PaymentType type, double sum)
        {
            // Driver numbers depend on the FFD version: FFD 1.0 uses 1 for prepayment, 2 for credit
            // and 3 for electronic, and later versions use the driver's documented numbers:
            // electronic 1, prepayment 2, credit 3. Unknown payment types are sent as 4, the same
            // value as other.
            int atolPaymentType;
            switch (type)
            {
                case PaymentType.Cash: atolPaymentType = 0; break;
                case PaymentType.Advance: atolPaymentType = _ffdVersion != FfdVersion.Ffd1_00 ? 2 : 1; break;
                case PaymentType.PayCard: atolPaymentType = _ffdVersion != FfdVersion.Ffd1_00 ? 1 : 3; break;
                case PaymentType.Credit: atolPaymentType = _ffdVersion != FfdVersion.Ffd1_00 ? 3 : 2; break;
                case PaymentType.Other: atolPaymentType = 4; break;
                default: atolPaymentType = 4; break;
            }
            // The sum is passed to the driver as given, with no rounding.
            _fptr.setParam(65564, atolPaymentType);
            _fptr.setParam(65565, sum);
            var fpResult = _fptr.payment();
            return fpResult != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(), _fptr.errorDescription())
                : FiscalResult.Ok(fpResult);
        }

        protected override FiscalResult AddCustomerEmailOrPhone(string clientData)
        {
            // The contact (tag 1008) goes with the driver's next call, which opens or closes the receipt.
            _fptr.setParam(1008, clientData);
            return FiscalResult.Ok();
        }

        protected override FiscalResult CloseCheck()
        {
            // An error code of 81 after closeReceipt counts as success. The method then returns Ok
            // carrying the failing return value. Any other error code gives Fail.
            var result = _fptr.closeReceipt();
            if (result != FptrConstants.LIBFPTR_OK)
            {
                var rawResultCode = _fptr.errorCode();
                if (rawResultCode != 81)
                    return FiscalResult.Fail(GetResultCode(rawResultCode), rawResultCode,
                        _fptr.errorDescription());
            }
            return FiscalResult.Ok(result);
        }

        /// <summary>
        /// Tries up to four ways to finish the paper, each only if the previous one failed: cut,
        /// end a nonfiscal document, begin and end a fresh nonfiscal document, then print the
        /// cliche. Only a failing printCliche produces Fail. The Ok result carries the return value
        /// of the last step tried.
        /// </summary>
        protected override FiscalResult CutCheck()
        {
            _fptr.setParam(65552, 1u);
            var fpResult = _fptr.cut();
            if (fpResult != FptrConstants.LIBFPTR_OK)
            {
                _fptr.setParam(65721, false);
                fpResult = _fptr.endNonfiscalDocument();
                if (fpResult != FptrConstants.LIBFPTR_OK)
                {
                    _fptr.beginNonfiscalDocument();
                    _fptr.setParam(65721, false);
                    fpResult = _fptr.endNonfiscalDocument();
                    if (fpResult != FptrConstants.LIBFPTR_OK)
                    {
                        fpResult = _fptr.printCliche();
                        if (fpResult != FptrConstants.LIBFPTR_OK)
                            return FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                                _fptr.errorDescription());
                    }
                }
            }
            return FiscalResult.Ok(fpResult);
        }

        protected override FiscalResult CloseShift(bool needPrint)
        {
            // Report type 0, with the electronic-only flag set on 65749, a different parameter
            // number from the receipt flag 65572 used by OpenCheck and Correction. Both report and
            // checkDocumentClosed must succeed, and the first failure is returned.
            _fptr.setParam(65546, 0u);
            switch (_fiscalSettingsRepository.PrintReceiptMode)
            {
                case PrintReceiptMode.OnlyElectronically:
                    _fptr.setParam(65749, true);
                    break;
                case PrintReceiptMode.Print:
                    _fptr.setParam(65749, false);
                    break;
                case PrintReceiptMode.ByRequest:
                    _fptr.setParam(65749, !needPrint);
                    break;
            }

            var fpResult = _fptr.report();
            if (fpResult != FptrConstants.LIBFPTR_OK)
                return FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription());

            fpResult = _fptr.checkDocumentClosed();
            return fpResult != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(), _fptr.errorDescription())
                : FiscalResult.Ok(fpResult);
        }

        protected override FiscalResult OfdTest()
        {
            // Report type 6, run without any print-mode flag.
            _fptr.setParam(65546, 6u);
            var fpResult = _fptr.report();
            return fpResult != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(), _fptr.errorDescription())
                : FiscalResult.Ok(fpResult);
        }

        protected override FiscalResult CancelCheck()
        {
            // The driver's raw return value is carried in the Ok result.
            var result = _fptr.cancelReceipt();
            return result != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(), _fptr.errorDescription())
                : FiscalResult.Ok(result);
        }

        protected override FiscalResult<FfdVersion> GetFfdVersion()
        {
            // Query 9 to fnQueryData leaves the version number in 1209, which is mapped below.
            _fptr.setParam(65622, 9u);
            if (_fptr.fnQueryData() != FptrConstants.LIBFPTR_OK)
                return FiscalResult.Fail<FfdVersion>(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription());
            // 100, 105, 110 and 120 map to their versions, so 110 gives Ffd1_1. 0 is taken as
            // 1.05, and any other number as 1.2.
            switch (_fptr.getParamInt(1209))
            {
                case 100: return FiscalResult.Ok(FfdVersion.Ffd1_00);
                case 105: return FiscalResult.Ok(FfdVersion.Ffd1_05);
                case 110: return FiscalResult.Ok(FfdVersion.Ffd1_1);
                case 120: return FiscalResult.Ok(FfdVersion.Ffd1_2);
                case 0: return FiscalResult.Ok(FfdVersion.Ffd1_05);
                default: return FiscalResult.Ok(FfdVersion.Ffd1_2);
            }
        }

        protected override FiscalResult Correction(ReceiptCorrectionData receiptCorrectionData, bool needPrint)
        {
            // Throws when either the data or its Atol part is null, instead of returning a Fail
            // result.
            if (receiptCorrectionData?.Atol == null)
                throw new ArgumentNullException(nameof(receiptCorrectionData));
            UpdateFfdVersion();

            // Same cashier login as OpenCheck, but without the marking-validation cleanup.
            if (_ffdVersion != FfdVersion.Ffd1_00)
            {
                if (!string.IsNullOrWhiteSpace(receiptCorrectionData.Atol.CashierName))
                    _fptr.setParam(1021, receiptCorrectionData.Atol.CashierName);

                if (!string.IsNullOrWhiteSpace(receiptCorrectionData.Atol.CashierInn) && _printCashierInn)
                    _fptr.setParam(1203, receiptCorrectionData.Atol.CashierInn);

                if (!string.IsNullOrWhiteSpace(receiptCorrectionData.Atol.TradePoint))
                    _fptr.setParam(1187, receiptCorrectionData.Atol.TradePoint);

                if (_fptr.operatorLogin() != FptrConstants.LIBFPTR_OK)
                    return FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                        _fptr.errorDescription());
            }

            // The reason, its document date and its document number are set as separate tags.
            // utilFormTlv then packs them, and the packed bytes from 65624 are sent as tag 1174
            // before the receipt opens.
            _fptr.setParam(1177,
                receiptCorrectionData.Atol.CorrectionReason);
            _fptr.setParam(1178,
                receiptCorrectionData.Atol.CorrectionReasonDocumentDate);
            _fptr.setParam(1179,
                receiptCorrectionData.Atol.CorrectionReasonDocumentNumber);

            if (_fptr.utilFormTlv() != FptrConstants.LIBFPTR_OK)
                return FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription());

            var tlv = _fptr.getParamByteArray(65624);
            // For example, ChequeBuyCorrection gives 9. Any type not listed falls back to 7, the
            // same as ChequeSellCorrection, and atolCheckType below falls back the same way.
            var title = receiptCorrectionData.Atol.CorrectionType == CorrectionType.ChequeSellReturnCorrection ? 8 :
            receiptCorrectionData.Atol.CorrectionType == CorrectionType.ChequeSellCorrection ? 7 :
            receiptCorrectionData.Atol.CorrectionType == CorrectionType.ChequeBuyCorrection ? 9 :
            receiptCorrectionData.Atol.CorrectionType == CorrectionType.ChequeBuyReturnCorrection ? 10 : 7;

            _fptr.setParam(65545, title);
            // 1 when CorrectionReasonType differs from its default value, otherwise 0.
            _fptr.setParam(1173, receiptCorrectionData.Atol.CorrectionReasonType != default(CorrectionReasonType) ? 1 : 0);
            _fptr.setParam(1174, tlv);
            switch (_fiscalSettingsRepository.PrintReceiptMode)
            {
                case PrintReceiptMode.OnlyElectronically:
                    _fptr.setParam(65572, true);
                    break;
                case PrintReceiptMode.Print:
                    _fptr.setParam(65572, false);
                    break;
                case PrintReceiptMode.ByRequest:
                    _fptr.setParam(65572, !needPrint);
                    break;
            }

            if (_fptr.openReceipt() != FptrConstants.LIBFPTR_OK)
                return FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription());

            // With PaymentSumm 1000 and OddPart 50 this is 950. That one value is used as the
            // price, the position sum and the payment.
            var fiscalValue = receiptCorrectionData.Atol.Payment.PaymentSumm - receiptCorrectionData.Atol.Payment.OddPart;
            _fptr.setParam(65631, receiptCorrectionData.Atol.Name);
            _fptr.setParam(65632, Convert.ToDouble(fiscalValue));
            _fptr.setParam(65634, Convert.ToDouble(fiscalValue));
            _fptr.setParam(65633, 1u);
            int atolTaxNumber;
            switch (receiptCorrectionData.Atol.TaxNumber)
            {
                case TaxNumber.TaxVatNo: atolTaxNumber = 6; break;
                case TaxNumber.TaxVat0: atolTaxNumber = 5; break;
                case TaxNumber.TaxVat10: atolTaxNumber = 2; break;
                case TaxNumber.TaxVat18: atolTaxNumber = 7; break;
                case TaxNumber.TaxVat110: atolTaxNumber = 4; break;
                case TaxNumber.TaxVat118: atolTaxNumber = 8; break;
                case TaxNumber.TaxVat5: atolTaxNumber = 9; break;
                case TaxNumber.TaxVat105: atolTaxNumber = 11; break;
                case TaxNumber.TaxVat7: atolTaxNumber = 10; break;
                case TaxNumber.TaxVat107: atolTaxNumber = 12; break;
                default: atolTaxNumber = 0; break;
            }
            _fptr.setParam(65569, atolTaxNumber);
            var atolCheckType =
                receiptCorrectionData.Atol.CorrectionType == CorrectionType.ChequeSellReturnCorrection ? Atol10CheckType.SellReturnCorrection :
                receiptCorrectionData.Atol.CorrectionType == CorrectionType.ChequeSellCorrection ? Atol10CheckType.SellCorrection :
                receiptCorrectionData.Atol.CorrectionType == CorrectionType.ChequeBuyCorrection ? Atol10CheckType.BuyCorrection :
                receiptCorrectionData.Atol.CorrectionType == CorrectionType.ChequeBuyReturnCorrection ? Atol10CheckType.BuyReturnCorrection : Atol10CheckType.SellCorrection;

            // The blank marking code skips both marking branches, so atolCheckType has no effect
            // on this position. With quantity 1 and the discount outside the price, both price and
            // sum are fiscalValue.
            var position = AddPositionToCheck(atolCheckType, "Position", Convert.ToDouble(fiscalValue), 1, receiptCorrectionData.Atol.TaxNumber, Convert.ToDouble(fiscalValue), "", false, 0, false);
            // Each step returns its own failed result at once, and the later steps do not run.
            if (position.Code != ResultCode.Ok) return position;
            var pay = AddPaymentToCheck(receiptCorrectionData.Atol.Payment.PaymentType, Convert.ToDouble(fiscalValue));
            if (pay.Code != ResultCode.Ok) return pay;
            var check = CloseCheck();
            return check.Code != ResultCode.Ok ? check : FiscalResult.Ok();
        }

        protected override FiscalResult RegisterCashier(string name, string inn)
        {
            // A blank name returns Ok without contacting the device.
            if (string.IsNullOrWhiteSpace(name))
                return FiscalResult.Ok();

            _fptr.setParam(1021, name);

            if (!string.IsNullOrWhiteSpace(inn) && _printCashierInn)
                _fptr.setParam(1203, inn);

            var fiscalResult = _fptr.operatorLogin();
            return fiscalResult != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(), _fptr.errorDescription())
                : FiscalResult.Ok(fiscalResult);
        }

        protected override FiscalResult PutClicheToDevice(Cliche cliche)
        {
            if (cliche == null)
                throw new ArgumentNullException(nameof(cliche));

            // Query 0 fills 65601 with the printer's line width, which is stored for
            // SeparatorString and for centring. If it is 0 or less, GetInternalFormatString throws
            // in the loop below.
            _fptr.setParam(65587, 0u);
            _fptr.queryData();
            _charLineLength = (int)_fptr.getParamInt(65601);

            // An empty line is put before the header lines and a separator line after the footer
            // lines. For example, 3 footer and 4 header lines become 4 and 5.
            cliche = new Cliche((new[] { new FiscalFormatedString(string.Empty, false, false) }).Concat(cliche.HeaderLines).ToArray(),
                cliche.FooterLines.Concat(new[] { new FiscalFormatedString(SeparatorString, false, false) }).ToArray());

            int settingNum = 184;


            // Footer lines are written first, then header lines, into device settings numbered
            // upward from 184. The loop stops after setting 203, so at most 20 lines are written,
            // and any beyond that are dropped silently. The 9 lines in the example above fill
            // settings 184 to 192.
            foreach (var line in cliche.FooterLines.Concat(cliche.HeaderLines))
            {
                var internalLine = GetInternalFormatString(line, _charLineLength);
                _fptr.setParam(65650, settingNum);
                _fptr.setParam(65651, internalLine);
                if (_fptr.writeDeviceSetting() != FptrConstants.LIBFPTR_OK)
                    return FiscalResult.Fail<string[]>(
                        GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                        _fptr.errorDescription());
                settingNum++;
                if (settingNum > 203)
                    break;
            }
            return FiscalResult.Ok();
        }

        /// <summary>
        /// Builds the text for one cliche line. It first spreads characters for ExtendChars, then
        /// centres the line to the printer width when AlignCenter is set.
        /// </summary>
        public static string GetInternalFormatString(FiscalFormatedString @this, int printerCharLineLength)
        {
            // Puts a tab before each non-space character, so "AB C" becomes "\tA\tB \tC". When
            // isExtendedChars is false the string is returned unchanged.
            string GetExtendedCharString(string @string, bool isExtendedChars)
            {
                if (!isExtendedChars) return @string;
                var sb = new StringBuilder();
                foreach (var c in @string)
                {
                    if (c != ' ') sb.Append('\t');
                    sb.Append(c);
                }
                return sb.ToString();
            }

            // The width is checked even when the line is not centred, so a width of zero throws
            // for every line.
            if (printerCharLineLength <= 0)
                throw new ArgumentOutOfRangeException(nameof(printerCharLineLength));
            var str = GetExtendedCharString(@this.String, @this.ExtendChars);
            return !@this.AlignCenter ? str : str.CenterLine(printerCharLineLength);
        }

        protected override FiscalResult SetDateTime(DateTime date)
        {
            // The date is passed in 65590 and written with writeDateTime.
            _fptr.setParam(65590, date);
            return _fptr.writeDateTime() != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail<string[]>(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription())
                : FiscalResult.Ok();
        }

        protected override FiscalResult PrintString(string str, CheckElementAlignment alignment)
        {
            _fptr.setParam(65536, str);
            _fptr.setParam(65537, 2u);
            // right maps to 2, center to 1, and any other alignment to 0.
            _fptr.setParam(65538, alignment == CheckElementAlignment.right
                ? 2
                : alignment == CheckElementAlignment.center
                    ? 1
                    : 0);
            return _fptr.printText() != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail<string[]>(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription())
                : FiscalResult.Ok();
        }

        protected override FiscalResult<string[]> GetValueMapping(int valuePurpose)
        {
            // Reads the device setting whose number is valuePurpose and splits its text on ';', so
            // "a;b;c" gives three entries and a text without ';' gives one.
            _fptr.setParam(65650, valuePurpose);
            if (_fptr.readDeviceSetting() != FptrConstants.LIBFPTR_OK)
                return FiscalResult.Fail<string[]>(
                    GetResultCode(_fptr.errorCode()), _fptr.errorCode(), _fptr.errorDescription());
            return FiscalResult.Ok(_fptr.getParamString(65651).Split(';'));
        }

        protected override FiscalResult<bool> GetShiftOpened()
        {
            // Query 14 puts the shift state in 65592. Any nonzero state counts as opened, so a
            // state of 2 reads as both opened and expired.
            _fptr.setParam(65587, 14u);
            return _fptr.queryData() != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail<bool>(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription())
                : FiscalResult.Ok(_fptr.getParamInt(65592) != 0u);
        }

        protected override FiscalResult<bool> GetShiftExpired()
        {
            // Same query as GetShiftOpened, but only state 2 counts as expired.
            _fptr.setParam(65587, 14u);
            return _fptr.queryData() != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail<bool>(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription())
                : FiscalResult.Ok(_fptr.getParamInt(65592) == 2u);
        }

        protected override FiscalResult<DateTime> GetFnExpirationDateImpl()
        {
            // Query 8 to fnQueryData returns the date in 65590.
            _fptr.setParam(65622, 8u);
            return _fptr.fnQueryData() != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail<DateTime>(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription())
                : FiscalResult.Ok(_fptr.getParamDateTime(65590));
        }

        protected override FiscalResult<DateTime> GetOfdFirstUnsentDateImpl()
        {
            // Query 1 to fnQueryData returns the date in 65590. GetOfdUnsentCountImpl runs the
            // same query and reads the count from 65625.
            _fptr.setParam(65622, 1u);
            return _fptr.fnQueryData() != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail<DateTime>(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription())
                : FiscalResult.Ok(_fptr.getParamDateTime(65590));
        }

        protected override FiscalResult<int> GetOfdUnsentCountImpl()
        {
            _fptr.setParam(65622, 1u);
            return _fptr.fnQueryData() != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail<int>(GetResultCode(_fptr.errorCode()), _fptr.errorCode(),
                    _fptr.errorDescription())
                : FiscalResult.Ok((int)_fptr.getParamInt(65625));
        }

        protected override FiscalResult EnableOfdEot()
        {
            // The driver's raw return value is carried in the Ok result.
            var fpResult = _fptr.enableOfdChannel();
            return fpResult != FptrConstants.LIBFPTR_OK
                ? FiscalResult.Fail(GetResultCode(_fptr.errorCode()), _fptr.errorCode(), _fptr.errorDescription())
                : FiscalResult.Ok(fpResult);
        }

        /// <summary>
        /// Codes 68 and -3822 both mean the shift has expired. Every other nonzero code is
        /// reported as a general device error.
        /// </summary>
        private ResultCode GetResultCode(int rawResultCode)
        {
            switch (rawResultCode)
            {
                case 68:
                case -3822:
                    return ResultCode.OverSessionError;
                case FptrConstants.LIBFPTR_OK:
                    return ResultCode.Ok;
                default:
                    return ResultCode.OtherError;
            }
        }
    }
}
