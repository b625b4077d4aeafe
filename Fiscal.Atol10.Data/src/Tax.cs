namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Ставка НДС
    /// </summary>
    public class Tax
    {
    }
}
