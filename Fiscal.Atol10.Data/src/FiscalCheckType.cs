namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Тип чека
    /// </summary>
    public enum FiscalCheckType
    {
    }
}
