using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Entities
{
    /// <summary>
    /// Plot kind ids (PV.Plot.PVPlotKindId) the OFAG prints select plots by: the plots of the PAC declaration are the
    /// main plots, and the next undersown plots are left out of a plot's history; the harvest years of the action
    /// synthesis leave the trace plots out.
    /// </summary>
    public enum PlotKind
    {
        PlotPAC = PVPlotKinds.Main,
        NextUndersown = PVPlotKinds.NextUndersown,
        TRACE = PVPlotKinds.Trace,
        /// <summary>The untreated-zone (ZNT) plots attached to a main plot, which take its specifications.</summary>
        ZNTPlot = PVPlotKinds.Secondary,
        // The kinds whose destruction date a plot update keeps (ticket #2182): temporary crops and seed-culture plots.
        TemporaryCrop = PVPlotKinds.TP,
        SeedCultureSchool = PVPlotKinds.Seeding
    }
}
