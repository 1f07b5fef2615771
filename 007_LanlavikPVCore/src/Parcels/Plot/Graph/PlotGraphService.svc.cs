using System;

using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Graph;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
	/// <summary>
    /// A class for PV Plot Graph Service management
    /// </summary>
    public class PlotGraphService : IPlotGraphService, Lanlavik.ServiceModel.IServiceBase
    {
        #region IPlotGraphService Members

        /// <summary>
        /// Load ferti graph data
        /// </summary>
        public BusinessResult<PlotGraphFertiItemCollection> LoadFerti(Guid plotId, Boolean fertiRight)
        {
            return PlotGraphDalService.LoadFerti(plotId, fertiRight);
        }

        /// <summary>
        /// Load cost graph data
        /// </summary>
        public BusinessResult<PlotGraphCostItemCollection> LoadCost(Guid supportId)
        {
            return PlotGraphDalService.LoadCosts(supportId);
        }

        /// <summary>
        /// Load Home graph data
        /// </summary>
        public BusinessResult<PlotGraphHomeItem> LoadHome(Guid supportId, decimal area, string unitSurfaceSymbol)
        {
            return PlotGraphDalService.LoadHome(supportId, area, unitSurfaceSymbol);
        }


        /// <summary>
        /// Load profitability graph data
        /// </summary>
        public BusinessResult<PlotGraphProfitabilityItem> LoadProfitability(Guid supportId, decimal area)
        {
            return PlotGraphDalService.LoadProfitability(supportId, area);
        }
        #endregion IPlotGraphService Members
    }
}
