/*
 * Stand-in for Sberbank's native pilot_nt.dll and the card terminal behind it, built with gcc as
 * libpilot_nt.so (the name Mono probes for "pilot_nt.dll"). It exports one call of each group that
 * PilotNt.PilotNtApi.GlobalMembers declares and a caller uses, in the forms declared there as they
 * marshal under Mono on 64-bit Linux: Cdecl, ANSI strings, 32-bit int/uint, structs packed to 1 byte
 * and passed by pointer (auth_answer with Check as a char pointer; an extended answer is read as the
 * auth_answer it starts with), a StringBuilder as the caller's char buffer, context handles as int.
 *
 * The terminal keeps: the card on its reader (env PILOT_NT_CARD, track2), the last authorisation
 * and its state, the day's totals since the last day close, and the allocated contexts.
 * The amount DECLINED_AMOUNT (999.99 rub) is declined by the "host" with RCode "51".
 * The Check handed back is malloc'ed here and the marshaller frees it; the marshaller's copy of a
 * Check passed in is freed here when it is replaced.
 * Every call is appended as one line, with its arguments, to the file named by STUB_JOURNAL.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

#define OP_PURCHASE 1
#define OP_RETURN 3

#define DECLINED_AMOUNT 99999u
#define TERMINAL_ID "00924617"
#define VERSION 0x00010000u
#define DEFAULT_CARD "4276380012345678=28121010000000000000"
#define HOLDER_ANSWER "ДА"

/* Return codes of this stand-in: 0 is success. */
#define ERR_ARGUMENT 1      /* unknown operation, zero amount, no card number */
#define ERR_DECLINED 2      /* the host declined the authorisation */
#define ERR_NO_TRX 3        /* no open transaction with this amount and auth code */
#define ERR_NO_CONTEXT 4    /* unknown context handle or parameter, or parameter not set */

#pragma pack(push, 1)
struct auth_answer
{
    int32_t TType;
    uint32_t Amount;
    char RCode[3];
    char AMessage[16];
    int32_t CType;
    char *Check;
};

struct payment_info_item
{
    uint32_t dwTag;
    char Value[128];
    uint8_t Flags;
    struct payment_info_item *pNextItem;
};

struct preauth_rec
{
    uint32_t Amount;
    char RRN[13];
    char Last4Digits[5];
    uint16_t ErrorCode;
};
#pragma pack(pop)

enum trx_state { TRX_NONE, TRX_OPEN, TRX_SUSPENDED, TRX_COMMITTED, TRX_ROLLED_BACK };

static struct
{
    int32_t type;
    uint32_t amount;
    char auth_code[7];
    enum trx_state state;
} last_trx;

static unsigned trx_number;
static unsigned purchases, returns;
static uint64_t purchase_sum, return_sum;

#define MAX_CONTEXTS 16
#define MAX_PARAM 5
static struct
{
    int used;
    int has_str[MAX_PARAM + 1], has_int[MAX_PARAM + 1];
    char str[MAX_PARAM + 1][128];
    int32_t val[MAX_PARAM + 1];
} contexts[MAX_CONTEXTS];

static void journal(const char *format, ...)
{
    const char *path = getenv("STUB_JOURNAL");
    FILE *f;
    va_list args;
    if (path == NULL || *path == 0 || (f = fopen(path, "a")) == NULL)
        return;
    va_start(args, format);
    vfprintf(f, format, args);
    va_end(args);
    fputc('\n', f);
    fclose(f);
}

static const char *text(const char *s)
{
    return s != NULL ? s : "(null)";
}

static char *copy(const char *s)
{
    char *result = malloc(strlen(s) + 1);
    strcpy(result, s);
    return result;
}

/* The card number of a track2 ("PAN=YYMM..."), or of the card on the reader when track2 is empty. */
static void card_number(const char *track2, char *pan, size_t size)
{
    size_t n = 0;
    if (track2 == NULL || *track2 == 0)
    {
        track2 = getenv("PILOT_NT_CARD");
        if (track2 == NULL || *track2 == 0)
            track2 = DEFAULT_CARD;
    }
    for (; *track2 != 0 && *track2 != '=' && *track2 != 'D' && n + 1 < size; track2++)
        if (*track2 >= '0' && *track2 <= '9')
            pan[n++] = *track2;
    pan[n] = 0;
}

