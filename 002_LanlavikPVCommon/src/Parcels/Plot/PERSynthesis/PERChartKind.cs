namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The charts of the PER synthesis: the global one, the PER, the Suisse-Bilanz and the PLVH balances.</summary>
    public enum PERChartKind
    {
        Global = 0,
        PER = 1,
        SuissBilanz = 2,
        PLVH = 3,
        GHGEmissionsCock = 4
    }
}
