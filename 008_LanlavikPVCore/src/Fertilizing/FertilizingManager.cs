using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third;
using Lanlavik.Rights;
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

        /// <summary>
        /// Whether the user may have the fertilization plans brought up to date after a change of the data they rest on
        /// (a supply, a crop, a national burying delay...): the user has a right on the fertilization plans (function 125).
        /// </summary>
        /// <param name="concept">the kind of data changed</param>
        /// <returns>true when the plans may be updated</returns>
        public static bool CanManageUpdateFertiData(Concept concept = Concept.None)
        {
            Function fertiFunction = FunctionManager.Instance.GetFunction("125");
            return fertiFunction != null && fertiFunction.RightType != RightType.None;
        }

        /// <summary>
        /// Brings the fertilization data up to date for the farms and harvest years of the advices (UpdateFertiData), as the
        /// server's fertilization upgrade does for the advices not closed.
        /// </summary>
        /// <param name="advices">the advices whose farms and harvest years are computed again</param>
        /// <param name="isCalcFertiPlotsEnable">whether the fertilization plans may be computed again</param>
        /// <returns>the messages of the services</returns>
        public static BusinessResult UpdateFertiDataFromAdvices(IEnumerable<IFertiDataAdvice> advices, bool isCalcFertiPlotsEnable)
        {
            var updateFertiDataParams = new UpdateFertiDataParams
            {
                Advices = advices,
                FarmIds = advices.Select(item => item.FarmId).Distinct().ToList(),
                HarvestYearIds = advices.Where(item => item.HarvestYearId != null).Select(item => item.HarvestYearId.Value).Distinct().ToList(),
                FarmIdsHarvestYearIdsLinks = advices.Where(item => item.HarvestYearId != null).GroupBy(item => item.FarmId)
                    .ToDictionary(group => group.Key, group => group.Select(item => item.HarvestYearId.Value).Distinct().ToList())
            };
            var businessResult = new BusinessResult();
            UpdateFertiData(updateFertiDataParams, isCalcFertiPlotsEnable, businessResult);
            return businessResult;
        }

        /// <summary>
        /// Brings the fertilization data up to date after a change of the entities named in the parameters: the farms
        /// those entities touch are found, then, farm by farm, the plots, plans and actions to compute are asked of the
        /// fertilizing service and computed and saved, as the server's fertilization upgrade does. The farms stop at the
        /// first failing step.
        /// </summary>
        /// <param name="updateFertiDataParams">the ids of the changed entities, by kind</param>
        /// <param name="isCalcFertiPlotsEnable">whether the fertilization plans may be computed again</param>
        /// <param name="businessResult">receives the messages of the services</param>
        public static void UpdateFertiData(UpdateFertiDataParams updateFertiDataParams, bool isCalcFertiPlotsEnable, BusinessResult businessResult)
        {
            updateFertiDataParams.IsCalcFertiPlotsEnable = isCalcFertiPlotsEnable;

            BusinessResult<List<Guid>> farmIdsResult = ServiceProviderHelper<ILoadThirdService>.Instance.LoadFarmIds(new LoadFarmIdsParams
            {
                FertiPlotCropIds = updateFertiDataParams.CropIds,
                FertiPlotVarietyIds = updateFertiDataParams.VarietyIds,
                SupplyIds = updateFertiDataParams.FertilizerIds,
                GrowthStageIds = updateFertiDataParams.GrowthStageIds,
                FarmGroupIds = updateFertiDataParams.FarmGroupIds,
                PlotIds = updateFertiDataParams.PlotIds,
                FertiPlotIds = updateFertiDataParams.FertiPlotIds,
                FarmIds = updateFertiDataParams.FarmIds,
                BuryingModeIds = updateFertiDataParams.BuryingModeIds,
                BuryingDelayIds = updateFertiDataParams.BuryingDelayIds,
            });
            businessResult.Merge(farmIdsResult);
            if (!businessResult.IsSuccess || farmIdsResult.Value.IsNullOrEmpty())
            {
                return;
            }

            foreach (Guid farmId in farmIdsResult.Value)
            {
                updateFertiDataParams.FarmIds = new List<Guid> { farmId };

                BusinessResult<UpdateFertiDataResult> fertiDataToUpdateResult = ServiceProviderHelper<IFertiLongService>.Instance.GetFertiDataToUpdate(updateFertiDataParams);
                businessResult.Merge(fertiDataToUpdateResult);
                if (!businessResult.IsSuccess || fertiDataToUpdateResult.Value == null)
                {
                    return;
                }

                if (fertiDataToUpdateResult.Value.CalcPlots.IsNotNullOrEmpty())
                {
                    businessResult.Merge(ServiceProviderHelper<IInputPlotService>.Instance.CalcAndSavePlot(fertiDataToUpdateResult.Value.CalcPlots));
                    if (!businessResult.IsSuccess)
                    {
                        return;
                    }
                }

                if (fertiDataToUpdateResult.Value.CalcWithSavingFertiPlots.IsNotNullOrEmpty())
                {
                    ServiceProviderHelper<IFertiService>.Instance.CalcAndSave(fertiDataToUpdateResult.Value.CalcWithSavingFertiPlots, ServiceLevel.CalcNeededOnly, out BusinessResult calcResult);
                    businessResult.Merge(calcResult);
                    if (!businessResult.IsSuccess)
                    {
                        return;
                    }
                }

                if (fertiDataToUpdateResult.Value.CalcActionIds.IsNotNullOrEmpty())
                {
                    ActionFilter actionFilter = new ActionFilter
                    {
                        SupplyCategories = SupplyCategories.Planting,
                        DefaultFilterSettings = new DefaultFilterSettings(),
                        Ids = new HashSet<Guid>(fertiDataToUpdateResult.Value.CalcActionIds),
                        LoadingLevel = LoadingLevel.Short,
                        ActionInfoLevel = ActionInfoLevels.Fertilizer | ActionInfoLevels.Irrigation | ActionInfoLevels.Seeding,
                        ActionFilterSettings = new ActionFilterSettings(),
                    };
                    ActionCollection actions = ServiceProviderHelper<IInputActionService>.Instance.LoadActions(fertiDataToUpdateResult.Value.CalcActionIds, actionFilter.LoadingLevel, actionFilter.ActionInfoLevel, actionFilter, out BusinessResult actionsResult);
                    businessResult.Merge(actionsResult);
                    if (!businessResult.IsSuccess)
                    {
                        return;
                    }

                    if (actions.IsNotNullOrEmpty())
                    {
                        businessResult.Merge(ServiceProviderHelper<IFertiService>.Instance.UpdateFertilizingActions(actions, null, null, ActionModes.Calc));
                        if (!businessResult.IsSuccess)
                        {
                            return;
                        }
                    }
                }
            }
        }
    }
}
