/*
 * Stand-in for VikiPrint's native PiritLib.dll and the Pirit printer behind it, built with gcc as
 * libPiritLib.so (the name Mono probes for "PiritLib.dll"). It exports the calls that
 * Fiscal.VikiPrint.Windows.PiritLibDriver declares and WindowsVikiPrintFiscalService makes, in
 * the forms declared there as they marshal under Mono on 64-bit Linux: 8-bit char pointers for
 * strings, C# long as int64_t, PLDate (8 bytes) and PLTime (3 bytes) by value, and the calls
 * declared as IntPtr f(ref MData, ...) as functions returning MData (264 bytes), which the ABI
 * hands over through a hidden MData pointer passed first and returned.
 *
 * The printer keeps: the open port, its clock (set by libSetPiritDateTime), the shift and when it
 * was opened (status flags 4 open, 12 open over 24 hours), one open document with its type, sum
 * of positions and payments, the cash in the drawer, the document number and the count of
 * documents not yet sent to the OFD. It refuses with the codes of VikiPrintExtensions' table:
 * 1007 without an open port, 01h a call out of turn (a second document, a sale while the shift
 * is closed, a sale not paid in full), 03h a wrong argument (also a printed line over the 72
 * characters of the paper), 0Ah a fiscal document in a shift over 24 hours, 0Eh a cash out of
 * more than the drawer holds. 0 is success everywhere.
 * Every call is appended as one line, with its arguments and answer, to the file named by
 * STUB_JOURNAL.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

#define ERR_STATE 0x01
#define ERR_ARGUMENT 0x03
#define ERR_SHIFT_24H 0x0A
#define ERR_NEGATIVE 0x0E
#define ERR_NO_PORT 1007

#define DOC_SERVICE 1
#define DOC_SALE 2
#define DOC_RETURN 3
#define DOC_INCOME 4
#define DOC_OUTCOME 5

typedef struct { int errCode; unsigned char data[256]; int dataLength; } MData;
typedef struct { int year; unsigned char month; unsigned char day; } PLDate;
typedef struct { unsigned char hours; unsigned char minutes; unsigned char seconds; } PLTime;

static int port_open;
static time_t clock_offset;
static int shift_open;
static time_t shift_opened_at;
static int doc_type;                 /* 0: no document open */
static long long doc_total, doc_paid, doc_cash;
static long long drawer;             /* kopecks */
static int doc_number, unsent;

static void journal(const char *format, ...)
{
    const char *path = getenv("STUB_JOURNAL");
    FILE *file;
    va_list args;
    if (path == NULL || *path == '\0' || (file = fopen(path, "a")) == NULL)
        return;
    va_start(args, format);
    vfprintf(file, format, args);
    va_end(args);
    fputc('\n', file);
    fclose(file);
}

static const char *text(const char *s)
{
    return s == NULL ? "(null)" : s;
}

static int shift_flags(void)
{
    if (!shift_open)
        return 0;
    return time(NULL) + clock_offset - shift_opened_at > 24 * 3600 ? 12 : 4;
}

/* Checks shared by the fiscal documents: port, nothing open, shift open and not over 24 hours. */
static int fiscal_ready(void)
{
    if (!port_open)
        return ERR_NO_PORT;
    if (doc_type != 0 || !shift_open)
        return ERR_STATE;
    return shift_flags() == 12 ? ERR_SHIFT_24H : 0;
}

static int in_receipt(void)
{
    if (!port_open)
        return ERR_NO_PORT;
    return doc_type == DOC_SALE || doc_type == DOC_RETURN ? 0 : ERR_STATE;
}

/* Whether a line of the text is wider than the paper's 72 characters (counted as UTF-8 characters). */
static int too_wide(const char *s)
{
    int n = 0;
    for (; s != NULL && *s != '\0'; s++)
        if (*s == '\n')
            n = 0;
        else if ((*s & 0xC0) != 0x80 && ++n > 72)
            return 1;
    return 0;
}

static int idle(void)
{
    if (!port_open)
        return ERR_NO_PORT;
    return doc_type != 0 ? ERR_STATE : 0;
}

EXPORT int openPort(const char *fileName, int speed)
{
    int rc = fileName == NULL || *fileName == '\0' ? ERR_NO_PORT : 0;
    if (rc == 0)
        port_open = 1;
    journal("openPort(\"%s\", %d) = %d", text(fileName), speed, rc);
    return rc;
}

EXPORT int closePort(void)
{
    port_open = 0;
    journal("closePort() = 0");
    return 0;
}

EXPORT int commandStart(void)
{
    int rc = port_open ? 0 : ERR_NO_PORT;
    journal("commandStart() = %d", rc);
    return rc;
}

