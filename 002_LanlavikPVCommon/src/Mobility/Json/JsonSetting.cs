namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>The settings and rights sent to the mobile application (one element of JsonFolderDataExchange.Settings).</summary>
    public class JsonSetting
    {
        public int ActionRight { get; set; }

        public bool HarvestRight { get; set; }

        public bool EconomicRight { get; set; }

        public bool DocumentRight { get; set; }
    }
}
