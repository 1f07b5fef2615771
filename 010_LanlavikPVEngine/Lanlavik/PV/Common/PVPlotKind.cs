using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Kinds of plot as the undersown-plot print names them (stored in PV.Plot.PVPlotKindId): the main plot, the
    /// secondary plot it takes as its undersown plot, and the next undersown plot.
    /// </summary>
    public enum PVPlotKind
    {
        MainPlot = PVPlotKinds.Main,
        Undersownplot = PVPlotKinds.Secondary,
        NextUndersownPlot = PVPlotKinds.NextUndersown,
        /// <summary>A plot of the farm's parcel plan.</summary>
        Plot = MainPlot,
        Inside = Plot,
        Trace = PVPlotKinds.Trace
    }
}
