namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the environmental indicators: additional information and nitrogen only (0/1).
    /// </summary>
    public class EnvironmentalIndicatorsPrintingSettings : PrintingSettingsBase
    {
        public short IsAdditionalInfosDisplay { get; set; }

        public short IsNDisplayOnly { get; set; }
    }
}
