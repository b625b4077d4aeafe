namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Система налогообложения
    /// </summary>
    public enum TaxationType
    {
    }
}
