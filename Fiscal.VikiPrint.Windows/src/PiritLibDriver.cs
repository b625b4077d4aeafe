/*
 * Declares the entry points of PiritLib.dll as static P/Invoke methods using the stdcall
 * convention, so the device service can call them directly with no instance state. Most calls
 * return an int status code. The calls that return IntPtr instead fill a caller-owned
 * VikiPrintData.MData passed by ref, and callers read the outcome from its errCode field. openPort
 * and closePort manage the COM port connection that the service reopens when settings change.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Fiscal.VikiPrint.Windows
{
    public class PiritLibDriver
    {
        /// <summary>
        /// No CharSet is given, so fileName is marshalled with the default ANSI encoding; the
        /// service passes the COM port name and speed taken from its settings.
        /// </summary>
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int openPort(String fileName, int speed);

        /// <summary>
        /// Takes no arguments, so the int status is the whole result, and the service maps it
        /// through VikiPrintResult.
        /// </summary>
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int commandStart();

        /// <summary>
        /// CharSet.Auto marshals string arguments as UTF-16 on Windows, while declarations without
        /// it use ANSI, so moving a string function from one group to the other changes the bytes
        /// the library receives.
        /// </summary>
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int libAddDiscount(byte typeDiscount, String nameDiscount, int sum);

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int libSubTotal();

        /// <summary>
        /// PLDate and PLTime are passed by value as structs, so their field layout in VikiPrintData
        /// has to match the native definitions.
        /// </summary>
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int libSetPiritDateTime(VikiPrintData.PLDate mpDate, VikiPrintData.PLTime mpTime);

        /// <summary>
        /// MData is passed by ref so the library writes into the caller's struct, and numRequest
        /// selects which information comes back; the service sends requests 7 and 14 and checks
        /// errCode before reading data.data.
        /// </summary>
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern IntPtr libGetKKTInfo(ref VikiPrintData.MData data, int numRequest);

        /// <summary>
        /// dataL1 and dataL2 are C# long, which is 64-bit on every platform, so the native side
        /// receives two 64-bit arguments; the service passes 0 for both.
        /// </summary>
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern IntPtr libGetInfoFromECT(ref VikiPrintData.MData data, int numRequest, long dataL1, long dataL2);

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int scrollPaper();

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int libCutDocument();

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int libCancelDocument();

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int closePort();

        /// <summary>
        /// sum is a 64-bit integer here, while libAddPaymentD takes the same arguments with a
        /// double sum.
        /// </summary>
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int libAddPayment(byte typePayment, long sum, string infoStr);

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int libOpenCashDrawer(int pulseDuration);

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int libCashInOut(String infoStr, Int64 sum);

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int libAddPaymentD(byte typePayment, double sum, string infoStr);

        /// <summary>
        /// There is no CharSet, so nameCashier is marshalled as ANSI.
        /// </summary>
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int libOpenDocument(byte type, byte numDepart, string nameCashier, int docNumber);

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int libPrintString(String textStr, String attribute);

        /// <summary>
        /// The service ignores the IntPtr return and takes the completion status from data.errCode;
        /// cutPaper is a single byte, and the service sends 1.
        /// </summary>
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr libCloseDocument(ref VikiPrintData.MData data, byte cutPaper);

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int libDoCheckCorrection(String nameCashier, double cash, double cashless, byte correctionFlags);

        /// <summary>
        /// P/Invoke binds arguments by position, so the order and types of these sixteen parameters
        /// must match the native signature exactly; docDate is a PLDate struct passed by value.
        /// </summary>
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int libDoCheckCorrectionEx(String nameCashier, double cash, double cashless, 
            double sum1, double sum2, double sum3,
            byte correctionFlags, VikiPrintData.PLDate docDate, String docNumber, String correctionName,
            double sum18, double sum10, double sum0, double sum_WT, 
            double sum_18_118, double sum_10_110);

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int libPrintXReport(String nameCashier);
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int libPrintZReport(String nameCashier, int options);

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int libOpenShift(String nameCashier);

        /// <summary>
        /// The three out ints receive the status words, and the service accepts only a return value
        /// of 0 as a successful read.
        /// </summary>
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int getStatusFlags(out int fatalStatus, out int currentFlagsStatus, out int documentStatus);

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern IntPtr libGetStatusFlags(ref VikiPrintData.MData data);

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int libPrintBarCode(int posText, int widthBarCode, int heightBarCode, int typeBarCode, String barCode);

        /// <summary>
        /// coefType, coefName and coefValue follow the department number, and the service always
        /// sends 0, an empty string and 0.0 for them.
        /// </summary>
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int libAddPosition(String goodsName, String barcode, double quantity, double price, byte taxNumber, int numGoodsPos, byte numDepart, byte coefType, string coefName, double coefValue);

        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int libDelPosition(String goodsName, String barcode, double quantity, double price, byte taxNumber, int numGoodsPos, byte numDepart);
        
        [DllImport("PiritLib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int libPrintServiceData();
    }
}
