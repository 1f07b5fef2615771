using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Access to the specification diagnosis web service (table PV.SpecificationDiagnosisSettings): its address, login, password (decrypted) and whether exchanges are logged.</summary>
    public class SpecificationDiagnosisSettings : SettingsBase
    {
        public string Url { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public bool IsLoggingActivated { get; set; }
    }
}
