namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Код маркировки
    /// </summary>
    public class MarkingCode
    {
    }
}
