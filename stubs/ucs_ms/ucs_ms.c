/*
 * Stand-in for UCS's native EFTPOS library ucs_ms (eftp_create / eftp_do / eftp_destroy),
 * playing a card terminal for the Ucs module's UUcsApi. Built by build-and-test.sh as
 * libucs_ms.so beside the assemblies.
 *
 * Frames are the terminal's: class and code (2), terminal id (10), data length (2 hex), data.
 * A non-empty request starts an operation and gets the first answer; an empty one polls for the
 * next answer (result 1 when there is none). Login (30) answers 31 with the terminal id; any
 * other request before it answers 51. With UCS_MS_LOGOUT set, the first login it gets is
 * forgotten (once), so the request after it answers 51. Sale (10) and credit (14) answer 50,
 * then 60 and the receipt lines 32 ('0' more follow, '1' last). A sale or credit of
 * DECLINED_AMOUNT kopecks is declined with response code 05. Reversal (1A) of a reference number
 * of this day's sales works like a sale, of any other answers 54. Close day (21), report (25,
 * "2" short, "3" full) and receipt copy (20, by the transaction number printed on the receipt)
 * answer with receipt lines. Each call is appended with its arguments and answer to the file
 * named by STUB_JOURNAL.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define TERMINAL_ID "1000000001"
#define DECLINED_AMOUNT 6660L
#define FRAME_SIZE 300
#define MAX_TRANSACTIONS 64
#define MAX_ANSWERS (MAX_TRANSACTIONS + 8)

struct transaction {
    int number;
    char type;          /* '0' sale, '4' credit, 'A' reversal */
    long amount;
    char rrn[13];
    char response[3];
    int reversed;
};

static int logged_in, login_forgotten;
static intptr_t open_session, last_session;
static char answers[MAX_ANSWERS][FRAME_SIZE];
static int answer_count, answer_next;
static struct transaction day[MAX_TRANSACTIONS];
static int day_count, last_number;
static long last_rrn;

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

static void answer(const char *code, const char *data)
{
    if (answer_count < MAX_ANSWERS)
        snprintf(answers[answer_count++], FRAME_SIZE, "%s%s%02X%s", code, TERMINAL_ID, (unsigned)strlen(data), data);
}

static void line(int last, const char *format, ...)
{
    char data[FRAME_SIZE];
    va_list args;
    data[0] = last ? '1' : '0';
    va_start(args, format);
    vsnprintf(data + 1, sizeof data - 1, format, args);
    va_end(args);
    answer("32", data);
}

static const char *type_name(char type)
{
    return type == '0' ? "SALE" : type == '4' ? "REFUND" : "REVERSAL";
}

static void slip(const struct transaction *t, const char *title)
{
    line(0, "%s", title);
    line(0, "%s %ld.%02ld RUB", type_name(t->type), t->amount / 100, t->amount % 100);
    line(0, "CHECK %04d RRN %s", t->number, t->rrn);
    line(1, "%s %s", strcmp(t->response, "00") == 0 ? "APPROVED" : "DECLINED", t->response);
}

/* Sale, credit or reversal: 50 now, then the authorisation answer and the receipt. */
static void authorise(char type, long amount)
{
    struct transaction *t;
    char data[FRAME_SIZE], stamp[15];
    time_t now = time(NULL);
    if (day_count == MAX_TRANSACTIONS) {
        answer("5X", "CLOSE THE DAY FIRST");
        return;
    }
    t = &day[day_count++];
    t->number = ++last_number;
    t->type = type;
    t->amount = amount;
    t->reversed = 0;
    snprintf(t->rrn, sizeof t->rrn, "%012ld", ++last_rrn);
    strcpy(t->response, amount == DECLINED_AMOUNT ? "05" : "00");
    strftime(stamp, sizeof stamp, "%Y%m%d%H%M%S", localtime(&now));
    /* operation type, amount, currency, date and time, merchant id, reference number, response
       code, authorisation code, card number, card expiry, message length and message */
    snprintf(data, sizeof data, "%c%012ld%s%s%s%s%s%06d%-19s%s%02X%s", type, amount, "643", stamp,
             "000000000000001", t->rrn, t->response, strcmp(t->response, "00") == 0 ? (int)(last_rrn % 1000000) : 0,
             "400000******0002", "12/30", (unsigned)strlen(type_name(type)), type_name(type));
    answer("50", "");
    answer("60", data);
    slip(t, "UCS TERMINAL " TERMINAL_ID);
}

