namespace Fiscal
{
    /// <summary>
    /// Print is 0, so an unset mode prints. ByRequest leaves printing to a per-receipt choice.
    /// </summary>
    public enum PrintReceiptMode
    {
        /// <summary>
        /// Печтать
        /// </summary>
        Print = 0,

        /// <summary>
        /// Только по электронной почте
        /// </summary>
        OnlyElectronically = 1,

        /// <summary>
        /// По требованию
        /// </summary>
        ByRequest = 2
    }
}
