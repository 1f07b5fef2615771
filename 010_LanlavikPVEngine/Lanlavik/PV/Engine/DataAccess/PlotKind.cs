using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Plot kinds as the plot/action/supply load binds them (PV.Plot.PVPlotKindId): the main plot, and the plot
    /// associated with it (the undersown crop sown after it).
    /// </summary>
    public enum PlotKind
    {
        Main = PVPlotKinds.Main,
        Associated = PVPlotKinds.NextUndersown
    }
}