static int32_t card_type(const char *pan, const char **name)
{
    switch (pan[0])
    {
    case '4': *name = "VISA"; return 1;
    case '5': *name = "MasterCard"; return 2;
    case '6': *name = "Maestro"; return 3;
    case '3': *name = "AMEX"; return 4;
    default: *name = "MIR"; return 5;
    }
}

/* 40 hex digits derived from the card number. */
static void card_hash(const char *pan, char *hash)
{
    for (int i = 0; i < 5; i++)
    {
        uint32_t h = 2166136261u ^ (uint32_t)(i * 0x9e3779b9u);
        for (const char *p = pan; *p != 0; p++)
            h = (h ^ (unsigned char)*p) * 16777619u;
        sprintf(hash + i * 8, "%08x", h);
    }
}

static void answer(struct auth_answer *ans, const char *rcode, const char *message, char *check)
{
    strncpy(ans->RCode, rcode, sizeof ans->RCode - 1);
    ans->RCode[sizeof ans->RCode - 1] = 0;
    strncpy(ans->AMessage, message, sizeof ans->AMessage - 1);
    ans->AMessage[sizeof ans->AMessage - 1] = 0;
    free(ans->Check);
    ans->Check = check;
}

/* details (the extended calls' arguments) ends the journal line of the call named call. */
static int32_t authorize(const char *call, const char *track2, struct auth_answer *ans, const char *details)
{
    char pan[32], slip[512], auth_code[7] = "";
    const char *name, *operation;
    int declined;
    int32_t result;

    card_number(track2, pan, sizeof pan);
    if ((ans->TType != OP_PURCHASE && ans->TType != OP_RETURN) || ans->Amount == 0 || strlen(pan) < 12)
    {
        journal("%s track2=%s TType=%d Amount=%u -> %d%s", call, text(track2), ans->TType, ans->Amount, ERR_ARGUMENT, details);
        answer(ans, "12", "INVALID TRANS", NULL);
        return ERR_ARGUMENT;
    }
    ans->CType = card_type(pan, &name);
    operation = ans->TType == OP_PURCHASE ? "ОПЛАТА" : "ВОЗВРАТ ПОКУПКИ";
    declined = ans->Amount == DECLINED_AMOUNT;
    if (!declined)
    {
        sprintf(auth_code, "%06u", ++trx_number % 1000000);
        last_trx.type = ans->TType;
        last_trx.amount = ans->Amount;
        strcpy(last_trx.auth_code, auth_code);
        last_trx.state = TRX_OPEN;
        if (ans->TType == OP_PURCHASE)
            purchases++, purchase_sum += ans->Amount;
        else
            returns++, return_sum += ans->Amount;
    }
    snprintf(slip, sizeof slip,
        "Терминал: %s\n%s\n%s ************%s\nСумма: %u.%02u руб\n%s%s%s\n",
        TERMINAL_ID, operation, name, pan + strlen(pan) - 4, ans->Amount / 100, ans->Amount % 100,
        declined ? "" : "Код авторизации: ", auth_code, declined ? "ОТКАЗАНО" : "\nОДОБРЕНО");
    answer(ans, declined ? "51" : "00", declined ? "DECLINED" : "APPROVED", copy(slip));
    result = declined ? ERR_DECLINED : 0;
    journal("%s track2=%s TType=%d Amount=%u -> %d RCode=%s CType=%d AuthCode=%s%s",
        call, text(track2), ans->TType, ans->Amount, result, ans->RCode, ans->CType, auth_code, details);
    return result;
}

EXPORT int32_t _card_authorize(const char *track2, struct auth_answer *ans)
{
    return authorize("card_authorize", track2, ans, "");
}

/* payinfo: the first of a chain of items (tag, value, flags), journalled as " payinfo=tag:value/flags ...". */
EXPORT int32_t _card_authorize14(const char *track2, struct auth_answer *ans, const struct payment_info_item *payinfo)
{
    char details[1024] = " payinfo=";
    for (; payinfo != NULL; payinfo = payinfo->pNextItem)
        snprintf(details + strlen(details), sizeof details - strlen(details), "%u:%.128s/%u%s",
            payinfo->dwTag, payinfo->Value, payinfo->Flags, payinfo->pNextItem != NULL ? " " : "");
    return authorize("card_authorize14", track2, ans, details);
}