static void totals(int full, const char *title)
{
    long sum[3] = { 0, 0, 0 };
    int count[3] = { 0, 0, 0 }, i, k;
    line(0, "%s", title);
    for (i = 0; i < day_count; i++) {
        if (full)
            line(0, "%04d %s %ld.%02ld %s %s", day[i].number, type_name(day[i].type),
                 day[i].amount / 100, day[i].amount % 100, day[i].rrn, day[i].response);
        if (strcmp(day[i].response, "00") != 0)
            continue;
        k = day[i].type == '0' ? 0 : day[i].type == '4' ? 1 : 2;
        count[k]++;
        sum[k] += day[i].amount;
    }
    for (k = 0; k < 3; k++)
        line(k == 2, "%s %d %ld.%02ld", type_name("04A"[k]), count[k], sum[k] / 100, sum[k] % 100);
}

static void start(const char *request)
{
    char code[3] = { 0 }, digits[13] = { 0 };
    const char *data = strlen(request) > 14 ? request + 14 : "";
    unsigned length;
    int i;
    answer_count = answer_next = 0;
    memcpy(code, request, 2);
    /* the login request carries no data, whatever length it names */
    if (strcmp(code, "30") == 0) {
        logged_in = getenv("UCS_MS_LOGOUT") == NULL || login_forgotten++ > 0;
        answer("31", "");
    } else if (strlen(request) < 14 || sscanf(request + 12, "%2x", &length) != 1 || strlen(data) != length) {
        answer("5X", "WRONG LENGTH");
    } else if (!logged_in) {
        answer("51", "");
    } else if ((strcmp(code, "10") == 0 || strcmp(code, "14") == 0) && length == 12) {
        authorise(code[1], atol(data));
    } else if (strcmp(code, "1A") == 0 && length >= 24) {
        memcpy(digits, data, 12);
        for (i = 0; i < day_count; i++)
            if (day[i].type == '0' && !day[i].reversed && strcmp(day[i].rrn, digits) == 0)
                break;
        if (i == day_count) {
            answer("54", "");
        } else {
            day[i].reversed = 1;
            authorise('A', day[i].amount);
        }
    } else if (strcmp(code, "20") == 0 && length == 12) {
        for (i = 0; i < day_count && day[i].number != atoi(data); i++)
            ;
        if (i == day_count)
            answer("54", "");
        else
            slip(&day[i], "COPY");
    } else if (strcmp(code, "21") == 0 && length == 0) {
        totals(0, "DAY CLOSED");
        day_count = 0;
    } else if (strcmp(code, "25") == 0 && length == 1 && (*data == '2' || *data == '3')) {
        totals(*data == '3', *data == '3' ? "FULL REPORT" : "SHORT REPORT");
    } else {
        answer("5X", "UNKNOWN REQUEST");
    }
}

void *eftp_create(const char *config)
{
    open_session = ++last_session;
    answer_count = answer_next = 0;
    journal("eftp_create %s -> %ld", config, (long)open_session);
    return (void *)open_session;
}

int eftp_do(void *self, const char *request, char *reply)
{
    int result = 0;
    reply[0] = '\0';
    if (open_session == 0 || (intptr_t)self != open_session) {
        result = 2;
    } else {
        if (*request != '\0')
            start(request);
        if (answer_next < answer_count)
            strcpy(reply, answers[answer_next++]);
        else
            result = 1;
    }
    journal("eftp_do %ld \"%s\" -> %d \"%s\"", (long)(intptr_t)self, request, result, reply);
    return result;
}

void eftp_destroy(void *self)
{
    int open = open_session != 0 && (intptr_t)self == open_session;
    if (open) {
        open_session = 0;
        answer_count = answer_next = 0;
    }
    journal("eftp_destroy %ld%s", (long)(intptr_t)self, open ? "" : " (not open)");
}
