using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Entities
{
    /// <summary>Plot kind ids (PV.Plot.PVPlotKindId) the economic prints join the undersown plot of a main plot by.</summary>
    public enum PVPlotKindId
    {
        Undersown = PVPlotKinds.Secondary
    }
}