/* Completes the NumAuths preauthorisations of pPreAuthList, journalled as Amount/RRN/Last4Digits. */
EXPORT int32_t _card_complete_multi_auth8(const char *track2, struct auth_answer *ans,
    const struct preauth_rec *pPreAuthList, int32_t NumAuths)
{
    char list[1024] = "";
    for (int32_t i = 0; i < NumAuths && pPreAuthList != NULL; i++)
        snprintf(list + strlen(list), sizeof list - strlen(list), "%s%u/%.13s/%.5s", i > 0 ? " " : "",
            pPreAuthList[i].Amount, pPreAuthList[i].RRN, pPreAuthList[i].Last4Digits);
    answer(ans, "00", "APPROVED", NULL);
    journal("card_complete_multi_auth8 track2=%s NumAuths=%d preauths=%s -> 0", text(track2), NumAuths, list);
    return 0;
}

static char *day_report(const char *title)
{
    char report[512];
    snprintf(report, sizeof report,
        "Терминал: %s\n%s\nОплата: %u на %llu.%02llu руб\nВозврат: %u на %llu.%02llu руб\n",
        TERMINAL_ID, title, purchases, (unsigned long long)purchase_sum / 100, (unsigned long long)purchase_sum % 100,
        returns, (unsigned long long)return_sum / 100, (unsigned long long)return_sum % 100);
    return copy(report);
}

EXPORT int32_t _close_day(struct auth_answer *ans)
{
    journal("close_day purchases=%u/%llu returns=%u/%llu -> 0", purchases, (unsigned long long)purchase_sum,
        returns, (unsigned long long)return_sum);
    answer(ans, "00", "DAY CLOSED", day_report("СВЕРКА ИТОГОВ"));
    purchases = returns = 0;
    purchase_sum = return_sum = 0;
    last_trx.state = TRX_NONE;
    return 0;
}

EXPORT int32_t _get_statistics(struct auth_answer *ans)
{
    journal("get_statistics purchases=%u/%llu returns=%u/%llu -> 0", purchases, (unsigned long long)purchase_sum,
        returns, (unsigned long long)return_sum);
    answer(ans, "00", "STATISTICS", day_report("КОНТРОЛЬНАЯ ЛЕНТА"));
    return 0;
}

static int open_trx(uint32_t amount, const char *auth_code)
{
    return (last_trx.state == TRX_OPEN || last_trx.state == TRX_SUSPENDED) && last_trx.amount == amount
        && auth_code != NULL && strcmp(last_trx.auth_code, auth_code) == 0;
}

EXPORT int32_t _SuspendTrx(uint32_t amount, const char *auth_code)
{
    int32_t result = open_trx(amount, auth_code) && last_trx.state == TRX_OPEN ? 0 : ERR_NO_TRX;
    if (result == 0)
        last_trx.state = TRX_SUSPENDED;
    journal("SuspendTrx amount=%u authCode=%s -> %d", amount, text(auth_code), result);
    return result;
}

EXPORT int32_t _CommitTrx(uint32_t amount, const char *auth_code)
{
    int32_t result = open_trx(amount, auth_code) ? 0 : ERR_NO_TRX;
    if (result == 0)
        last_trx.state = TRX_COMMITTED;
    journal("CommitTrx amount=%u authCode=%s -> %d", amount, text(auth_code), result);
    return result;
}

EXPORT int32_t _RollbackTrx(uint32_t amount, const char *auth_code)
{
    int32_t result = open_trx(amount, auth_code) ? 0 : ERR_NO_TRX;
    if (result == 0)
    {
        last_trx.state = TRX_ROLLED_BACK;
        if (last_trx.type == OP_PURCHASE)
            purchases--, purchase_sum -= amount;
        else
            returns--, return_sum -= amount;
    }
    journal("RollbackTrx amount=%u authCode=%s -> %d", amount, text(auth_code), result);
    return result;
}

EXPORT int32_t _TestPinpad(void)
{
    journal("TestPinpad -> 0");
    return 0;
}

