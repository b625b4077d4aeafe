using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PilotNt
{
    /// <summary>
    /// Managed declarations for the native terminal library. Every struct and import here must
    /// match the native layout and calling convention exactly, because a mismatch is not caught at
    /// compile time and corrupts memory at run time.
    /// </summary>
    public class PilotNtApi
    {
        #region Definitions and Contants
        // Длина полей для Sberbank
        public static class DefineConstants
        {
            /// <summary>
            /// Track and field buffer lengths as the native header defines them. Some already count
            /// the terminator, and some are used with +1 in the structs; check how each is used
            /// before changing one.
            /// </summary>
            public const int MAX_TRACK1 = 79;
            public const int MAX_TRACK2 = 40;
            public const int MAX_TRACK3 = 107;
            public const int MAX_AUTH_CODE = 6;
            public const int MAX_RRN = 12;
            public const int MAX_TERM = 8;
            public const int MAX_PAN_N = 19;
            public const int MAX_VALTHRU = 6;
            public const int MAX_CURRCODE = 4;
            public const int MAX_REPLY = 3;
            public const int MAX_MERCHANT = 13;
            public const int MAX_MCCCODE = 5;
            public const int MAX_STORENUM = 5;
            public const int MAX_TERMNUM = 5;
            public const int MAX_SOFTVER = 4;
            public const int MAX_TSN = 5;
            public const int MAX_OPDATE = 7;
            public const int MAX_MESSAGE = 17;
            public const int MAX_EXT_MESSAGE = 25;
            public const int MAX_EXTRA = 250;
            public const int MAX_EXTRA_VISA = 121;
            public const int MAX_CHIPDATA = 256;
            public const int MAX_FIO = 41;
            public const int MAX_KEYLEN = 121;
            public const int MAX_CVV = 4;
            public const int MAX_USER_NAME_FULL = 21;
            public const int MAX_USER_PWD_FULL = 21;
            public const int MAX_ENT_CODE = 25;
            /// <summary>
            /// MAX_CARD_NUM, MAX_ACCOUNT_NUM and MAX_BRANCH_NUM are buffer sizes, not digit counts.
            /// </summary>
            public const int MAX_CARD_NUM = 30;         // number of PAN
            public const int MAX_ACCOUNT_NUM = 11;      // number of CLI
            public const int MAX_BRANCH_NUM = 11;       // number of BRNO
            public const int MAX_CERT = 16;
            public const int MAX_NAME = 38;
            public const int MAX_DATE = 10;
            public const int MAX_TIME = 8;
            public const int MAX_MERCHANT_LN = 15;
            public const int MAX_OPER_NAME = 64;
            public const int MAX_HASH = 20;
            public const int MAX_CARD_DATE = 4;
            public const int MAX_PASSPORT = 512;
            public const int MAX_PAYMENT_TAG = 32;
            public const int MAX_PAYMENT_VALUE = 200;
            public const int MAX_CARD_LS_DATA = 800;
            public const int MAX_TEXT_MESSAGE = 700;
            public const int MAX_CLIENT_NAME = 80;
            public const int MAX_GOODS_NAME = 25;
            public const int MAX_GOODS_CODE = 24;
            /// <summary>
            /// Size of the cash statistics buffer, in bytes.
            /// </summary>
            public const int MAX_CASH_STATS = 24;
            // Оставлено в связи с опечаткой в заголовочном файле
            public const int MAX_FIO_N = 58;
            /// <summary>
            /// Buffer size for the answer of AskCardHolderAbout: the capacity of its StringBuilder,
            /// passed as answerLength.
            /// </summary>
            public const int CARD_HOLDER_ANSWER_LEN = 256;
            public const int CARD_ID_LEN = 25;
            public const int CARD_HASH_LEN = 41;
            public const int TRANSDATE_LEN = 20;
            public const int MAX_PAYMENT_ITEM = 128;
            public const int MAX_ENCR_DATA = 32;
            public const int MAX_AID_ASCII_LEN = 33;
            public const int MAX_CARD_NAME_LEN = 33;
            public const int MAX_FULL_ERROR_TEXT = 128;
        }

        // Типы операций
        public enum OpetationTypes
        {
            // операция покупки
            OP_PURCHASE = 1,
            // операция снятия за наличные
            OP_CASH = 2,
            // операция возврата
            OP_RETURN = 3,
            // операция запроса баланса
            OP_BALANCE = 4,
            // операция пополнения личного счёта.
            OP_FUNDS = 6,
            // операция добавить авторизацию с RRN
            OP_ADD_AUTH = 42,
            // операция удалить авторизацию с RRN
            OP_CANC_AUTH = 43,
            // операция предавторизации
            OP_PREAUTH = 51,
            // операция комплитинга предавторизации
            OP_COMPLETION = 52,
            // операция кэшина
            OP_CASHIN = 53,
            // операция кэшина с комплитингом
            OP_CASHIN_COMP = 54,
            // команда запуска Пилота
            OP_PILOT_START = 55,
            // команда получения статуса Пилота
            OP_PILOT_STATUS = 56,
            // команда остановки Пилота
            OP_PILOT_STOP = 57,
            // команда установки PIN-кода
            OP_SETPIN = 58,
            // команда смены PIN-кода
            OP_CHANGEPIN = 59
        }

        // Имена параметров для set/get context api
        public enum EParameterName
        {
            // Long Life Token (строка из 19 символов)
            PAR_LLT_ID = 1,
            // PAN карты (строка до 19 символов)
            PAR_PAN = 2,
            // HASH карты (строка до 20 символов)
            PAR_HASH = 3,
            // Тип карты 
            PAR_CARD_TYPE = 4,
            // Флаг принадлежности карты Сбербанка 
            PAR_OWN_CARD = 5
        }

        #endregion

        #region structs

        // auth_answer
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer
        {
            /// <summary>
            /// Field order and types here define the first bytes of every extended answer.
            /// auth_answer2 through auth_answer14 embed this struct as their first field, so
            /// changing it changes all of them.
            /// </summary>
            public int TType;
            public uint Amount;
            /// <summary>
            /// The inline buffer is MAX_REPLY = 3 bytes, which leaves room for a two-character
            /// response code plus its terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_REPLY)]
            public string RCode;
            /// <summary>
            /// ByValTStr with SizeConst reserves an inline buffer whose last byte holds the
            /// terminating zero. Here the buffer is MAX_MESSAGE - 1 = 16 bytes, so at most 15
            /// characters come back.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_MESSAGE - 1)]
            public string AMessage;
            public int CType;
            /// <summary>
            /// Check has no MarshalAs, so it is marshalled as a pointer to a native ANSI string,
            /// not as an inline buffer. It takes pointer size in the layout, which is 4 or 8 bytes
            /// depending on process bitness.
            /// </summary>
            public string Check;
        }

        // auth_answer2
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer2
        {
            public auth_answer auth_answ;
            /// <summary>
            /// MAX_AUTH_CODE + 1 = 7 bytes, which holds a 6-character code plus the terminator. The
            /// same +1 pattern is used for RRN (12 + 1 = 13 bytes).
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
        }

        // auth_answer3
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer3
        {
            public auth_answer auth_answ;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
            /// <summary>
            /// CARD_ID_LEN = 25 bytes inline, so at most 24 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_ID_LEN)]
            public string CardID;
        }

        // auth_answer4
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer4
        {
            public auth_answer auth_answ;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_ID_LEN)]
            public string CardID;
            public int ErrorCode;
            /// <summary>
            /// TRANSDATE_LEN = 20 bytes inline, so at most 19 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.TRANSDATE_LEN)]
            public string TransDate;
            public int TransNumber;
        }

        // auth_answer5
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer5
        {
            public auth_answer auth_answ;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_RRN + 1)]
            public string RRN;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
        }

        // auth_answer6
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer6
        {
            public auth_answer auth_answ;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_ID_LEN)]
            public string CardID;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.TRANSDATE_LEN)]
            public string TransDate;
            public int TransNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_RRN + 1)]
            public string RRN;
        }

        // auth_answer7
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer7
        {
            public auth_answer auth_answ;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_ID_LEN)]
            public string CardID;
            public int SberOwnCard;
        }

        // auth_answer8
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer8
        {
            public auth_answer auth_answ;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_ID_LEN)]
            public string CardID;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.TRANSDATE_LEN)]
            public string TransDate;
            public int TransNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_RRN + 1)]
            public string RRN;
            /// <summary>
            /// MAX_ENCR_DATA * 2 + 1 = 32 * 2 + 1 = 65 bytes inline, which is 64 characters plus
            /// the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_ENCR_DATA * 2 + 1)]
            public string EncryptedData;
        }

        // auth_answer9
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer9
        {
            /// <summary>
            /// From auth_answer9 on, the embedded base answer is named ans instead of auth_answ.
            /// The layout is the same; only the managed access path differs.
            /// </summary>
            public auth_answer ans;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_ID_LEN)]
            public string CardID;
            public int SberOwnCard;
            /// <summary>
            /// CARD_HASH_LEN = 41 bytes holds at most 40 characters plus the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_HASH_LEN)]
            public string Hash;
        }

        /// <summary>
        /// Pack = 1 removes all padding, so each field starts right after the previous one, as in
        /// the native header. Reordering fields, inserting one or changing a field's type shifts
        /// every later offset. The native side would then write into the wrong place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer10
        {
            public auth_answer ans;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_ID_LEN)]
            public string CardID;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.TRANSDATE_LEN)]
            public string TransDate;
            public int TransNumber;
            public int SberOwnCard;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_HASH_LEN)]
            public string Hash;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer11
        {
            public auth_answer ans;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_ID_LEN)]
            public string CardID;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.TRANSDATE_LEN)]
            public string TransDate;
            public int TransNumber;
            public int SberOwnCard;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_HASH_LEN)]
            public string Hash;
            /// <summary>
            /// The Track3 buffer is a literal 104 bytes, not MAX_TRACK3. Keep it at 104 while the
            /// native layout expects it, or every later field will shift.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 104)]
            public string Track3;
            /// <summary>
            /// These are 32-bit unsigned integers. With Pack = 1 they sit directly after Track3
            /// with no alignment gap.
            /// </summary>
            public UInt32 RequestID;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer12
        {
            public auth_answer ans;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_ID_LEN)]
            public string CardID;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.TRANSDATE_LEN)]
            public string TransDate;
            public int TransNumber;
            public int SberOwnCard;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_HASH_LEN)]
            public string Hash;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 104)]
            public string Track3;
            public UInt32 RequestID;
            public UInt32 Department;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_RRN + 1)]
            public string RRN;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer13
        {
            public auth_answer ans;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_ID_LEN)]
            public string CardID;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.TRANSDATE_LEN)]
            public string TransDate;
            public int TransNumber;
            public int SberOwnCard;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_HASH_LEN)]
            public string Hash;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 104)]
            public string Track3;
            public UInt32 RequestID;
            public UInt32 Department;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_RRN + 1)]
            public string RRN;
            public UInt32 CurrencyCode;
            /// <summary>
            /// The struct uses the default ANSI character set, so this char is marshalled as a
            /// single byte. Changing the struct's CharSet to Unicode would make it 2 bytes and
            /// shift the fields after it.
            /// </summary>
            public char CardEntryMode;
            /// <summary>
            /// CardName and AID each take MAX_CARD_NAME_LEN / MAX_AID_ASCII_LEN = 33 bytes, so at
            /// most 32 characters each.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_CARD_NAME_LEN)]
            public string CardName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AID_ASCII_LEN)]
            public string AID;
            /// <summary>
            /// 128 inline bytes, so error texts of 128 or more characters are cut to 127 plus the
            /// terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_FULL_ERROR_TEXT)]
            public string FullErrorText;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct auth_answer14
        {
            public auth_answer ans;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AUTH_CODE + 1)]
            public string AuthCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_ID_LEN)]
            public string CardID;
            public int ErrorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.TRANSDATE_LEN)]
            public string TransDate;
            public int TransNumber;
            public int SberOwnCard;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.CARD_HASH_LEN)]
            public string Hash;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 104)]
            public string Track3;
            public UInt32 RequestID;
            public UInt32 Department;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_RRN + 1)]
            public string RRN;
            public UInt32 CurrencyCode;
            public char CardEntryMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_CARD_NAME_LEN)]
            public string CardName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_AID_ASCII_LEN)]
            public string AID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_FULL_ERROR_TEXT)]
            public string FullErrorText;
            /// <summary>
            /// GoodsPrice and GoodsVolume are unsigned 32-bit fields, so negative values cannot be
            /// represented.
            /// </summary>
            public UInt32 GoodsPrice;
            public UInt32 GoodsVolume;
            /// <summary>
            /// MAX_GOODS_CODE + 1 = 25 bytes, enough for a 24-character code plus the terminator.
            /// GoodsName uses MAX_GOODS_NAME = 25 bytes with no +1, so at most 24 characters fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_GOODS_CODE + 1)]
            public string GoodsCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_GOODS_NAME)]
            public string GoodsName;
        }

        // payment_info_item
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct payment_info_item
        {
            /// <summary>
            /// The tag decides which of Value or the numeric content is meaningful, according to
            /// the field comments. Flags further describes the field types.
            /// </summary>
            public UInt32 dwTag; // признак какой тип извлекли из памяти может быть как строка так и целое значение
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_PAYMENT_ITEM)]
            public string Value; // значение, используется если тег - строка
            public byte Flags; // флаг типов полей
            /// <summary>
            /// A chain of items is formed through this field: the native address of the next item,
            /// or IntPtr.Zero for the last one.
            /// </summary>
            public IntPtr pNextItem; // адрес следующей структуры
        }

        // preauth_rec
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct preauth_rec
        {
            /// <summary>
            /// The preauthorization amount is unsigned 32-bit, the same width as
            /// auth_answer.Amount.
            /// </summary>
            public UInt32 Amount;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DefineConstants.MAX_RRN + 1)]
            public string RRN;
            /// <summary>
            /// 5 bytes holds the last four card digits plus the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
            public string Last4Digits;
            /// <summary>
            /// This is a 16-bit code, unlike the 32-bit ErrorCode in the answer structs.
            /// </summary>
            public UInt16 ErrorCode;
        }
        #endregion

        #region GlobalMembers
        // The main external import class
        public static class GlobalMembers
        {
            /// <summary>
            /// Every import below binds to this file name. The loader must find a build whose
            /// bitness matches the process, or the first call fails with a load error.
            /// </summary>
            private const string _pilotNtLibrary = "pilot_nt.dll";

            #region Функции работы с ридером карт

            // Необходимо использовать данный тип описания для совместности с 64-х битной версией.
            [DllImport(_pilotNtLibrary, EntryPoint = "_EnableReader", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int EnableReader(IntPtr hDestWindow, uint message);
            // Устанавливает обработчик для сообщения, извещающего, что карта считана

            [DllImport(_pilotNtLibrary, EntryPoint = "_DisableReader", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int DisableReader();
            // Отменяет установленный обработчик

            [DllImport(_pilotNtLibrary, EntryPoint = "_TestPinpad", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int TestPinpad();
            // Тест ПИН-пада. Запускает процедуру тестирования ПИН-пада. Если все прошло успешно, то нажатие на кнопку ПИН-пада отображается как '*'

            /// <summary>
            /// The native code writes into the StringBuilders' buffers, as in all the card reading
            /// calls below. Set the capacities before the call: at least 5 for Last4Digits and
            /// CARD_HASH_LEN = 41 for Hash.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_ReadCard", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ReadCard(StringBuilder Last4Digits, StringBuilder Hash);
            // Чтение реквизитов карты. Функция возвращает TRUE, если карта обработана успешно, что значит, что карта вставлена на положенное место
            // либо протянута - зависит от считывателя - в таком случае в строку Last4Digits возвращаются последние 4 цифры номера карты, а в строку Hash - ее хеш.
            // Реквизиты необходимо переслать любой специализированной системе, которая выполнит авторизацию по карте и вернет ответ.

            [DllImport(_pilotNtLibrary, EntryPoint = "_ReadCardSB", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ReadCardSB(StringBuilder Last4Digits, StringBuilder Hash);
            // Чтение реквизитов карты. Функция возвращает TRUE, если карта обработана успешно, что значит, что карта вставлена на положенное место
            // либо протянута - зависит от считывателя - в таком случае в строку Last4Digits возвращаются последние 4 цифры номера карты, а в строку Hash - ее хеш

            [DllImport(_pilotNtLibrary, EntryPoint = "_ReadCardWithType", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ReadCardWithType(StringBuilder Last4Digits, StringBuilder Hash, ref int pCardType,
                ref int pIsOwnCard);
            // Чтение реквизитов карты. Функция возвращает TRUE, если карта обработана успешно, что значит, что карта вставлена на положенное место
            // либо протянута - зависит от считывателя - в таком случае в строку Last4Digits возвращаются последние 4 цифры номера карты, а в строку Hash - ее хеш.
            // pCardType - тип карты: VISA, Mastercard, Maestro, Amex, Diners Club и т.д.
            // pIsOwnCard - признак, что карта Сбербанка (1) или другого банка (0)

            [DllImport(_pilotNtLibrary, EntryPoint = "_ReadMaskedCardWithType", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ReadMaskedCardWithType(StringBuilder PAN, StringBuilder Hash, ref int pCardType, ref int pIsOwnCard);
            // Чтение реквизитов карты. Функция возвращает TRUE, если карта обработана успешно, что значит, что карта вставлена на положенное место
            // либо протянута - зависит от считывателя.
            // PAN - сокращённый номер карты с маской на принт или как есть.
            // Hash - hash номера карты
            // pCardType - тип карты: VISA, Mastercard, Maestro, Amex, Diners Club и т.д.
            // pIsOwnCard - признак, что карта Сбербанка (1) или другого банка (0)

            [DllImport(_pilotNtLibrary, EntryPoint = "_ReadTrack2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ReadTrack2(StringBuilder Track2);
            // Чтение реквизита карты Track2. Эта функция, в отличие от предыдущих, только "выдёргивает" данные из считанной карты
            // и возвращает Track2. Используется, как правило, для считывания карт, не являющихся банковскими - например, карта лояльности.

            [DllImport(_pilotNtLibrary, EntryPoint = "_ReadCardTrack3", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ReadCardTrack3(StringBuilder Last4Digits, StringBuilder Hash, StringBuilder pTrack3);
            // Возвращает track3

            [DllImport(_pilotNtLibrary, EntryPoint = "_ReadSbercard", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ReadSbercard(StringBuilder CardNo, StringBuilder ClientName);
            // только для ДБО

            [DllImport(_pilotNtLibrary, EntryPoint = "_ReadCardAndName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ReadCardAndName(StringBuilder pTrack2, StringBuilder ValidThru, StringBuilder pName);
            // Только для ДБО. Отдает Track2, ValidThru и Name карты. Track2 отдается для обратной совместимости. ValidThru и Name -- в строковом формате.

            [DllImport(_pilotNtLibrary, EntryPoint = "_ReadCardFull", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ReadCardFull(StringBuilder CardNo, StringBuilder ValidThru);
            // только для ДБО

            [DllImport(_pilotNtLibrary, EntryPoint = "_ReadCardContext", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ReadCardContext(int dataOut);
            // только для КТТС


            [DllImport(_pilotNtLibrary, EntryPoint = "_AskCardHolderAbout", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int AskCardHolderAbout(string question, StringBuilder answer, uint answerLength);

            //функция заменяет текст в консольном меню
            [DllImport(_pilotNtLibrary, EntryPoint = "_SetGUIHandles", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int SetGUIHandles(int hText, int hEdit);
            //handles for information text and input edit, hText = 0, hEdit = 0 for reset

            [DllImport(_pilotNtLibrary, EntryPoint = "_EjectCard", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int EjectCard();
            // Вытолкнуть карту. Если в данный момент времени карта находится в терминале, то данная функция вытолкнет ее в окно приемки

            [DllImport(_pilotNtLibrary, EntryPoint = "_CaptureCard", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int CaptureCard();
            // Захватить карту. Если карта в данный момент времени находится в окне приемки, то данная функция захватит ее и затянет внутрь терминала

            [DllImport(_pilotNtLibrary, EntryPoint = "_TestCard", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int TestCard();
            // Произвести тестирование модуля считывания карт. Функция возвращает TRUE, если все нормально, карты отстрелены, проблем не возникло

            #endregion Функции работы с ридером карт

            #region Функции работы с клавиатурой

            [DllImport(_pilotNtLibrary, EntryPoint = "_OpenKeyboard", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int OpenKeyboard();
            // Открывает сессию с клавиатурой, необходимо перед любыми операциями с клавиатурой

            [DllImport(_pilotNtLibrary, EntryPoint = "_CloseKeyboard", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int CloseKeyboard();
            // Закрывает сессию с клавиатурой, завершает работу модуля клавиатуры

            [DllImport(_pilotNtLibrary, EntryPoint = "_ReadKeyboard", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ReadKeyboard();
            // Читает нажатие клавиши на клавиатуре

            #endregion Функции работы с клавиатурой

            #region Функции работы с оборудованием терминала

            [DllImport(_pilotNtLibrary, EntryPoint = "_TestHardware", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern byte TestHardware();
            // Производит тестирование всего оборудования. Если все нормально, возвращает 0

            [DllImport(_pilotNtLibrary, EntryPoint = "_PilotCloseReader", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int PilotCloseReader();
            // Закрывает драйвер считывателя карт

            #endregion Функции работы с оборудованием терминала

            #region _card_authorize, _sber_balance_inquiry и версии

            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize(string track2, ref auth_answer auth_answer);

            // Аналогично команде _card_authorize, добавлен код авторизации auth_ans.AuthCode
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize2(string track2, ref auth_answer2 auth_answer);

            /// <summary>
            /// All imports use Cdecl and an entry name with a leading underscore. Both must match
            /// the exported symbol, or the call fails to resolve or unbalances the stack.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize3", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize3(string track2, ref auth_answer3 auth_answer);
            // Аналогично card_authorize2, но добавлено новое поле
            // auth_ans.CardID -- строка, содержащая CardID карты, если он возвращен Сбербанком

            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize4", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize4(string track2, ref auth_answer4 auth_answer);
            // Аналогично card_authorize3, но добавлены параметры
            // auth_ans.ErrorCode - код ошибки эмвио транзакции, если транзакция имела такую ошибку --> см. CT_ErrNo.h
            // TransDate - дата транзакции, полученная от эмвио карты
            // TransNumber - порядковый номер транзакции

            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize5", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize5(string track2, ref auth_answer5 auth_answer);
            // Аналогично card_authorize2, но добавлен параметр auth_ans.RRN
            // Этот параметр используется при проведении возврата, ролбэка и коммита
            // Если он NULL, то по необходимости автоматически берется из BD

            // Аналогично card_authorize4, но добавлен параметр auth_ans.RRN
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize6", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize6(string track2, ref auth_answer6 auth_answer);


            // Аналогично card_authorize6, но с расширенной информацией о платеже payinfo
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize6_ext", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize6_ext(string track2, ref auth_answer6 auth_answer, ref payment_info_item payinfo);


            // Аналогично card_authorize3, но добавлены параметры
            // auth_ans.SberOwnCard - признак, что карта является картой Сбербанка
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize7", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize7(string track2, ref auth_answer7 auth_answer);

            // Аналогично card_authorize6, но добавлен параметр
            //		auth_ans.EncryptedData - зашифрованные данные
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize8", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize8(string track2, ref auth_answer8 auth_answer);

            // МУЛЬТИ-ДИСТРИБЬЮЦИЯ!!!
            // Аналогично card_authorize8, но добавлены параметры
            //		pPreAuthList - указатель на цепочку предавторизаций, если нет, то NULL
            //		NumAuths - количество авторизаций в цепочке preauth_list
            //		CardId получен с карты именно для данной дистрибюции
            // используется только как окончание мульти дистрибюции при выходе с грубой ошибкой для уже отправленных
            // дистрибюций.
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_complete_multi_auth8", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_complete_multi_auth8(string track2, ref auth_answer8 auth_ans, preauth_rec[] pPreAuthList, int NumAuths);

            // Аналогично card_authorize7, но добавлен параметр
            //    get_ans.Hash - hash карты.
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize9", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize9(string track2, ref auth_answer9 auth_answer);

            // То же, что card_authorize9, но добавлены параметры
            //    get_ans.ErrorCode, get_ans.TransDate, get_ans.TransNumber
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize10", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize10(string track2, ref auth_answer10 auth_answer);

            // То же, что card_authorize10, но добавлены параметры get_ans.Track3 и get_ans.RequestID
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize11", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize11(string track2, ref auth_answer11 auth_answer);

            // То же, что card_authorize11, но добавлены параметры get_ans.Department и get_ans.RRN
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize12", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize12(string track2, ref auth_answer12 auth_answer);

            // То же, что card_authorize12, но добавлены параметры get_ans.CurrencyCode, CardEntryMode, CardName, AID и FullErrorText
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize13", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize13(string track2, ref auth_answer13 auth_answer);

            // То же, что card_authorize13, но добавлены параметры payinfo - содержит расширенную
            // информацию при платеже, в том числе данные для чека: сведения о карте эмитента и данные о
            // покупке - цена, кол-во, название товара, код товара.
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize14", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize14(string track2, ref auth_answer14 auth_answer, ref payment_info_item payinfo);

            // То же, что card_authorize14, но добавлены параметры dataIn, dataOut - интерфейс терминального
            // контекста. Установка и/или чтение параметров терминального контекста производится при помощи API
            // функций при помощи тех же параметров (dataIn, dataOut). В начале сеанса работы с терминалом
            // необходимо сохранить результат выполнения  функции ctxAlloc (переменная ctx). Этот результат
            // будет использоваться для создания параметров dataIn, dataOut
            [DllImport(_pilotNtLibrary, EntryPoint = "_card_authorize15", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int card_authorize15(string track2, ref auth_answer14 auth_answer, ref payment_info_item payinfo, int dataIn, int dataOut);

            #endregion _card_authorize, _sber_balance_inquiry и версии

            #region Функции ДБО

            /// <summary>
            /// The native code writes into the StringBuilder's buffer. Set its capacity before the
            /// call to at least the terminal ID length plus the terminator, for example MAX_TERM +
            /// 1 = 9, or the text is cut or overruns.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_GetTerminalID", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int GetTerminalID(StringBuilder pTerminalID);

            /// <summary>
            /// The shared auth_answer is filled on return. Its RCode and AMessage carry the outcome
            /// alongside the int return value.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_ServiceMenu", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ServiceMenu(ref auth_answer auth_answer);

            /// <summary>
            /// Day closing reports through the same base answer struct as authorization.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_close_day", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int close_day(ref auth_answer auth_answer);

            /// <summary>
            /// iParams is passed as a read-only ANSI string.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_close_day_info", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int close_day_info(ref auth_answer auth_answer, string iParams);

            /// <summary>
            /// Statistics are returned through the base answer, the same way as close_day.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_get_statistics", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int get_statistics(ref auth_answer auth_answer);

            #endregion Функции ДБО

            #region Функции binding модуля libpilot_nt

            /// <summary>
            /// The version is returned as a raw unsigned number; how it is encoded is defined by
            /// the native side.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_GetVer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern uint GetVer();

            /// <summary>
            /// The configuration text is passed in as a read-only ANSI string.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_SetConfigData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int SetConfigData(string pConfData);

            /// <summary>
            /// Done returns nothing, so failure cannot be detected from the managed side. The name
            /// suggests an end-of-work call, so other calls placed after it are outside what the
            /// library declares.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_Done", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern void Done();

            #endregion Функции binding модуля libpilot_nt

            #region Функции работы с длинными транзакциями

            /// <summary>
            /// The amount and auth code are passed as given. The native side matches them to the
            /// transaction being suspended, rolled back or committed, so pass the same values the
            /// authorization returned.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_SuspendTrx", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int SuspendTrx(uint dwAmount, string pAuthCode);
            // Приостановка транзакции

            [DllImport(_pilotNtLibrary, EntryPoint = "_RollbackTrx", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int RollbackTrx(uint dwAmount, string pAuthCode);
            // Откат транзакции в любой момент времени

            [DllImport(_pilotNtLibrary, EntryPoint = "_CommitTrx", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int CommitTrx(uint dwAmount, string pAuthCode);
            // Коммит транзакции

            [DllImport(_pilotNtLibrary, EntryPoint = "_AddMerchantCheque", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int AddMerchantCheque(uint dwQueryRequestID, string pCheque);
            // Добавление чека

            [DllImport(_pilotNtLibrary, EntryPoint = "_AbortTransaction", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int AbortTransaction();
            // Операции aborts. Очистить память текущей транзакции

            #endregion Функции работы с длинными транзакциями

            #region pilot commands
            [DllImport(_pilotNtLibrary, EntryPoint = "_ctxAlloc", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ctxAlloc();
            /// <summary>
            /// Release each handle from ctxAlloc exactly once, and use no handle after it has been
            /// freed. ctxClear only empties the context and keeps the handle valid.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_ctxFree", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern void ctxFree(int ctx);
            /// <summary>
            /// Clearing keeps the handle allocated, so one context can be reused between calls of
            /// card_authorize15.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_ctxClear", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern void ctxClear(int ctx);
            /// <summary>
            /// name selects the parameter, and EParameterName values are passed as their underlying
            /// int. Keep the enum values in step with the native numbering.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_ctxSetString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ctxSetString(int ctx, EParameterName name, string str);
            /// <summary>
            /// Sets an integer parameter such as PAR_CARD_TYPE or PAR_OWN_CARD.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_ctxSetInt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ctxSetInt(int ctx, EParameterName name, int val);
            /// <summary>
            /// Pass ref to the first element of a byte array and set sz to the number of bytes to
            /// copy. The native side sees only the address, so sz must not exceed the array length.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_ctxSetBinary", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ctxSetBinary(int ctx, EParameterName name, ref byte val, int sz);
            /// <summary>
            /// sz is the size of the receiving buffer, the capacity of the StringBuilder. Values
            /// longer than sz cannot be returned in full.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_ctxGetString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ctxGetString(int ctx, EParameterName name, StringBuilder str, int sz);
            /// <summary>
            /// The integer value is written through pVal. The return value reports the call result,
            /// not the parameter.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_ctxGetInt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ctxGetInt(int ctx, EParameterName name, ref int pVal);
            /// <summary>
            /// MAXSIZE is the capacity starting at the ref byte, and pOutSz receives the actual
            /// length. The array behind pVal must hold at least MAXSIZE bytes.
            /// </summary>
            [DllImport(_pilotNtLibrary, EntryPoint = "_ctxGetBinary", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ctxGetBinary(int ctx, EParameterName name, ref byte pVal, ref int pOutSz, int MAXSIZE);
            #endregion
        } // End of GlobalMembers
        #endregion

        #region Результаты запросов к API Сбербанка
        /// <summary>
        /// Результат запроса к API Сбербанка.
        /// </summary>
        public class SberbankResult
        {
            /// <summary>
            /// True - результат операции получен и обработан корректно; false - операция завершилась неудачей.
            /// </summary>
            public bool Success { get; set; }
            /// <summary>
            /// Код ошибки SBRF. 0 - при Success = true.
            /// </summary>
            public int ErrorCode { get; set; }
            /// <summary>
            /// Текст сообщения об ошибке.
            /// </summary>
            public string ErrorMessage { get; set; }
        }
        /// <summary>
        /// Результат запроса к API Сбербанка.
        /// </summary>
        public class SberbankResult<T> : SberbankResult
        {
            /// <summary>
            /// Значение, возвращаемое операцией. Только в случае Success = true.
            /// </summary>
            public T Result { get; set; }
        }
        #endregion
    }
}
