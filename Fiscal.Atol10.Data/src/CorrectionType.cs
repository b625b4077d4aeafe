namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Тип коррекции
    /// </summary>
    public enum CorrectionType
    {
    }
}
