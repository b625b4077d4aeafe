namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Тип расчета
    /// </summary>
    public enum CheckPaymentType
    {
    }
}
