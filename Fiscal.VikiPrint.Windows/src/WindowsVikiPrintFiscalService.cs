/*
 * Implements the VikiPrintFiscalService operations for Windows by forwarding each one to a
 * PiritLibDriver native call and turning the native status code into a FiscalResult through
 * VikiPrintResult and ToFiscalResult. The department number and document number fields are shared
 * by every document opened and every position added. Queries that return data create a fresh
 * MData, let the library fill it, and check errCode before decoding bytes from data.data.
 * Exceptions thrown while decoding are reported as OtherError. The shift-open check runs the
 * native status call on the thread pool with a timeout, and the other calls block until the
 * library returns.
 */
using System;
using System.Linq;
using Fiscal.Data;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Fiscal.VikiPrint.Windows
{
    public sealed class WindowsVikiPrintFiscalService : VikiPrintFiscalService
    {

        /// <summary>
        /// Passed as docNumber to every libOpenDocument call; nothing in this class changes it.
        /// </summary>
        private Int32 _docNumber = 1;
        /// <summary>
        /// Department number used by both OpenCheck and AddPositionToCheck, so documents and their
        /// positions always carry the same department.
        /// </summary>
        private byte _numDepart = 1;
        private String _cashierName = "Кассир";

        public WindowsVikiPrintFiscalService(IFiscalSettingsRepository fiscalSettingsRepository) : base(fiscalSettingsRepository)
        {
        }

        protected override FiscalResult StartDevice() => PiritLibDriver.commandStart().VikiPrintResult().ToFiscalResult();

        /// <summary>
        /// Reconnects by closing the current port and then opening the one named in settings. If
        /// closing fails, the method returns before openPort runs. Either failure is mapped through
        /// GetVikiPrintResultCode, and the raw error code and description are kept.
        /// </summary>
        protected override FiscalResult SetSettings(VikiPrintSettings settings)
        {

            VikiPrintResult closePortResult = PiritLibDriver.closePort().VikiPrintResult();
            if (!closePortResult.Success)
            {
                return FiscalResult.Fail(closePortResult.ErrorCode.GetVikiPrintResultCode(), closePortResult.ErrorCode, closePortResult.Description);
            }

            VikiPrintResult openPortResult = PiritLibDriver.openPort(settings.ComPortName, settings.ComPortSpeed).VikiPrintResult();
            if (!openPortResult.Success)
            {
                return FiscalResult.Fail(openPortResult.ErrorCode.GetVikiPrintResultCode(), openPortResult.ErrorCode, openPortResult.Description);
            }

            // On success the openPort result itself is wrapped, rather than a bare Ok.
            return FiscalResult.Ok(openPortResult);
        }

        /// <summary>
        /// Text sent to the device goes through ConvertTo866 first.
        /// </summary>
        protected override FiscalResult OpenCheck(byte type, string nameCashier) => PiritLibDriver.libOpenDocument(type, _numDepart, ConvertTo866(nameCashier), _docNumber).VikiPrintResult().ToFiscalResult();

        /// <summary>
        /// No per-position coefficient is sent (coefType 0, an empty name and value 0.0), and the
        /// department comes from _numDepart.
        /// </summary>
        protected override FiscalResult AddPositionToCheck(string name, string barcode, double quantity, double price, byte taxNumber, int numPos) => PiritLibDriver.libAddPosition(ConvertTo866(name), ConvertTo866(barcode),
                quantity, price, taxNumber, numPos, _numDepart, 0, "", 0.0).VikiPrintResult().ToFiscalResult();

        protected override FiscalResult AddDiscountToCheck(byte type, string nameDiscount, int sum) => PiritLibDriver.libAddDiscount(type, ConvertTo866(nameDiscount), sum).VikiPrintResult().ToFiscalResult();

        /// <summary>
        /// Every barcode is printed with the same fixed posText, width, height and type values;
        /// only the barcode text varies, and it is passed without ConvertTo866.
        /// </summary>
        protected override FiscalResult PrintBarcode(string barcode) => PiritLibDriver.libPrintBarCode(2, 6, 40, 9, barcode).VikiPrintResult().ToFiscalResult();

        /// <summary>
        /// The payment info string is a fixed label converted to CP866; nothing from the caller
        /// goes into it.
        /// </summary>
        protected override FiscalResult AddPaymentToCheck(byte type, long sum) => PiritLibDriver.libAddPayment(type, sum, ConvertTo866("Внесено")).VikiPrintResult().ToFiscalResult();

        /// <summary>
        /// CashIn and CashOut make the identical call with the same positive sum. The direction is
        /// the document the caller opened first: type 4 for a deposit, type 5 for a withdrawal.
        /// </summary>
        protected override FiscalResult CashIn(long sum) => PiritLibDriver.libCashInOut(string.Empty, sum).VikiPrintResult().ToFiscalResult();

        protected override FiscalResult CashOut(long sum) => PiritLibDriver.libCashInOut(string.Empty, sum).VikiPrintResult().ToFiscalResult();

        protected override FiscalResult AddCustomerEmailOrPhone(string clientData)
        {
            return FiscalResult.Ok();
        }

        /// <summary>
        /// 150 is passed as the pulseDuration argument.
        /// </summary>
        protected override FiscalResult OpenCashDrawer() => PiritLibDriver.libOpenCashDrawer(150).VikiPrintResult().ToFiscalResult();

        protected override FiscalResult<decimal> GetCashDrawerMoneySum()
        {
            VikiPrintData.MData data = new VikiPrintData.MData();
            PiritLibDriver.libGetKKTInfo(ref data, 7);
            VikiPrintResult requestResult = data.errCode.VikiPrintResult();
            if (!requestResult.Success)
            {
                return FiscalResult.Fail<decimal>(requestResult.ErrorCode.GetVikiPrintResultCode(),
                    requestResult.ErrorCode, "Ошибка получения данных от ВИКИ");
            }
            return FiscalResult.Ok(0M);
        }

        protected override FiscalResult CloseCheck()
        {
            VikiPrintData.MData data = new VikiPrintData.MData();
            // The IntPtr return is ignored and the status comes from the errCode the library
            // writes into data; cutPaper is set to 1.
            PiritLibDriver.libCloseDocument(ref data, 1);
            return data.errCode.VikiPrintResult().ToFiscalResult();
        }

        protected override FiscalResult CutCheck() => PiritLibDriver.libCutDocument().VikiPrintResult().ToFiscalResult();

        protected override FiscalResult OpenShift(string cashierName) => PiritLibDriver.libOpenShift(ConvertTo866(cashierName)).VikiPrintResult().ToFiscalResult();

        /// <summary>
        /// Closing a shift is done by printing the Z report, with options set to 0.
        /// </summary>
        protected override FiscalResult CloseShift(string cashierName) => PiritLibDriver.libPrintZReport(ConvertTo866(cashierName), 0).VikiPrintResult().ToFiscalResult();

        protected override FiscalResult PrintXReport(string cashierName) => PiritLibDriver.libPrintXReport(ConvertTo866(cashierName)).VikiPrintResult().ToFiscalResult();

        protected override FiscalResult CancelCheck() => PiritLibDriver.libCancelDocument().VikiPrintResult().ToFiscalResult();

        protected override FiscalResult OfdTest() => PiritLibDriver.libPrintServiceData().VikiPrintResult().ToFiscalResult();

        protected override FiscalResult ClosePort() => PiritLibDriver.closePort().VikiPrintResult().ToFiscalResult();

        protected override FiscalResult SubTotal() => PiritLibDriver.libSubTotal().VikiPrintResult().ToFiscalResult();

        /// <summary>
        /// Reports FFD 1.05 as a constant without querying the device.
        /// </summary>
        protected override FiscalResult<FfdVersion> GetFfdVersion()
        {
            return FiscalResult.Ok(FfdVersion.Ffd1_05);
        }

        /// <summary>
        /// Tries the extended correction first, with every extra sum set to 0. The document number
        /// is passed to it without ConvertTo866.
        /// </summary>
        protected override FiscalResult Correction(ReceiptCorrectionData receiptCorrectionData)
        {
            VikiPrintResult correctionExResult = PiritLibDriver.libDoCheckCorrectionEx(ConvertTo866(receiptCorrectionData.VikiPrint.CashierName),
                receiptCorrectionData.VikiPrint.Cash, receiptCorrectionData.VikiPrint.Cashless, 0, 0, 0, (byte)receiptCorrectionData.VikiPrint.CorrectionType,
                receiptCorrectionData.VikiPrint.CorrectionReasonDocumentDate.ToPLDate(),
                receiptCorrectionData.VikiPrint.CorrectionReasonDocumentNumber, 
                ConvertTo866(receiptCorrectionData.VikiPrint.Name), 0, 0, 0, 0, 0,
                0).VikiPrintResult();

            // Only when the extended call fails is the basic libDoCheckCorrection issued, with the
            // same cashier, cash, cashless and correction type, and its result replaces the first
            // one.
            if (!correctionExResult.Success)
            {
                return PiritLibDriver.libDoCheckCorrection(ConvertTo866(receiptCorrectionData.VikiPrint.CashierName),
                    receiptCorrectionData.VikiPrint.Cash, receiptCorrectionData.VikiPrint.Cashless, (byte)receiptCorrectionData.VikiPrint.CorrectionType)
                .VikiPrintResult()
                .ToFiscalResult();
            }

            return correctionExResult.ToFiscalResult();
        }
        protected override FiscalResult RegisterCashier(string name, string inn)
        {
            _cashierName = ConvertTo866(name);
            return FiscalResult.Ok();
        }

        protected override FiscalResult PutClicheToDevice(Data.Cliche cliche)
        {
            return FiscalResult.Fail(ResultCode.OtherError, -1, "Не поддерживается");
        }

        /// <summary>
        /// The ToPLDate and ToPLTime extensions split the DateTime into the two structs the native
        /// call takes.
        /// </summary>
        protected override FiscalResult SetDateTime(DateTime dateTime)
        {
            return PiritLibDriver.libSetPiritDateTime(dateTime.ToPLDate(),
                dateTime.ToPLTime()).VikiPrintResult().ToFiscalResult();
        }

        protected override FiscalResult PrintString(string str)
        {
            return PiritLibDriver.libPrintString(ConvertTo866(str), null).VikiPrintResult().ToFiscalResult();
        }

        /// <summary>
        /// Reads the device status flags under a timeout and reports the shift as open when the
        /// current-flags word equals 12 or 4; any other value gives a successful false.
        /// </summary>
        protected override async Task<FiscalResult<Boolean>> GetShiftOpened()
        {
            // The lambda captures these locals, so the task writes them through its out arguments,
            // and they are read only after the task is confirmed complete.
            int fatalStatus = 0;
            int currentFlagsStatus = 0;
            int documentStatus = 0;
            // Task.Factory.Run is the Nito.AsyncEx TaskFactory extension. The native
            // call runs on the pool so a hung port cannot block the caller past the timeout.
            var taskForStatus = Task.Factory.Run(() => PiritLibDriver.getStatusFlags(out fatalStatus, out currentFlagsStatus, out documentStatus));

            // Waits for whichever finishes first, the status call or the VIKI_GET_STATUS_TIMEOUT
            // delay; after a timeout the native call keeps running in the background.
            await Task.WhenAny(taskForStatus, Task.Delay(VikiPrintData.VIKI_GET_STATUS_TIMEOUT)).ConfigureAwait(false);

            // A timeout, a cancellation or an exception gives the same no-connection failure, code
            // -228, as a nonzero native return below.
            if (!taskForStatus.IsCompleted || taskForStatus.IsCanceled || taskForStatus.IsFaulted)
            {
                return FiscalResult.Fail<bool>(ResultCode.OtherError, -228, VikiPrintData.VIKI_PRINT_NO_CONNECTION, String.Empty);
            }

            if (taskForStatus.Result == 0)
            {
                if (currentFlagsStatus == 12)
                {
                    return FiscalResult.Ok(true);
                }
                if (currentFlagsStatus == 4)
                {
                    return FiscalResult.Ok(true);
                }
                else
                {
                    return FiscalResult.Ok(false);
                }
            }
            else
            {
                return FiscalResult.Fail<bool>(ResultCode.OtherError, -228, VikiPrintData.VIKI_PRINT_NO_CONNECTION, String.Empty);
            }
        }
        #region Светофор
        /// <summary>
        /// Makes the same status query as GetShiftOpened, but synchronously and without a timeout;
        /// a current-flags value of 12, which GetShiftOpened also counts as open, is reported here
        /// as true.
        /// </summary>
        protected override FiscalResult<Boolean> GetShiftExpired()
        {
            int fatalStatus = 0;
            int currentFlagsStatus = 0;
            int documentStatus = 0;
            var result = PiritLibDriver.getStatusFlags(out fatalStatus, out currentFlagsStatus, out documentStatus);
            if (result == 0)
            {
                if (currentFlagsStatus == 12)
                {
                    return FiscalResult.Ok(true);
                }
                return FiscalResult.Ok(false);
            }

            return FiscalResult.Ok(false);
        }

        /// <summary>
        /// Requests KKT info 14 and decodes the first three data elements as day, month and
        /// two-digit year.
        /// </summary>
        protected override FiscalResult<DateTime> GetFnExpirationDateImpl()
        {
            VikiPrintData.MData data = new VikiPrintData.MData();
            PiritLibDriver.libGetKKTInfo(ref data, 14);
            VikiPrintResult requestResult = data.errCode.VikiPrintResult();
            if (!requestResult.Success)
            {
                return FiscalResult.Fail<DateTime>(requestResult.ErrorCode.GetVikiPrintResultCode(),
                    requestResult.ErrorCode, requestResult.Description);
            }
            try
            {
                // Each element becomes an int through Convert.ToInt32; if fewer than three come
                // back, array[2] throws and the catch turns it into an OtherError.
                var array = data.data.Take(3).Select(Convert.ToInt32).ToArray();
                // Adds the current century to the two-digit year: for any year from 2000 to 2099,
                // Year * 0.01 truncates to 20, which gives 2000, so a year element of 27 becomes
                // 2027.
                int centuries = (int)(DateTime.Now.Year * 0.01) * 100;
                // An invalid day or month makes the DateTime constructor throw, and the catch
                // turns that into an OtherError result.
                return FiscalResult.Ok(new DateTime(centuries + array[2], array[1], array[0]));
            }
            catch (Exception)
            {
                return FiscalResult.Fail<DateTime>(ResultCode.OtherError, -1, $"{data.data}");
            }
        }

        /// <summary>
        /// Uses the same ECT request 7 as GetOfdUnsentCountImpl but decodes elements 3 to 5 as day,
        /// month and two-digit year, with the same century rule as GetFnExpirationDateImpl.
        /// </summary>
        protected override FiscalResult<DateTime> GetOfdFirstUnsentDateImpl()
        {
            VikiPrintData.MData data = new VikiPrintData.MData();
            PiritLibDriver.libGetInfoFromECT(ref data, 7, 0, 0);
            VikiPrintResult requestResult = data.errCode.VikiPrintResult();
            if (!requestResult.Success)
            {
                return FiscalResult.Fail<DateTime>(requestResult.ErrorCode.GetVikiPrintResultCode(),
                    requestResult.ErrorCode, requestResult.Description);
            }
            try
            {
                // Skip(3).Take(3) selects elements 3, 4 and 5; if the reply is shorter, the array
                // holds fewer than three values and the indexing below throws into the catch.
                var array = data.data.Skip(3).Take(3).Select(Convert.ToInt32).ToArray();
                int centuries = (int)(DateTime.Now.Year * 0.01) * 100;
                return FiscalResult.Ok(new DateTime(centuries + array[2], array[1], array[0]));
            }
            catch (Exception)
            {
                return FiscalResult.Fail<DateTime>(ResultCode.OtherError, -1, $"{data.data}");
            }
        }

        protected override FiscalResult<DateTime> GetShiftExpirationDate()
        {
            return FiscalResult.Ok(DateTime.Now);
        }

        /// <summary>
        /// Reads a 32-bit count from the reply to ECT request 7, so it makes the same native round
        /// trip as GetOfdFirstUnsentDateImpl.
        /// </summary>
        protected override FiscalResult<int> GetOfdUnsentCountImpl()
        {
            VikiPrintData.MData data = new VikiPrintData.MData();
            PiritLibDriver.libGetInfoFromECT(ref data, 7, 0, 0);
            VikiPrintResult requestResult = data.errCode.VikiPrintResult();
            if (!requestResult.Success)
            {
                return FiscalResult.Fail<int>(requestResult.ErrorCode.GetVikiPrintResultCode(),
                    requestResult.ErrorCode, requestResult.Description);
            }
            try
            {
                // This skips 2 bytes and then reads 4 bytes as a little-endian Int32. If fewer
                // than 4 bytes remain, for example when dataLength is below 4, BitConverter throws
                // and the catch reports an OtherError.
                return FiscalResult.Ok(BitConverter.ToInt32(data.data.Skip(2).Take(data.dataLength).ToArray(), 0));
            }
            catch (Exception)
            {
                return FiscalResult.Fail<int>(ResultCode.OtherError, -1, $"{data.data}");
            }
        }
        #endregion
    }
}
