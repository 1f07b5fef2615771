namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Action settings as the screens see them: the domain part and the user part, loaded and saved together.</summary>
    public class ActionSettings : SettingsBase
    {
        public ActionDomainSettings ActionDomainSettings { get; set; }

        public ActionUserSettings ActionUserSettings { get; set; }
    }
}
