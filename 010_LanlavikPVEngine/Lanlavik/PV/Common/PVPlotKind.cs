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
        /// <summary>The plots the norm-crop and sales prints count: main plots, secondary plots, and the stored kind
        /// of a main plot taken with its associated plots.</summary>
        PGI = MainPlot,
        PGS = Undersownplot,
        PGIEtALRARIX = PVPlotKinds.Generic,
        Trace = PVPlotKinds.Trace,
        PreviousUndersownPlot = Undersownplot,
        /// <summary>The plots whose crops run past a date (the plot DAL's crop and intercrop plots).</summary>
        Crop = MainPlot,
        InterCrop = PVPlotKinds.CIP,
        /// <summary>The plots the advice list of the farms counts: the main plots and the secondary plots (a pasture
        /// kind is not in the first commit: the secondary plot is chosen).</summary>
        Parcel = MainPlot,
        Pasture = Undersownplot,
        /// <summary>The import's names of the stored kinds of the plots a subscription holds.</summary>
        Main = PVPlotKinds.Main,
        Secondary = PVPlotKinds.Secondary,
        PreviousUndersown = PVPlotKinds.PreviousUndersown
    }
}
