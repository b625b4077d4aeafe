namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Способ расчета
    /// </summary>
    public enum PaymentMethod
    {
    }
}
