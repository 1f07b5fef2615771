using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Tfi;

namespace Lanlavik.PV.Core.Tfi
{
    /// <summary>
    /// Has the TFI (treatment frequency index) of a harvest year computed by the TFI manager service, for the farms whose
    /// supply actions it finds to process.
    /// </summary>
    public class Helper
    {
        /// <summary>The TFI manager service the computation is asked of.</summary>
        public ITfiManagerService ITfiManagerService { get; set; }

        /// <summary>
        /// Finds the farms of the harvest year (among those given) holding supply actions to process, then has the TFI of
        /// their plots computed, one harvest year at a time, the year checked against the ministry service.
        /// </summary>
        /// <param name="harvestYear">The harvest year.</param>
        /// <param name="farmIds">The farms.</param>
        /// <returns>The violations met.</returns>
        public BusinessResult Compute(HarvestYear harvestYear, List<Guid> farmIds)
        {
            BusinessResult result = new BusinessResult();
            BusinessResult<Dictionary<Guid, List<Guid>>> supplyActions = ITfiManagerService.FindSupplyActions(harvestYear, farmIds);
            result.Merge(supplyActions);
            if (!supplyActions.IsSuccess || supplyActions.Value == null)
            {
                return result;
            }

            foreach (KeyValuePair<Guid, List<Guid>> harvestYearFarms in supplyActions.Value)
            {
                PlotFilter filter = new PlotFilter
                {
                    DefaultFilterSettings = new DefaultFilterSettings { HarvestYearId = harvestYearFarms.Key, FarmIds = harvestYearFarms.Value }
                };
                result.Merge(ITfiManagerService.Compute(filter, true, null));
            }
            return result;
        }
    }
}
