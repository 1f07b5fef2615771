namespace Lanlavik.PV.Common.Settings
{
    /// <summary>One debug parameter: its key (code), value and description.</summary>
    public class DebugParamsItem
    {
        public string ParameterKey { get; set; }

        public string ParameterValue { get; set; }

        public string Description { get; set; }
    }
}
