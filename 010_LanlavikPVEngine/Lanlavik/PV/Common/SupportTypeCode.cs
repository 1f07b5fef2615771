using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common
{
    /// <summary>Kind of support the cost prints join as the undersown plot of a main plot (its PV.Plot.PVPlotKindId).</summary>
    public enum SupportTypeCode
    {
        Undersown = PVPlotKinds.Secondary
    }
}
