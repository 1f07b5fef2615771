using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// The plot kinds the PER norm-crop load takes (PV.Plot.PVPlotKindId): normal (main), mixed (secondary) and silo plots.
    /// No plot kind of the first commit names the silo plot; its number is chosen here, past the kinds' flags.
    /// </summary>
    public enum PlotTypeEnum
    {
        Normal = PVPlotKinds.Main,
        Mixed = PVPlotKinds.Secondary,
        Silo = 1 << 26
    }
}
