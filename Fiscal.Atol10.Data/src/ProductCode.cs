namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Код товара
    /// </summary>
    public class ProductCode
    {
    }
}
