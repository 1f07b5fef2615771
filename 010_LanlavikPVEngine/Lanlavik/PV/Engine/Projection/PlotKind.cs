using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Projection
{
    /// <summary>
    /// Plot kind ids (PV.Plot.PVPlotKindId) the plot action print joins the undersown plot of a main plot by; an
    /// undersown plot is stored as a secondary plot.
    /// </summary>
    public enum PlotKind
    {
        PlotUnderSown = PVPlotKinds.Secondary
    }
}
