using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Plot kind ids (PV.Plot.PVPlotKindId) the fertilizing prints look for the secondary crop of a plot by (the
    /// secondary culture is a secondary plot).
    /// </summary>
    public enum PlotKindBase
    {
        CultureSecondaire = PVPlotKinds.Secondary
    }
}
