namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The chart the plot synthesis shows (column ChartKindId of PV.PlotSynthesisSettings).</summary>
    public enum ChartKind
    {
        Undefined = 0,
        Plot = 1,
        Economic = 2,
        Operation = 3,
        HarvestEconomic = 4,
        HarvestCost = 5,
    }
}
