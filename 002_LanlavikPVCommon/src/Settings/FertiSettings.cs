namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Fertilisation settings as the screens see them (the domain part).</summary>
    public class FertiSettings : SettingsBase
    {
        public FertiDomainSettings FertiDomainSettings { get; set; }
    }
}
