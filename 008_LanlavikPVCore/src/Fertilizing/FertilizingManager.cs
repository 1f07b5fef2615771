using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Updates of the fertilization data that the client asks of the fertilizing service.
    /// </summary>
    public static class FertilizingManager
    {
        /// <summary>
        /// Brings the fertilizing actions of the ferti plots up to date with their computed proposals (the actions'
        /// computed status), block by block of the ferti form settings' plot count, as the ferti screen updates the
        /// actions of a grouped input.
        /// </summary>
        /// <param name="fertiPlots">the ferti plots whose actions are updated</param>
        /// <returns>the ferti plots the service updated, and its messages; the blocks stop at the first failing one</returns>
        public static BusinessResult<FertiPlotCollection> UpdateFertiPlotActionByBlock(FertiPlotCollection fertiPlots)
        {
            var result = new BusinessResult<FertiPlotCollection> { Value = new FertiPlotCollection() };
            int plotCountByBlock = SettingsManager.GetSettings<FertiFormSettings>().PlotCountByBlock;

            foreach (FertiPlotCollection fertiPlotBlock in new CommonRule().GetListOfEntitiesByBlock<FertiPlot, FertiPlotCollection>(fertiPlots, plotCountByBlock))
            {
                FertiPlotCollection updatedFertiPlots = ServiceProviderHelper<IFertiService>.Instance.UpdateFertilizingActions((PlotCollection)null, fertiPlotBlock, ActionStatuses.Computed, out BusinessResult businessResult);
                result.Merge(businessResult);
                if (!result.IsSuccess)
                {
                    return result;
                }

                if (updatedFertiPlots != null)
                {
                    result.Value.AddRange(updatedFertiPlots);
                }
            }

            return result;
        }
    }
}
