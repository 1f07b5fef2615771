namespace Lanlavik.PV.Common.List.PlotKind
{
    /// <summary>The kind of a plot as PV.Plot.PVPlotKindId stores it: Production is the main (production) plot.</summary>
    public enum PlotKinds
    {
        Production = 1
    }
}
