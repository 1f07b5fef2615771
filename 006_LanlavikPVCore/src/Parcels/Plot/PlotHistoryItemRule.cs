/*
 * Builds a yield-per-surface unit label such as "t/ha". A null yield unit gives null, while a null
 * surface unit leaves the part after the slash empty.
 */
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class PlotHistoryItemRule
    {
        public static string GetRealizedYieldUnitToPlotSurfaceSymbol(LookupUnit realizedYieldUnit, LookupUnit plotSurfaceLookupUnit)
        {
            return realizedYieldUnit == null ? null : realizedYieldUnit.Symbol + "/" + plotSurfaceLookupUnit?.Symbol;
        }
    }
}
