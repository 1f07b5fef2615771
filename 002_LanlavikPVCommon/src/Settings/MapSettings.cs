namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Map settings as the screens see them: the domain part and the user part, loaded and saved together.</summary>
    public class MapSettings : SettingsBase
    {
        public MapDomainSettings MapDomainSettings { get; set; }

        public MapUserSettings MapUserSettings { get; set; }
    }
}
