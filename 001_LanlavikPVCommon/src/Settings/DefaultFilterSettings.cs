namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// The filter settings applied by default to the lists of the client (user's and administrator's).
    /// </summary>
    public class DefaultFilterSettings
    {
    }
}
