namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Параметры подключения к ОФД
    /// </summary>
    public class OfdParams
    {
    }
}
