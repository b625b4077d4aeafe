namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Фаза жизни ФН
    /// </summary>
    public enum FnLivePhase
    {
    }
}
