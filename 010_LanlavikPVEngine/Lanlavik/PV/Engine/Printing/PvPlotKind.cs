using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Plot kinds as the variety cost print names them: the undersown plot of a main plot (PV.Plot.PVPlotKindId).</summary>
    public enum PvPlotKind
    {
        Undersown = PVPlotKinds.Secondary
    }
}