EXPORT int libSetPiritDateTime(PLDate mpDate, PLTime mpTime)
{
    int rc = port_open ? 0 : ERR_NO_PORT;
    struct tm tm = { 0 };
    tm.tm_year = mpDate.year - 1900;
    tm.tm_mon = mpDate.month - 1;
    tm.tm_mday = mpDate.day;
    tm.tm_hour = mpTime.hours;
    tm.tm_min = mpTime.minutes;
    tm.tm_sec = mpTime.seconds;
    tm.tm_isdst = -1;
    if (rc == 0)
        clock_offset = mktime(&tm) - time(NULL);
    journal("libSetPiritDateTime(%04d-%02d-%02d, %02d:%02d:%02d) = %d", mpDate.year, mpDate.month,
            mpDate.day, mpTime.hours, mpTime.minutes, mpTime.seconds, rc);
    return rc;
}

EXPORT int getStatusFlags(int *fatalStatus, int *currentFlagsStatus, int *documentStatus)
{
    int rc = port_open ? 0 : ERR_NO_PORT;
    if (rc == 0) {
        *fatalStatus = 0;
        *currentFlagsStatus = shift_flags();
        *documentStatus = doc_type;
    }
    journal("getStatusFlags() = %d current=%d document=%d", rc, rc ? 0 : *currentFlagsStatus, doc_type);
    return rc;
}

EXPORT int libOpenDocument(unsigned char type, unsigned char numDepart, const char *nameCashier, int docNumber)
{
    int rc = type == DOC_SERVICE ? idle() : type >= DOC_SALE && type <= DOC_OUTCOME ? fiscal_ready() : ERR_ARGUMENT;
    if (rc == 0) {
        doc_type = type;
        doc_total = doc_paid = doc_cash = 0;
    }
    journal("libOpenDocument(%d, %d, \"%s\", %d) = %d", type, numDepart, text(nameCashier), docNumber, rc);
    return rc;
}

EXPORT int libAddPosition(const char *goodsName, const char *barcode, double quantity, double price,
                          unsigned char taxNumber, int numGoodsPos, unsigned char numDepart,
                          unsigned char coefType, const char *coefName, double coefValue)
{
    int rc = in_receipt();
    if (rc == 0 && (quantity <= 0 || price < 0 || taxNumber > 5))
        rc = ERR_ARGUMENT;
    if (rc == 0)
        doc_total += (long long)(quantity * price * 100 + 0.5);
    journal("libAddPosition(\"%s\", \"%s\", %.10g, %.10g, %d, %d, %d, %d, \"%s\", %.10g) = %d",
            text(goodsName), text(barcode), quantity, price, taxNumber, numGoodsPos, numDepart,
            coefType, text(coefName), coefValue, rc);
    return rc;
}

EXPORT int libPrintBarCode(int posText, int widthBarCode, int heightBarCode, int typeBarCode, const char *barCode)
{
    int rc = !port_open ? ERR_NO_PORT : doc_type == 0 ? ERR_STATE : 0;
    journal("libPrintBarCode(%d, %d, %d, %d, \"%s\") = %d", posText, widthBarCode, heightBarCode,
            typeBarCode, text(barCode), rc);
    return rc;
}

EXPORT int libSubTotal(void)
{
    int rc = in_receipt();
    journal("libSubTotal() = %d total=%.2f", rc, doc_total / 100.0);
    return rc;
}

EXPORT int libAddPayment(unsigned char typePayment, int64_t sum, const char *infoStr)
{
    int rc = in_receipt();
    if (rc == 0 && (typePayment > 15 || sum < 0))
        rc = ERR_ARGUMENT;
    if (rc == 0) {
        doc_paid += sum;
        if (typePayment == 0)
            doc_cash += sum;
    }
    journal("libAddPayment(%d, %lld, \"%s\") = %d", typePayment, (long long)sum, text(infoStr), rc);
    return rc;
}

EXPORT MData libCloseDocument(unsigned char cutPaper)
{
    MData result = { 0 };
    int rc = !port_open ? ERR_NO_PORT : doc_type == 0 ? ERR_STATE : 0;
    if (rc == 0 && (doc_type == DOC_SALE || doc_type == DOC_RETURN)) {
        if (doc_paid < doc_total)
            rc = ERR_STATE;
        else {
            /* The change is given from the cash paid. */
            long long cash = doc_cash - (doc_paid - doc_total);
            drawer += doc_type == DOC_SALE ? cash : -cash;
            unsent++;
        }
    }
    if (rc == 0) {
        if (doc_type != DOC_SERVICE)
            doc_number++;
        doc_type = 0;
    }
    result.errCode = rc;
    journal("libCloseDocument(%d) = %d document=%d", cutPaper, rc, doc_number);
    return result;
}

EXPORT int libCancelDocument(void)
{
    int rc = port_open ? 0 : ERR_NO_PORT;
    if (rc == 0)
        doc_type = 0;
    journal("libCancelDocument() = %d", rc);
    return rc;
}

EXPORT int libCashInOut(const char *infoStr, int64_t sum)
{
    int rc = !port_open ? ERR_NO_PORT : doc_type != DOC_INCOME && doc_type != DOC_OUTCOME ? ERR_STATE : 0;
    if (rc == 0 && sum <= 0)
        rc = ERR_ARGUMENT;
    if (rc == 0 && doc_type == DOC_OUTCOME && sum > drawer)
        rc = ERR_NEGATIVE;
    if (rc == 0)
        drawer += doc_type == DOC_INCOME ? sum : -sum;
    journal("libCashInOut(\"%s\", %lld) = %d drawer=%.2f", text(infoStr), (long long)sum, rc,
            drawer / 100.0);
    return rc;
}

