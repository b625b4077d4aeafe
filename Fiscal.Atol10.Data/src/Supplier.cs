namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Информация о поставщике
    /// </summary>
    public class Supplier
    {
    }
}
