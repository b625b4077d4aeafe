namespace Fiscal
{
    /// <summary>
    /// Starts at 1, so a zeroed PrinterDriver matches no driver and must be treated as not
    /// selected.
    /// </summary>
    public enum PrinterDriver
    {
        /// <summary>
        /// Драйвер Shtrih
        /// </summary>
        Shtrih = 1,

        /// <summary>
        /// Драйвер Lanvarel
        /// </summary>
        Lanvarel = 2,
        /// <summary>
        /// Has no connection settings property in IFiscalSettingsRepository.
        /// </summary>
        Modulkassa = 3,

        /// <summary>
        /// Драйвер Atol10
        /// </summary>
        Atol10 = 4,

        /// <summary>
        /// Драйвер VikiPrint
        /// </summary>
        VikiPrint = 5
    }
}
