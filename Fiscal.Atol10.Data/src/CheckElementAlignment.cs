namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Выравнивание (в написании драйвера)
    /// </summary>
    public enum CheckElementAlignment
    {
        left,
        center,
        right
    }
}