/* Writes into the caller's buffers: 4 digits and 40 hex digits, each with its terminator. */
EXPORT int32_t _ReadCard(char *last4_digits, char *hash)
{
    char pan[32];
    card_number(NULL, pan, sizeof pan);
    if (strlen(pan) < 12)
    {
        journal("ReadCard -> %d", ERR_ARGUMENT);
        return ERR_ARGUMENT;
    }
    card_hash(pan, hash);
    strcpy(last4_digits, pan + strlen(pan) - 4);
    journal("ReadCard -> 0 Last4Digits=%s Hash=%s", last4_digits, hash);
    return 0;
}

/* The holder keys HOLDER_ANSWER on the pinpad; it is written into answer, cut to answerLength - 1. */
EXPORT int32_t _AskCardHolderAbout(const char *question, char *answer, uint32_t answerLength)
{
    int32_t result = answer != NULL && answerLength > 0 ? 0 : ERR_ARGUMENT;
    if (result == 0)
        snprintf(answer, answerLength, "%s", HOLDER_ANSWER);
    journal("AskCardHolderAbout question=%s answerLength=%u -> %d %s", text(question), answerLength, result,
        result == 0 ? answer : "");
    return result;
}

EXPORT int32_t _GetTerminalID(char *terminal_id)
{
    strcpy(terminal_id, TERMINAL_ID);
    journal("GetTerminalID -> 0 %s", TERMINAL_ID);
    return 0;
}

EXPORT uint32_t _GetVer(void)
{
    journal("GetVer -> 0x%08x", VERSION);
    return VERSION;
}

EXPORT int32_t _ctxAlloc(void)
{
    int32_t ctx = 0;
    for (int i = 0; i < MAX_CONTEXTS && ctx == 0; i++)
        if (!contexts[i].used)
        {
            memset(&contexts[i], 0, sizeof contexts[i]);
            contexts[i].used = 1;
            ctx = i + 1;
        }
    journal("ctxAlloc -> %d", ctx);
    return ctx;
}

static int valid(int32_t ctx, int32_t name)
{
    return ctx >= 1 && ctx <= MAX_CONTEXTS && contexts[ctx - 1].used && name >= 1 && name <= MAX_PARAM;
}

EXPORT void _ctxFree(int32_t ctx)
{
    journal("ctxFree ctx=%d", ctx);
    if (ctx >= 1 && ctx <= MAX_CONTEXTS)
        contexts[ctx - 1].used = 0;
}

EXPORT int32_t _ctxSetString(int32_t ctx, int32_t name, const char *str)
{
    int32_t result = valid(ctx, name) && str != NULL ? 0 : ERR_NO_CONTEXT;
    if (result == 0)
    {
        snprintf(contexts[ctx - 1].str[name], sizeof contexts[ctx - 1].str[name], "%s", str);
        contexts[ctx - 1].has_str[name] = 1;
    }
    journal("ctxSetString ctx=%d name=%d str=%s -> %d", ctx, name, text(str), result);
    return result;
}

EXPORT int32_t _ctxSetInt(int32_t ctx, int32_t name, int32_t val)
{
    int32_t result = valid(ctx, name) ? 0 : ERR_NO_CONTEXT;
    if (result == 0)
    {
        contexts[ctx - 1].val[name] = val;
        contexts[ctx - 1].has_int[name] = 1;
    }
    journal("ctxSetInt ctx=%d name=%d val=%d -> %d", ctx, name, val, result);
    return result;
}

/* The value, cut to sz - 1 characters, is written into the caller's buffer str of sz bytes. */
EXPORT int32_t _ctxGetString(int32_t ctx, int32_t name, char *str, int32_t sz)
{
    int32_t result = valid(ctx, name) && contexts[ctx - 1].has_str[name] && sz > 0 ? 0 : ERR_NO_CONTEXT;
    if (result == 0)
        snprintf(str, sz, "%s", contexts[ctx - 1].str[name]);
    journal("ctxGetString ctx=%d name=%d sz=%d -> %d %s", ctx, name, sz, result, result == 0 ? str : "");
    return result;
}

EXPORT int32_t _ctxGetInt(int32_t ctx, int32_t name, int32_t *val)
{
    int32_t result = valid(ctx, name) && contexts[ctx - 1].has_int[name] ? 0 : ERR_NO_CONTEXT;
    if (result == 0)
        *val = contexts[ctx - 1].val[name];
    journal("ctxGetInt ctx=%d name=%d -> %d %d", ctx, name, result, result == 0 ? *val : 0);
    return result;
}
