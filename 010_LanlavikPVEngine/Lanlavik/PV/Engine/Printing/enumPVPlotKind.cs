using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Plot kinds as the operation detail print names them (PV.Plot.PVPlotKindId).</summary>
    public enum enumPVPlotKind
    {
        PreviousUndersownPlot = PVPlotKinds.PreviousUndersown
    }
}
