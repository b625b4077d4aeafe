namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Параметры ККТ
    /// </summary>
    public class KktParams
    {
    }
}
