namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние смены (в написании драйвера)
    /// </summary>
    public enum Shift
    {
        closed,
        opened,
        expired
    }
}