EXPORT int libOpenCashDrawer(int pulseDuration)
{
    int rc = port_open ? 0 : ERR_NO_PORT;
    journal("libOpenCashDrawer(%d) = %d", pulseDuration, rc);
    return rc;
}

/* Request 7: the cash in the drawer, as text in rubles. */
EXPORT MData libGetKKTInfo(int numRequest)
{
    MData result = { 0 };
    result.errCode = !port_open ? ERR_NO_PORT : numRequest != 7 ? ERR_ARGUMENT : 0;
    if (result.errCode == 0)
        result.dataLength = snprintf((char *)result.data, sizeof result.data, "%.2f", drawer / 100.0);
    journal("libGetKKTInfo(%d) = %d \"%s\"", numRequest, result.errCode, (char *)result.data);
    return result;
}

/* Request 7: the OFD exchange status, the count of unsent documents at bytes 2..5. */
EXPORT MData libGetInfoFromECT(int numRequest, int64_t dataL1, int64_t dataL2)
{
    MData result = { 0 };
    result.errCode = !port_open ? ERR_NO_PORT : numRequest != 7 ? ERR_ARGUMENT : 0;
    if (result.errCode == 0) {
        memcpy(result.data + 2, &unsent, 4);
        result.dataLength = 6;
    }
    journal("libGetInfoFromECT(%d, %lld, %lld) = %d unsent=%d", numRequest, (long long)dataL1,
            (long long)dataL2, result.errCode, unsent);
    return result;
}

EXPORT int libOpenShift(const char *nameCashier)
{
    int rc = idle();
    if (rc == 0 && shift_open)
        rc = ERR_STATE;
    if (rc == 0) {
        shift_open = 1;
        shift_opened_at = time(NULL) + clock_offset;
    }
    journal("libOpenShift(\"%s\") = %d", text(nameCashier), rc);
    return rc;
}

EXPORT int libPrintZReport(const char *nameCashier, int options)
{
    int rc = idle();
    if (rc == 0 && !shift_open)
        rc = ERR_STATE;
    if (rc == 0) {
        shift_open = 0;
        doc_number++;
    }
    journal("libPrintZReport(\"%s\", %d) = %d", text(nameCashier), options, rc);
    return rc;
}

EXPORT int libPrintXReport(const char *nameCashier)
{
    int rc = idle();
    journal("libPrintXReport(\"%s\") = %d", text(nameCashier), rc);
    return rc;
}

EXPORT int libPrintServiceData(void)
{
    int rc = idle();
    journal("libPrintServiceData() = %d", rc);
    return rc;
}

EXPORT int libCutDocument(void)
{
    int rc = port_open ? 0 : ERR_NO_PORT;
    journal("libCutDocument() = %d", rc);
    return rc;
}

EXPORT int libPrintString(const char *textStr, const char *attribute)
{
    int rc = !port_open ? ERR_NO_PORT : doc_type == 0 ? ERR_STATE : too_wide(textStr) ? ERR_ARGUMENT : 0;
    journal("libPrintString(\"%s\", %s) = %d", text(textStr), attribute ? attribute : "(null)", rc);
    return rc;
}

static int correction(unsigned char correctionFlags)
{
    int rc = fiscal_ready();
    if (rc == 0 && correctionFlags > 3)
        rc = ERR_ARGUMENT;
    if (rc == 0) {
        doc_number++;
        unsent++;
    }
    return rc;
}

EXPORT int libDoCheckCorrectionEx(const char *nameCashier, double cash, double cashless,
                                  double sum1, double sum2, double sum3, unsigned char correctionFlags,
                                  PLDate docDate, const char *docNumber, const char *correctionName,
                                  double sum18, double sum10, double sum0, double sum_WT,
                                  double sum_18_118, double sum_10_110)
{
    int rc = correction(correctionFlags);
    journal("libDoCheckCorrectionEx(\"%s\", %.2f, %.2f, %.2f, %.2f, %.2f, %d, %04d-%02d-%02d, \"%s\", \"%s\", "
            "%.2f, %.2f, %.2f, %.2f, %.2f, %.2f) = %d", text(nameCashier), cash, cashless, sum1, sum2,
            sum3, correctionFlags, docDate.year, docDate.month, docDate.day, text(docNumber),
            text(correctionName), sum18, sum10, sum0, sum_WT, sum_18_118, sum_10_110, rc);
    return rc;
}

EXPORT int libDoCheckCorrection(const char *nameCashier, double cash, double cashless, unsigned char correctionFlags)
{
    int rc = correction(correctionFlags);
    journal("libDoCheckCorrection(\"%s\", %.2f, %.2f, %d) = %d", text(nameCashier), cash, cashless,
            correctionFlags, rc);
    return rc;
}
