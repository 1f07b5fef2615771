/*
 * Loads chart data for plots. Fertilization items are loaded by plot id with a fertiRight flag.
 * Cost, home and profitability items are loaded by a support id. Home and profitability also take
 * a caller-supplied area, and home also takes a surface unit symbol.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Graph;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    /// <summary>Contract of the service PlotGraphService.</summary>
    public interface IPlotGraphService
    {
        BusinessResult<PlotGraphFertiItemCollection> LoadFerti(Guid plotId, Boolean fertiRight);

        BusinessResult<PlotGraphCostItemCollection> LoadCost(Guid supportId);

        BusinessResult<PlotGraphHomeItem> LoadHome(Guid supportId, decimal area, string unitSurfaceSymbol);

        BusinessResult<PlotGraphProfitabilityItem> LoadProfitability(Guid supportId, decimal area);
    }
}
