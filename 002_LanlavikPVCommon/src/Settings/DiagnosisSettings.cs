namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Diagnosis settings as the screens see them (the domain part).</summary>
    public class DiagnosisSettings : SettingsBase
    {
        public DiagnosisDomainSettings DiagnosisDomainSettings { get; set; }
    }
}
