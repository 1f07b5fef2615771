using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels
{
    /// <summary>
    /// Loads the lookup plots from the server by block: the plots of the filter after its LastLoadedId (the first block
    /// when it is empty).
    /// </summary>
    public static class ParcelsHelper
    {
        /// <summary>The plots of the filter's block, with the number of blocks the filter's plots make.</summary>
        public static List<LookupPlot> GetPlots(LookupPlotFilter filter, out int count, out BusinessResult businessResult)
        {
            LookupPlotCollection plots = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadPlotsByBlock(filter, out count, out businessResult);
            return plots == null ? new List<LookupPlot>() : new List<LookupPlot>(plots);
        }

        /// <summary>The plots of the filter's block, with the result of their load.</summary>
        public static (BusinessResult BusinessResult, List<LookupPlot> Value) GetPlots(LookupPlotFilter filter)
        {
            List<LookupPlot> plots = GetPlots(filter, out _, out BusinessResult businessResult);
            return (businessResult, plots);
        }
    }
}
