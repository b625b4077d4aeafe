namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Тип элемента чека
    /// </summary>
    public enum CheckElementType
    {
    }
}
