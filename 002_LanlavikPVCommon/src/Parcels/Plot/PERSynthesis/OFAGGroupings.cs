namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The OFAG groupings of crops the PER synthesis sums surfaces by (read from the crops' grouping id).</summary>
    public enum OFAGGroupings
    {
        Undefined = 0,
        MarketGardening = 1,
        IndustrialCrops = 2,
        LegumeForeCropsAndGreenManure = 3,
        Fallow = 4
    }
}
