using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>The plot kind ids (PV.Plot.PVPlotKindId) the plot cutter tells main plots from secondary plots by.</summary>
    public enum KindId
    {
        MainPlot = PVPlotKinds.Main,
        SecondaryPlot = PVPlotKinds.Secondary
    }
}
