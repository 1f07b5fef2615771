using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Plot kind ids (PV.Plot.PVPlotKindId) the supply plot action print tells an undersown plot apart by; an undersown
    /// plot is stored as a secondary plot.
    /// </summary>
    public enum PVPlotKindEnum
    {
        Undersown = PVPlotKinds.Secondary
    }
}
