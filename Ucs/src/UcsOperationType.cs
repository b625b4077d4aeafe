namespace Ucs
{
    /// <summary>
    /// Messages of the terminal protocol; UcsMessage maps each to its class and code.
    /// </summary>
    public enum UcsOperationType
    {
        Payment,
        Credit,
        ReversalOfSale,
        GetTransactionDetails,
        FinalizeDayTotalsRequest,
        GetReport,
        Login,
        PrintLine,
        InitialResponseOK,
        InitialResponseRequiresLoginFirst,
        InitialResponseNoPreviousTransactionWithThisNumber,
        InitialResponseErrorParsingRequest,
        AuthorizationResponse
    }
}
