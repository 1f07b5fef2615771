/*
 * Fills the lookup caches that an action's plot selection needs before it is shown.
 * InitializeLookups gathers the distinct operation, plot and growth-stage ids of the given
 * actions. For each kind that still lacks data, it passes a filter to one LoadingListManager, then
 * returns that manager's LoadEntities result. GetPlotUnit and AllDecimalsSurfaceFormat both read
 * the unit settings configured for the worked-surface plot kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIManager;

#pragma warning disable 0618

namespace Lanlavik.PV.Core.Action.SelectedPlot
{
    public static class ActionSelectedPlotsHelper
    {
        /// <summary>
        /// Read from SettingsManager on every access rather than stored, so each use sees the
        /// current unit settings.
        /// </summary>
        public static UnitSettings UnitSettings => SettingsManager.GetSettings<UnitSettings>();

        public static LookupUnit GetPlotUnit(IObjectProvider module)
        {
            // First throws InvalidOperationException when no entry exists for the worked-surface
            // kind; otherwise the unit id of the first matching entry is resolved through the unit
            // lookup provider.
            var setting = UnitSettings.PlotKindSurfaceUnitCollection.First(item => item.PlotKindId == (int)(PlotKindSurfaceUnitType.WorkedSurfaceKind));
            return module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(setting.UnitId);
        }

        /// <summary>
        /// Recomputed on each access from the current unit settings.
        /// </summary>
        public static string AllDecimalsSurfaceFormat => ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.WorkedSurfaceKind, true);

        public static BusinessResult InitializeLookups(IObjectProvider module, IReadOnlyCollection<Common.Action.Action> actions)
        {
            var lookupProvider = new LoadingListManager(module);

            // Actions with a null ActionPlots are skipped. This query is deferred, so each HashSet
            // built below enumerates it again.
            var allActionPlots = actions.Where(item => item.ActionPlots != null).SelectMany(item => item.ActionPlots);
            // The HashSet drops duplicates, so a plot used by two actions is requested once.
            var plotIds = new HashSet<Guid>(allActionPlots.Select(item => item.PlotId));
            var growthStageIds = new HashSet<Guid>(allActionPlots.Where(item => item.GrowthStageId.HasValue).Select(item => item.GrowthStageId.Value));
            // Every action adds its operation id, so this set is empty only when actions is empty.
            var operationIds = new HashSet<Guid>(actions.Select(item => item.ActionDescription.OperationId));

            if (operationIds.Count > 0)
            {
                // Only operations missing from the provider cache are requested. For example, with
                // ids A and B where A is cached, needLoadingOperationIds holds only B.
                module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntitiesInCache(operationIds, out var needLoadingOperationIds);
                if (needLoadingOperationIds.Count > 0)
                {
                    var lookupOperationFilter = new LookupOperationFilter();
                    lookupOperationFilter.IdsToLoad = new HashSet<Guid>(needLoadingOperationIds);
                    lookupOperationFilter.DataKinds = DataKinds.IntervenTypeAction;
                    lookupOperationFilter.LoadingLevel = LoadingLevel.Normal;
                    lookupOperationFilter.OperationInfoLevels = OperationInfoLevels.GrowthStageRequired | OperationInfoLevels.PhytosanitaryRequired | OperationInfoLevels.RequiredOperationRequired;
                    lookupProvider.GetEntities(lookupOperationFilter);
                }
            }

            // Unlike operations and growth stages, every plot id is requested here without a cache
            // check.
            if (plotIds.Count > 0)
            {
                var lookupPlotFilter = new LookupPlotFilter();
                lookupPlotFilter.IdsToLoad = new HashSet<Guid>(plotIds);
                lookupPlotFilter.LoadingLevel = LoadingLevel.Normal;
                lookupPlotFilter.PlotInfoLevels = PlotInfoLevels.PlotMainSurface;
                // Only the first action's harvest year is used for all plots. Because plotIds is
                // non-empty, actions has at least one element here.
                lookupPlotFilter.HarvestYearIds = new List<Guid>() { actions.First().ActionDescription.HarvestYearId };
                lookupPlotFilter.RespectThreshold = false;
                lookupProvider.GetEntities(lookupPlotFilter);
            }

            if (growthStageIds.Count > 0)
            {
                module.InstanceFor<LookupGrowthStageDataProvider>(LookupGrowthStageDataProvider.Description).GetEntitiesInCache(growthStageIds, out var needLoadingGrowthStagesIds);
                if (needLoadingGrowthStagesIds.Count > 0)
                {
                    var lookupGrowthStageFilter = new Common.List.Crop.LookupGrowthStageFilter();
                    lookupGrowthStageFilter.IdsToLoad = new HashSet<Guid>(needLoadingGrowthStagesIds);
                    lookupGrowthStageFilter.DataKinds = DataKinds.IntervenTypeAction;
                    lookupGrowthStageFilter.LoadingLevel = LoadingLevel.Normal;
                    lookupProvider.GetEntities(lookupGrowthStageFilter);
                }
            }

            if (plotIds.Count > 0)
            {
                var provider = module.InstanceFor<LookupPlotSurfaceKindDataProvider>(LookupPlotSurfaceKindDataProvider.ContextDescription);
                // Surface kinds are checked per plot id with ContainsPlotId, so only plots with no
                // cached surface kinds are added to the filter.
                var needLoadingPlotIds2 = new HashSet<Guid>(plotIds.Where(id => !provider.ContainsPlotId(id)));
                if (needLoadingPlotIds2.Count > 0)
                {
                    var lookupPlotSurfaceKindFilter = new LookupPlotSurfaceKindFilter();
                    lookupPlotSurfaceKindFilter.PlotIds = needLoadingPlotIds2;
                    // The remaining filter properties come from the current plot settings through
                    // PlotRule.
                    PlotRule.InitSurfaceKindFilterManagedProperty(lookupPlotSurfaceKindFilter, SettingsManager.GetSettings<PlotSettings>());
                    lookupProvider.GetEntities(lookupPlotSurfaceKindFilter);
                }
            }
            // The BusinessResult values of the GetEntities calls above are discarded. The caller
            // receives only this LoadEntities result.
            return lookupProvider.LoadEntities();
        }
    }
}
