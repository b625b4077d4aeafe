namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Предмет расчета
    /// </summary>
    public enum PaymentObject
    {
    }
}
