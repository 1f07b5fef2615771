using Lanlavik.Data;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Loads the settings of one kind for a context level, falling back to the lower levels
    /// (user, then domain, then vendor) when the level asked for has none.
    /// </summary>
    public interface ISettingsLoader
    {
        SettingsBase LoadSettings(PVContextLevel level, out BusinessResult businessResult);
    }
}
