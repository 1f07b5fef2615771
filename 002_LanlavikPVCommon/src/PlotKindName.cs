using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common
{
    /// <summary>The plot kinds of the surface units settings, by name (PlotKindSurfaceUnit.PlotKindId): the plots' kind, as
    /// the harvest cockpit reads the plots' surface unit.</summary>
    public enum PlotKindName
    {
        Plot_Type = PlotKindSurfaceUnitType.Plot
    }
}
