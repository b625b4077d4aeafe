namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Режим переноса текста
    /// </summary>
    public enum CheckElementWrap
    {
    }
}
