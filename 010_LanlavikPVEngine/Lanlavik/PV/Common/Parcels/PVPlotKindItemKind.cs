using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>
    /// Stored plot kinds (PV.Plot.PVPlotKindId), item by item; the values are those of PVPlotKinds.
    /// </summary>
    public enum PVPlotKindItemKind
    {
        PVPlotKindMainPlot_None = PVPlotKinds.Main,
        // A copied plot is a secondary plot, copied from the main plot of its parcel.
        PVPlotKindCopiedPlot_None = PVPlotKinds.Secondary
    }
}
