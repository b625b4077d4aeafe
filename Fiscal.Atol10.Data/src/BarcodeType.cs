namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Тип штрихкода
    /// </summary>
    public enum BarcodeType
    {
    }
}
