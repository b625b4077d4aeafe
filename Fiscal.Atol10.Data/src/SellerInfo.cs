namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Информация об организации
    /// </summary>
    public class SellerInfo
    {
    }
}
