namespace Fiscal
{
    /// <summary>
    /// Print is 0, so unset means print.
    /// </summary>
    public enum PrintBankReceiptMode
    {
        /// <summary>
        /// Печатать на принтере
        /// </summary>
        Print = 0,
        /// <summary>
        /// Не печатать
        /// </summary>
        NotPrint = 1
    }
}
