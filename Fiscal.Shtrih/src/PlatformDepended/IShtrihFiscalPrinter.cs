/*
 * Describes a fiscal printer in terms of plain types: connection setup, device state and
 * capability flags, header and trailer line access, receipt item and total calls, reports, cash
 * drawer and register reads, and Fs* writes. Monetary amounts pass as long and quantities as int,
 * with AmountDecimalPlaces and QuantityDecimalPlaces reported separately. ConfigurePortType joins
 * the two data sides, taking an IJposEntry of the kind kept in JposEntryRegistry together with a
 * ShtrihSettings.
 */
namespace Fiscal.Shtrih.PlatformDepended
{
    using Fiscal.Shtrih.Data;

    public interface IShtrihFiscalPrinter
    {
        object PlatformObject { get; }
        IJposEntryRegistry JposEntryRegistry { get; }


        void ConfigurePortType(IJposEntry jposEntry, ShtrihSettings shtrihSettings);
        void ResetPrinter();

        FiscalPrinterConst FiscalReceiptType { get; set; }
        bool CapOrderAdjustmentFirst { get; }
        JposConst State { get; }
        bool DeviceEnabled { get; set; }
        bool DayOpened { get; }
        double QuantityDecimalPlaces { get; }
        double AmountDecimalPlaces { get; }
        string AdditionalHeader { get; }
        bool CapAdditionalHeader { get; }
        bool CapIndependentHeader { get; }
        bool CapSetHeader { get; }
        int NumHeaderLines { get; set; }
        bool CapAdditionalTrailer { get; }
        bool CapSetTrailer { get; }
        string AdditionalTrailer { get; set; }
        int NumTrailerLines { get; set; }
        int MessageLength { get; }
        int DescriptionLength { get; }
        int QuantityLength { get; }


        void BeginFiscalReceipt(bool printHeader);
        void PrintRecItemAdjustment(FiscalPrinterConst adjustmentType, string description, long amount, int vatInfo);
        void PrintRecItem(string description, long price, int quantity, int vatInfo, long unitPrice, string unitName);
        void PrintRecTotal(long total, long payment, string description);
        void EndFiscalReceipt(bool printHeader);
        /// <summary>
        /// Raw command channel: an int command code, an int array and an untyped object, with no
        /// typed result.
        /// </summary>
        void DirectIo(int command, int[] data, object @object);
        void PrintRecItemRefund(string description, long amount, int quantity, int vatInfo, long unitAmount, string unitName);
        void Close();
        void Open(string logicalDeviceName);
        void Claim(int timeout);
        void PrintZReport();
        void PrintXReport();
        void OpenFiscalDay();
        void PrintRecCash(long amount);
        void OpenCashDrawer(int drawerNumber);
        ICashRegister ReadCashRegister(int number);
        void PrintRecSubtotal(long amount);
        void PrintRecSubtotalAdjustment(FiscalPrinterConst adjustmentType, string description, long amount);
        void PrintText(string text, FontNumber font);
        void PrintRecMessage(string message);
        /// <summary>
        /// Header and trailer lines are addressed by int index; NumHeaderLines and NumTrailerLines
        /// are settable, while CapSetHeader and CapSetTrailer are read-only.
        /// </summary>
        string GetHeaderLine(int lineNumber);
        void SetHeaderLine(int lineNumber, string text, bool doubleWidth);
        string GetTrailerLine(int lineNumber);
        void SetTrailerLine(int lineNumber, string text, bool doubleWidth);
        void PrintLine(SmFptrConst lineType, int lineHeight);
        void WriteCashierName(string value);
        int GetTextLength(FontNumber fontNumber);
        void FsWriteTLV(byte[] data);
        void FsWriteCustomerEmail(string data);
        void FsWriteCustomerPhone(string data);
        /// <summary>
        /// ITLVList.GetData returns a byte array, the type FsWriteTLV takes, so a list built here
        /// can be written through it.
        /// </summary>
        ITLVList CreateTLVList();

        string GetDefaultSettings();
    }
}
