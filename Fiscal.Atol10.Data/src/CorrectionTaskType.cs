namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Тип операции коррекции
    /// </summary>
    public enum CorrectionTaskType
    {
    }
}
