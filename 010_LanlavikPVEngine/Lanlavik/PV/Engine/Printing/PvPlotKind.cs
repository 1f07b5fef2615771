using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Plot kinds as the variety cost print and the ferti method computation name them (PV.Plot.PVPlotKindId):
    /// the arable-land (main) plot, and the undersown plot of a main plot, the grass sown under its crop.</summary>
    public enum PvPlotKind
    {
        Undersown = PVPlotKinds.Secondary,
        ArableLand = PVPlotKinds.Main,
        Grass = Undersown
    }
}
