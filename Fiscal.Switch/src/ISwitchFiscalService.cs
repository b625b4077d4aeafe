namespace Fiscal.Switch
{
    /// <summary>
    /// The fiscal service that routes each call to the printer family chosen in settings.
    /// </summary>
    public interface ISwitchFiscalService : IFiscalService
    {
    }
}
