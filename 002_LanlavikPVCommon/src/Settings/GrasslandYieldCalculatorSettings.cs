namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Settings of the grassland yield calculator (PV.GrasslandYieldCalculatorSettings): whether the average yield is updated.</summary>
    public class GrasslandYieldCalculatorSettings : SettingsBase
    {
        public bool UpdateAverageYield { get; set; }
    }
}
