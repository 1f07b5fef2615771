namespace Lanlavik.PV.Common.Settings
{
    /// <summary>A user's account on the Meteus weather service (PV.MeteusSettings); the password is stored encrypted.</summary>
    public class MeteusSettings : SettingsBase
    {
        public string Email { get; set; }

        public string Password { get; set; }
    }
}
