using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Defaults of a new printing zone (PV.PrintingZoneSettings): its format, scale and whether north is up.</summary>
    public class PrintingZoneSettings : SettingsBase
    {
        public PredefinedPrintingFormats PrintingFormat { get; set; }

        public double? Scale { get; set; }

        public bool IsNorthOriented { get; set; }
    }
}
