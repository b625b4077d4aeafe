/*
 * Gathers constants of several unrelated groups into one enum, told apart only by name prefix;
 * because groups reuse numbers, a value alone does not identify which constant was meant.
 */
namespace Fiscal.Shtrih.Data
{
    public enum JposConst
    {
        /// <summary>
        /// The JposE* codes run from 101 to 115, just above Jposerr at 100, and the 28x codes sit
        /// above Jposerrext at 200.
        /// </summary>
        Jposerr = 100,
        Jposerrext = 200,
        JposBcDecimal = 2,
        JposBcNibble = 1,
        JposBcNone = 0,
        JposCfvFirmwareDifferent = 4,
        JposCfvFirmwareNewer = 3,
        JposCfvFirmwareOlder = 1,
        JposCfvFirmwareSame = 2,
        JposCfvFirmwareUnknown = 5,
        JposChExternal = 2,
        JposChInteractive = 3,
        JposChInternal = 1,
        JposEfirmwareBadFile = 281,
        JposElInput = 2,
        JposElInputData = 3,
        JposElOutput = 1,
        JposErClear = 12,
        JposErContinueinput = 13,
        JposErRetry = 11,
        JposEstatsDependency = 282,
        JposEstatsError = 280,
        JposEBusy = 113,
        JposEClaimed = 102,
        JposEClosed = 101,
        JposEDeprecated = 115,
        JposEDisabled = 105,
        JposEExists = 110,
        JposEExtended = 114,
        JposEFailure = 111,
        JposEIllegal = 106,
        JposENoexist = 109,
        JposENohardware = 107,
        JposENoservice = 104,
        JposENotclaimed = 103,
        JposEOffline = 108,
        JposETimeout = 112,
        /// <summary>
        /// The only negative member, so it cannot equal any other value here.
        /// </summary>
        JposForever = -1,
        JposPnDisabled = 0,
        JposPnEnabled = 1,
        JposPrAdvanced = 2,
        JposPrNone = 0,
        JposPrStandard = 1,
        /// <summary>
        /// The JposPs* values equal the JposSuePower* values from 2001 to 2004, so Enum.ToString on
        /// such a value may give either name.
        /// </summary>
        JposPsOff = 2002,
        JposPsOffline = 2003,
        JposPsOffOffline = 2004,
        JposPsOnline = 2001,
        JposPsUnknown = 2000,
        /// <summary>
        /// JposSuccess shares 0 with JposBcNone, JposPnDisabled and JposPrNone, so
        /// default(JposConst) compares equal to all four.
        /// </summary>
        JposSuccess = 0,
        JposSuePowerOff = 2002,
        JposSuePowerOffline = 2003,
        JposSuePowerOffOffline = 2004,
        JposSuePowerOnline = 2001,
        JposSueUfComplete = 2200,
        JposSueUfCompleteDevNotRestored = 2205,
        JposSueUfFailedDevNeedsFirmware = 2203,
        JposSueUfFailedDevOk = 2201,
        JposSueUfFailedDevUnknown = 2204,
        JposSueUfFailedDevUnrecoverable = 2202,
        JposSueUfProgress = 2100,
        /// <summary>
        /// Device states as read from IShtrihFiscalPrinter.State.
        /// </summary>
        JposSBusy = 3,
        JposSClosed = 1,
        JposSError = 4,
        JposSIdle = 2
    }
}
