namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// What a silent start (no window) needs to initialise a new domain.
    /// </summary>
    public class SilentInitializationInfos
    {
    }
}
