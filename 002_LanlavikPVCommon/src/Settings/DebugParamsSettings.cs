namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Debug parameters of a domain: a set of key/value items (null when the set has no value rows).</summary>
    public class DebugParamsSettings : SettingsBase
    {
        public DebugParamsItemCollection DebugParamsItems { get; set; }
    }
}
