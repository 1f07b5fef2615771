/*
 * Merges entities received during an ixrivia synchronization into the versions stored locally:
 * plots, equipment, soil analyses, reference points and actions. Each Merge method switches the
 * shared SyncSqlQueryService.CurrentSyncContext to OnlyUpdateData while it loads the stored
 * entities by id. It then copies a chosen set of incoming fields onto the loaded objects and
 * returns those objects inside a BusinessResult. Actions take a longer path: LoadPcActions loads
 * them with their details, KeepYield reads a client setting, and UpdateActions calls the
 * description, delete, update and add steps in that order. Those steps reconcile plots, supplies,
 * equipment, harvests, thirds and harvest movements.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Guidance;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Sync;

using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

/// <summary>
/// Merge entity service for ixrivia synchronization.
/// </summary>
public static class SyncBellatro360MergeService
{
    /// <summary>
    /// Merge plots for ixrivia synchronization.
    /// </summary>
    /// <param name="plots">Plot to merge.</param>
    /// <param name="plotInfoLevels">Plot info level.</param>
    /// <returns>Merged plot.</returns>
    public static BusinessResult<List<Plot>> MergePlot(List<Plot> plots, PlotInfoLevels plotInfoLevels)
    {
        // Value starts as an empty list, so a null or empty input, a failed load or an id with no
        // stored plot each leave it without that plot. No exception is used to signal these cases.
        var result = new BusinessResult<List<Plot>>
        {
            Value = []
        };

        if (plots is { Count: > 0 })
        {
            // The loading mode lives on a shared sync context, so it is saved here and put back
            // right after the load. Code that runs later in the sync then sees the mode it had
            // before this merge.
            var previousLoadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OnlyUpdateData;
            // The stored plots are loaded by the incoming ids at Editable level, with
            // RespectThreshold off and units converted, so the returned objects can be changed and
            // saved back.
            var plotFilter = new PlotFilter
            {
                LoadingLevel = LoadingLevel.Editable,
                Ids = new(plots.Select(item => item.Id).ToList()),
                RespectThreshold = false,
                UnitConversionMode = Lanlavik.PV.Common.List.Unit.UnitConversionMode.Convert
            };

            // Load failures are written into result itself. The IsSuccess check below therefore
            // covers the load, and the returned list is only read when it succeeded.
            var loadResult = new PlotDalService().LoadPlots(plotFilter, plotInfoLevels, result);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = previousLoadingMode;
            if (result.IsSuccess)
            {
                foreach (var plot in plots)
                {
                    // An incoming plot whose id is not stored is skipped. A duplicated incoming id
                    // finds the same loaded instance each time, so that instance is added once per
                    // occurrence and the last copy's values win.
                    var mergedPlot = loadResult.Find(item => item.Id == plot.Id);
                    if (mergedPlot is not null)
                    {
                        // Only the comment, map object id, plan surface and surface come from the
                        // incoming plot. Every other field keeps the stored value.
                        mergedPlot.PlotDescription.Comment = plot.PlotDescription.Comment;
                        mergedPlot.MapObjectId = plot.MapObjectId;
                        mergedPlot.PlotSurfaces.PlanSurface = plot.PlotSurfaces.PlanSurface;
                        mergedPlot.PlotSurfaces.Surface = plot.PlotSurfaces.Surface;
                        result.Value.Add(mergedPlot);
                    }

                }
            }
        }

        return result;
    }

    /// <summary>
    /// Merge equipment for ixrivia synchronization.
    /// </summary>
    /// <param name="equipments">Equipment to merge.</param>
    /// <returns>Merged equipment.</returns>
    public static BusinessResult<List<Lanlavik.PV.Common.Equipment.Equipment>> MergeEquipment(List<Lanlavik.PV.Common.Equipment.Equipment> equipments)
    {
        var result = new BusinessResult<List<Lanlavik.PV.Common.Equipment.Equipment>>
        {
            Value = []
        };

        if (equipments is { Count: > 0 })
        {
            var previousLoadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OnlyUpdateData;
            var equipmentFilter = new EquipmentFilter()
            {
                LoadingLevel = LoadingLevel.Editable,
                Ids = new(equipments.Select(item => item.Id).ToList()),
                RespectThreshold = false,
                UnitConversionMode = Lanlavik.PV.Common.List.Unit.UnitConversionMode.Convert
            };

            // Equipment is loaded with referential labels and guidance, and its load result is
            // merged into result. On failure the merge loop below is skipped.
            var loadResult = new EquipmentDalService().LoadEquipments(equipmentFilter, EquipmentInfoLevels.ReferentialLabels | EquipmentInfoLevels.Guidance);
            result.Merge(loadResult);

            SyncSqlQueryService.CurrentSyncContext.LoadingMode = previousLoadingMode;
            if (result.IsSuccess)
            {
                foreach (var equipment in equipments)
                {
                    // Output order follows the incoming list, and equipment with no stored match
                    // is left out.
                    var mergedEquipment = loadResult.Value.FirstOrDefault(item => item.Id == equipment.Id);
                    if (mergedEquipment is not null)
                    {
                        // The name and the guidance object are taken from the incoming equipment.
                        // The guidance is assigned as a whole, not merged field by field.
                        mergedEquipment.Name = equipment.Name;
                        mergedEquipment.EquipmentGuidance = equipment.EquipmentGuidance;
                        result.Value.Add(mergedEquipment);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Merge soil analysis for ixrivia synchronization.
    /// </summary>
    /// <param name="soilAnalysis">Soil analysis to merge.</param>
    /// <returns>Merged soil analysis.</returns>
    public static BusinessResult<List<SoilAnalysis>> MergeSoilAnalysis(List<SoilAnalysis> soilAnalysis)
    {
        var result = new BusinessResult<List<SoilAnalysis>>
        {
            Value = []
        };

        if (soilAnalysis is { Count: > 0 })
        {
            var previousLoadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OnlyUpdateData;
            var soilAnalysisFilter = new SoilAnalysisFilter()
            {
                LoadingLevel = LoadingLevel.Editable,
                Ids = new(soilAnalysis.Select(item => item.Id).ToList()),
                RespectThreshold = false,
                DefaultFilterSettings = new DefaultFilterSettings(),
                SoilAnalysisInfoLevels = SoilAnalysisInfoLevels.Doses,
                UnitConversionMode = Lanlavik.PV.Common.List.Unit.UnitConversionMode.Convert
            };

            // The soil analysis loader reports errors through a separate BusinessResult, which is
            // merged into result before the success check.
            var failureReason = new BusinessResult();
            // The filter's own level, ids, default settings and info levels are passed again as
            // arguments. Doses are requested through SoilAnalysisInfoLevels.Doses.
            var loadResult = new SoilAnalysisDalService().LoadSoilAnalyses(soilAnalysisFilter, soilAnalysisFilter.LoadingLevel, soilAnalysisFilter.Ids, soilAnalysisFilter.DefaultFilterSettings, soilAnalysisFilter.SoilAnalysisInfoLevels, failureReason);
            result.Merge(failureReason);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = previousLoadingMode;
            if (result.IsSuccess)
            {
                foreach (var soilAnalyse in soilAnalysis)
                {
                    var mergedAnalysis = loadResult.FirstOrDefault(item => item.Id == soilAnalyse.Id);
                    if (mergedAnalysis is not null)
                    {
                        // Only the map object id and the description comment are taken from the
                        // incoming analysis.
                        mergedAnalysis.MapObjectId = soilAnalyse.MapObjectId;
                        mergedAnalysis.Description.Comment = soilAnalyse.Description.Comment;
                        result.Value.Add(mergedAnalysis);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Merge reference points for ixrivia synchronization.
    /// </summary>
    /// <param name="referencePoints">Reference point to merge.</param>
    /// <returns>Merged reference point.</returns>
    public static BusinessResult<List<ReferencePoint>> MergeReferencePoint(List<ReferencePoint> referencePoints)
    {
        var result = new BusinessResult<List<ReferencePoint>>
        {
            Value = []
        };

        if (referencePoints is { Count: > 0 })
        {
            var previousLoadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OnlyUpdateData;

            // Reference points are loaded at Editable level by the incoming ids, with an empty
            // ReferencePointFilter.
            var loadResult = new ReferencePointDalService().LoadReferencePoints(LoadingLevel.Editable, referencePoints.Select(item => item.Id).ToList(), new ReferencePointFilter());
            result.Merge(loadResult);

            SyncSqlQueryService.CurrentSyncContext.LoadingMode = previousLoadingMode;
            if (result.IsSuccess)
            {
                foreach (var referencePoint in referencePoints)
                {
                    var mergedRef = loadResult.Value.FirstOrDefault(item => item.Id == referencePoint.Id);
                    if (mergedRef is not null)
                    {
                        // Name, comment and map object id come from the incoming reference point.
                        // A point with no stored match is dropped.
                        mergedRef.Name = referencePoint.Name;
                        mergedRef.Comment = referencePoint.Comment;
                        mergedRef.MapObjectId = referencePoint.MapObjectId;
                        result.Value.Add(mergedRef);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Merge actions for ixrivia synchronization.
    /// </summary>
    /// <param name="actions">Action to merge.</param>
    /// <returns>Merged action.</returns>
    public static BusinessResult<List<Lanlavik.PV.Common.Action.Action>> MergeAction(List<Lanlavik.PV.Common.Action.Action> actions)
    {
        var result = new BusinessResult<List<Lanlavik.PV.Common.Action.Action>>
        {
            Value = []
        };

        // Actions run through three stages: load the stored actions, read the keep-yield setting,
        // then reconcile each action. Each stage runs only if every earlier one succeeded.
        if (actions is { Count: > 0 })
        {
            // LoadPcActions sets and restores the loading mode itself, so this method does not
            // touch the sync context directly.
            var loadResult = LoadPcActions(actions.Select(item => item.Id));
            result.Merge(loadResult);

            if (result.IsSuccess)
            {
                var pcActions = loadResult.Value;
                // If none of the ids exist locally, KeepYield is never called and the result is a
                // success with an empty list.
                if (pcActions is not null && pcActions.Any())
                {
                    var keepYieldResult = KeepYield();
                    result.Merge(keepYieldResult);
                    if (result.IsSuccess)
                    {
                        // Output order follows the stored actions, not the incoming list, because
                        // UpdateActions iterates the loaded collection.
                        var updateActionsResult = UpdateActions(actions, pcActions, keepYieldResult.Value);
                        result.Merge(updateActionsResult);
                        if (result.IsSuccess && updateActionsResult.Value is not null)
                        {
                            result.Value.AddRange(updateActionsResult.Value);
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Reads whether the client's action-domain settings keep harvest yield (IsHarvestYieldKept ==
    /// 1). This flag drives the harvest rescaling in UpdateActionHarvests and the new-plot
    /// quantities in AddHarvestMovements.
    /// </summary>
    private static BusinessResult<bool> KeepYield()
    {
        var result = new BusinessResult<bool>();
        SettingsBaseCollection? tempResult = null;

        // The settings are loaded for the current third. If it cannot be resolved, the settings
        // load is skipped.
        var currentThirdId = PVContextService.GetCurrentThird(null, businessResult: result);
        if (result.IsSuccess)
        {
            // The mode is set to OnlyUpdateData for this load and then set to LoadingMode.All
            // afterwards. The value it held before this method is not saved.
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OnlyUpdateData;
            tempResult = new ActionDomainSettingsDalService().LoadAllClientLevelsSettings(new FilterBase(), currentThirdId, null, out var businessResult);
            result.Merge(businessResult);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.All;
        }

        // Only the first settings entry is checked, and only when it is an ActionDomainSettings.
        // When that fails or the collection is empty, Value stays at its default.
        if (result.IsSuccess && tempResult is not null && tempResult.Any() && tempResult[0] is ActionDomainSettings actionDomainSettings)
            result.Value = (tempResult[0] as ActionDomainSettings)!.IsHarvestYieldKept == 1;

        return result;
    }

    /// <summary>
    /// Loads the stored actions together with the plots, supplies, equipment, harvests, thirds,
    /// settings and predefined descriptions that the reconcile steps read and change.
    /// </summary>
    private static BusinessResult<ActionCollection> LoadPcActions(IEnumerable<Guid> actionIds)
    {

        var result = new BusinessResult<ActionCollection>();

        var actionFilter = new ActionFilter()
        {
            FilterInfoLevels = FilterInfoLevels.ProdFacts,
            UnitConversionMode = Lanlavik.PV.Common.List.Unit.UnitConversionMode.Convert,
        };

        // The previous loading mode is saved and restored around the load, as in the Merge
        // methods.
        var previousLoadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OnlyUpdateData;

        var actionInfoLevels = (ActionInfoLevels.Plots | ActionInfoLevels.Supplies | ActionInfoLevels.Equipments | ActionInfoLevels.Harvests | ActionInfoLevels.Thirds
                                 | ActionInfoLevels.SettingsBase | ActionInfoLevels.PredefinedActionDescription | ActionInfoLevels.PredefinedActionDescriptionDetails);

        // Errors from the loader are written into result. Value is assigned whatever collection
        // comes back, so callers must check IsSuccess before using it.
        var results = new ActionDalService().LoadActionsWithDependencies(actionIds.ToList(), LoadingLevel.Editable, actionInfoLevels, actionFilter, null, result);
        SyncSqlQueryService.CurrentSyncContext.LoadingMode = previousLoadingMode;

        result.Value = results;
        return result;
    }

    /// <summary>
    /// Reconciles each stored action with its incoming counterpart, matched by Id, and returns the
    /// changed stored actions. Incoming actions with no stored match are ignored.
    /// </summary>
    private static BusinessResult<List<Lanlavik.PV.Common.Action.Action>> UpdateActions(List<Lanlavik.PV.Common.Action.Action> consoleActions, ActionCollection pcActions, bool keepYield)
    {
        var result = new BusinessResult<List<Lanlavik.PV.Common.Action.Action>>
        {
            Value = []
        };

        var loadParcelsService = new LoadParcelsService();
        var lookupSurfaceFilter = new LookupSurfaceFilter
        {
            LoadingLevel = LoadingLevel.Labels,
            SurfaceKinds = SurfaceKinds.Plan | SurfaceKinds.Parcellary
        };
        // The plan and parcellary surface kinds are loaded once at label level and shared by every
        // action. UpdateActionPlots uses them to decide which kind field to fill.
        var lookupSurfaces = loadParcelsService.LoadSurfaces(lookupSurfaceFilter, out var businessResult);
        result.Merge(businessResult);
        if (result.IsSuccess)
        {
            foreach (var action in pcActions)
            {
                var consoleAction = consoleActions.FirstOrDefault(item => item.Id == action.Id);
                if (consoleAction is not null)
                {
                    // The order matters. Deleting first keeps the update steps away from lines
                    // that are about to go. Updating before adding means newly added lines, which
                    // already carry incoming values, are not processed again.
                    UpdateActionDescription(action, consoleAction);
                    DeleteActionDetail(action, consoleAction);
                    UpdateActionDetail(action, consoleAction, keepYield, lookupSurfaces);
                    // AddActionDetail runs after UpdateActionDetail, so the plot surfaces and
                    // support quantities it reads for yield already hold the incoming values.
                    AddActionDetail(action, consoleAction, keepYield);
                    result.Value.Add(action);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Copies the incoming action's description fields onto the stored one: duration, comment,
    /// operation, status, start and end dates, burying delay and mode, and drench volume. Fields
    /// not listed here keep their stored values.
    /// </summary>
    private static void UpdateActionDescription(Lanlavik.PV.Common.Action.Action action, Lanlavik.PV.Common.Action.Action consoleAction)
    {
        action.ActionDescription.Duration = consoleAction.ActionDescription.Duration;
        action.ActionDescription.Comment = consoleAction.ActionDescription.Comment;
        action.ActionDescription.OperationId = consoleAction.ActionDescription.OperationId;
        action.ActionDescription.ActionStatusId = consoleAction.ActionDescription.ActionStatusId;
        action.ActionDescription.StartingDate = consoleAction.ActionDescription.StartingDate;
        action.ActionDescription.EndingDate = consoleAction.ActionDescription.EndingDate;
        action.ActionDescription.BurryingDelayId = consoleAction.ActionDescription.BurryingDelayId;
        action.ActionDescription.BurryingModeId = consoleAction.ActionDescription.BurryingModeId;
        action.ActionDescription.DrenchVolume = consoleAction.ActionDescription.DrenchVolume;
    }

    /// <summary>
    /// Appends incoming plots, supplies, equipment, harvests and thirds whose key is not yet on the
    /// stored action. Plots are keyed by SupportId and the others by ProdFactId. For lines that
    /// already existed, it then adds their per-support quantities for any newly added plot.
    /// </summary>
    private static void AddActionDetail(Lanlavik.PV.Common.Action.Action action, Lanlavik.PV.Common.Action.Action consoleAction, bool keepYield)
    {
        /* Plots */
        var newConsoleSupportIds = consoleAction.ActionPlots.Select(item => item.SupportId).Except(action.ActionPlots.Select(item => item.SupportId)).ToList();
        // Except yields distinct new ids, but the Where copies every incoming line carrying one of
        // them, so duplicates on the incoming side are all appended.
        action.ActionPlots.AddRange(consoleAction.ActionPlots.Where(item => newConsoleSupportIds.Contains(item.SupportId)));
        /* Supplies */
        var newConsoleSupplyIds = consoleAction.ActionSupplies.Select(item => item.ProdFactId).Except(action.ActionSupplies.Select(item => item.ProdFactId)).ToList();
        action.ActionSupplies.AddRange(consoleAction.ActionSupplies.Where(item => newConsoleSupplyIds.Contains(item.ProdFactId)));
        /* Equipments */
        var newConsoleEquipmentIds = consoleAction.ActionEquipments.Select(item => item.ProdFactId).Except(action.ActionEquipments.Select(item => item.ProdFactId)).ToList();
        action.ActionEquipments.AddRange(consoleAction.ActionEquipments.Where(item => newConsoleEquipmentIds.Contains(item.ProdFactId)));
        /* Harvests */
        var newConsoleHarvestIds = consoleAction.ActionHarvests.Select(item => item.ProdFactId).Except(action.ActionHarvests.Select(item => item.ProdFactId)).ToList();
        action.ActionHarvests.AddRange(consoleAction.ActionHarvests.Where(item => newConsoleHarvestIds.Contains(item.ProdFactId)));
        /* Effectors */
        var newConsoleThirdIds = consoleAction.ActionThirds.Select(item => item.ProdFactId).Except(action.ActionThirds.Select(item => item.ProdFactId)).ToList();
        action.ActionThirds.AddRange(consoleAction.ActionThirds.Where(item => newConsoleThirdIds.Contains(item.ProdFactId)));
        /* PROD FACTS */
        if (newConsoleSupportIds.Any())
        {
            // Only supplies that already existed are extended here. Newly added supplies came from
            // the incoming action with their support quantities already attached.
            foreach (var supply in action.ActionSupplies.Where(item => !newConsoleSupplyIds.Contains(item.ProdFactId)))
            {
                var result = consoleAction.ActionSupplies.FirstOrDefault(item => item.ProdFactId == supply.ProdFactId);
                if (result is not null) supply.ActionSupportProdFacts.AddRange(result.ActionSupportProdFacts.Where(item => newConsoleSupportIds.Contains(item.SupportId)));
            }

            foreach (var equipment in action.ActionEquipments.Where(item => !newConsoleEquipmentIds.Contains(item.ProdFactId)))
            {
                var result = consoleAction.ActionEquipments.FirstOrDefault(item => item.ProdFactId == equipment.ProdFactId);
                if (result is not null) equipment.ActionSupportProdFacts.AddRange(result.ActionSupportProdFacts.Where(item => newConsoleSupportIds.Contains(item.SupportId)));
            }

            foreach (var harvest in action.ActionHarvests.Where(item => !newConsoleHarvestIds.Contains(item.ProdFactId)))
            {
                var result = consoleAction.ActionHarvests.FirstOrDefault(item => item.ProdFactId == harvest.ProdFactId);
                if (result is not null) harvest.ActionSupportProdFacts.AddRange(result.ActionSupportProdFacts.Where(item => newConsoleSupportIds.Contains(item.SupportId)));
            }

            // Harvest movements for new supports are only built when a new plot was added and the
            // incoming action has harvests.
            if (consoleAction.ActionHarvests is not null && consoleAction.ActionHarvests.Any())
            {
                AddHarvestMovements(action, consoleAction, keepYield, newConsoleSupportIds);

            }

            // Thirds get the same treatment after the harvest movements. Only pre-existing thirds
            // receive the new supports' quantities.
            foreach (var third in action.ActionThirds.Where(item => !newConsoleThirdIds.Contains(item.ProdFactId)))
            {
                var result = consoleAction.ActionThirds.FirstOrDefault(item => item.ProdFactId == third.ProdFactId);
                if (result is not null) third.ActionSupportProdFacts.AddRange(result.ActionSupportProdFacts.Where(item => newConsoleSupportIds.Contains(item.SupportId)));
            }
        }
    }

    /// <summary>
    /// Creates one harvest movement for each new support on each harvest present on both sides.
    /// When yield is kept, the movement quantity is the yield of the old supports times the new
    /// plot's worked surface. Otherwise it is 0.
    /// </summary>
    private static void AddHarvestMovements(Lanlavik.PV.Common.Action.Action action, Lanlavik.PV.Common.Action.Action consoleAction, bool keepYield, List<Guid> newConsoleSupportIds)
    {
        // The total covers only plots that were already on the action, whose worked surface
        // UpdateActionPlots has already set from the incoming values. Plots appended above are
        // excluded by their new SupportId.
        var totalSurface = action.ActionPlots.Where(item => !newConsoleSupportIds.Contains(item.SupportId)).Sum(item => item.WorkedSurface);
        foreach (var consoleActionHarvest in consoleAction.ActionHarvests!)
        {
            var actionHarvest = action.ActionHarvests.FirstOrDefault(item => item.ProdFactId == consoleActionHarvest.ProdFactId);
            if (actionHarvest is not null)
            {
                decimal yield = 0;
                // Yield is the old supports' harvest quantity per unit of surface. For example,
                // old plots of 2 and 3 give a total of 5, and quantities of 10 and 15 give a yield
                // of 25 / 5 = 5. A total of 0, or keepYield off, leaves yield at 0.
                if (keepYield && totalSurface != 0) yield = actionHarvest.ActionSupportProdFacts.Where(item => !newConsoleSupportIds.Contains(item.SupportId)).Sum(item => item.Quantity) / totalSurface;


                // Only support quantities for newly added plots are handled. Existing supports
                // keep their movements and are rescaled in UpdateHarvestMovement instead.
                foreach (var consoleActionSupportHarvest in consoleActionHarvest.ActionSupportProdFacts.Where(item => newConsoleSupportIds.Contains(item.SupportId)))
                {
                    var actionSupportHarvest = actionHarvest.ActionSupportProdFacts.FirstOrDefault(item => item.SupportId == consoleActionSupportHarvest.SupportId);
                    if (actionSupportHarvest is not null)
                    {
                        decimal changedQuantity = 0;
                        if (keepYield)
                        {
                            // The worked surface comes from the incoming plot. With the yield of 5
                            // above, a new plot of 4 gives a movement of 20, and a plot missing on
                            // the incoming side gives 0.
                            var actionPlot = consoleAction.ActionPlots.FirstOrDefault(item => item.SupportId == consoleActionSupportHarvest.SupportId);
                            if (actionPlot is not null) changedQuantity = yield * actionPlot.WorkedSurface;
                        }

                        // Any movements already on this support line are replaced by the single
                        // computed movement. It has a fresh id, no third and an empty code.
                        actionSupportHarvest.HarvestMovements = [];
                        actionSupportHarvest.HarvestMovements.Add(new HarvestMovement()
                        {
                            Id = Guid.NewGuid(),
                            ActionId = action.Id,
                            SupportId = consoleActionSupportHarvest.SupportId,
                            HarvestId = consoleActionSupportHarvest.ProdFactId,
                            ThirdId = null,
                            Code = string.Empty,
                            Quantity = changedQuantity
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Harvests are updated before plots on purpose. UpdateHarvestMovement compares the stored and
    /// incoming worked surfaces, and UpdateActionPlots overwrites the stored surface with the
    /// incoming one. In the reverse order every surface would match and no movement would be
    /// rescaled.
    /// </summary>
    private static void UpdateActionDetail(Lanlavik.PV.Common.Action.Action action, Lanlavik.PV.Common.Action.Action consoleAction, bool keepYield, LookupSurfaceCollection lookupSurfaces)
    {
        UpdateActionSupplies(action, consoleAction);
        UpdateActionEquipments(action, consoleAction);
        UpdateActionHarvests(action, consoleAction, keepYield);
        UpdateActionThirds(action, consoleAction);
        UpdateActionPlots(action, consoleAction, lookupSurfaces);
    }

    /// <summary>
    /// Updates each stored plot that has an incoming match by SupportId, taking its worked surface,
    /// growth stage and guidance. It also rebuilds which surface-kind field holds the incoming
    /// SurfaceKindId.
    /// </summary>
    private static void UpdateActionPlots(Lanlavik.PV.Common.Action.Action action, Lanlavik.PV.Common.Action.Action consoleAction, LookupSurfaceCollection lookupSurfaces)
    {
        foreach (var actionPlot in action.ActionPlots)
        {
            var consoleActionPlot = consoleAction.ActionPlots.FirstOrDefault(item => item.SupportId == actionPlot.SupportId);

            if (consoleActionPlot is not null)
            {
                // Both kind ids are cleared first, so a surface kind missing from the lookup
                // leaves both null and never leaves an old value in place.
                actionPlot.SPEKindId = null;
                actionPlot.ZNTKindId = null;
                actionPlot.WorkedSurface = consoleActionPlot.WorkedSurface;
                actionPlot.GrowthStageId = consoleActionPlot.GrowthStageId;
                actionPlot.GuidanceId = consoleActionPlot.GuidanceId;
                var lookupSurface = lookupSurfaces.FirstOrDefault(item => item.Id == consoleActionPlot.SurfaceKindId);
                if (lookupSurface is not null)
                {
                    // Plan or parcellary is tested first, so a kind that carries one of those
                    // flags along with Cadastral is stored as SPEKindId.
                    if (lookupSurface.SurfaceKind.HasFlag(SurfaceKinds.Plan) || lookupSurface.SurfaceKind.HasFlag(SurfaceKinds.Parcellary))
                        actionPlot.SPEKindId = consoleActionPlot.SurfaceKindId;
                    else if (lookupSurface.SurfaceKind.HasFlag(SurfaceKinds.Cadastral))
                        actionPlot.ZNTKindId = consoleActionPlot.SurfaceKindId;
                }

            }
        }
    }

    /// <summary>
    /// For each third present on both sides, copies the incoming quantity onto each stored support
    /// line with the same SupportId. Support lines with no incoming match keep their quantity.
    /// </summary>
    private static void UpdateActionThirds(Lanlavik.PV.Common.Action.Action action, Lanlavik.PV.Common.Action.Action consoleAction)
    {
        foreach (var actionThird in action.ActionThirds)
        {
            var consoleActionThird = consoleAction.ActionThirds.FirstOrDefault(item => item.ProdFactId == actionThird.ProdFactId);

            if (consoleActionThird is not null)
            {
                foreach (var ast in actionThird.ActionSupportProdFacts)
                {
                    var consoleAST = consoleActionThird.ActionSupportProdFacts.FirstOrDefault(item => item.SupportId == ast.SupportId);

                    if (consoleAST is not null)
                    {
                        ast.Quantity = consoleAST.Quantity;
                    }

                }
            }

        }
    }

    /// <summary>
    /// When yield is not kept this does nothing. When it is, harvest quantities are not copied;
    /// only the movements of supports present on both sides are rescaled to the new worked surface.
    /// </summary>
    private static void UpdateActionHarvests(Lanlavik.PV.Common.Action.Action action, Lanlavik.PV.Common.Action.Action consoleAction, bool keepYield)
    {
        if (keepYield)
        {
            foreach (var actionHarvest in action.ActionHarvests)
            {
                var consoleActionHarvest = consoleAction.ActionHarvests.FirstOrDefault(item => item.ProdFactId == actionHarvest.ProdFactId);

                if (consoleActionHarvest is not null)
                {
                    foreach (var actionSupportHarvest in actionHarvest.ActionSupportProdFacts)
                    {
                        var consoleActionSupportHarvest = consoleActionHarvest?.ActionSupportProdFacts?.FirstOrDefault(item => item.SupportId == actionSupportHarvest.SupportId);

                        if (consoleActionSupportHarvest is not null)
                        {
                            UpdateHarvestMovement(action, consoleAction, actionSupportHarvest, consoleActionSupportHarvest);
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Scales every movement on a stored harvest support line by the ratio of the incoming worked
    /// surface to the stored one. This must run before UpdateActionPlots, while the stored surface
    /// still holds its old value.
    /// </summary>
    private static void UpdateHarvestMovement(Lanlavik.PV.Common.Action.Action action, Lanlavik.PV.Common.Action.Action consoleAction, ActionSupportHarvest actionSupportHarvest, ActionSupportHarvest consoleActionSupportHarvest)
    {
        var pcPlot = action.ActionPlots.FirstOrDefault(item => item.SupportId == actionSupportHarvest.SupportId);
        var consolePlot = consoleAction.ActionPlots.FirstOrDefault(item => item.SupportId == consoleActionSupportHarvest.SupportId);
        // Movements are rescaled only when the plot exists on both sides and its worked surface
        // differs. An unchanged surface, or a stored surface of 0, leaves the quantities untouched.
        if (pcPlot is not null && consolePlot is not null && pcPlot.WorkedSurface != consolePlot.WorkedSurface)
        {
            if (actionSupportHarvest.HarvestMovements?.Count > 0 && pcPlot.WorkedSurface != 0)
            {
                foreach (var harvestMovement in actionSupportHarvest.HarvestMovements!)
                {
                    // Multiplying before dividing keeps whole ratios exact. For example, a
                    // quantity of 12 with the surface going from 3 to 4 becomes 12 * 4 / 3 = 16.
                    harvestMovement.Quantity = harvestMovement.Quantity * consolePlot.WorkedSurface / pcPlot.WorkedSurface;
                }


            }

        }
    }

    /// <summary>
    /// Equipment follows the same rule as thirds: matched by ProdFactId, then per-support
    /// quantities copied by SupportId.
    /// </summary>
    private static void UpdateActionEquipments(Lanlavik.PV.Common.Action.Action action, Lanlavik.PV.Common.Action.Action consoleAction)
    {
        foreach (var actionEquipment in action.ActionEquipments)
        {
            var consoleActionEquipment = consoleAction.ActionEquipments.FirstOrDefault(item => item.ProdFactId == actionEquipment.ProdFactId);

            if (consoleActionEquipment is not null)
            {
                foreach (var ase in actionEquipment.ActionSupportProdFacts)
                {
                    var consoleASE = consoleActionEquipment.ActionSupportProdFacts.FirstOrDefault(item => item.SupportId == ase.SupportId);

                    if (consoleASE is not null)
                    {
                        ase.Quantity = consoleASE.Quantity;
                    }
                }
            }

        }
    }

    /// <summary>
    /// For each supply present on both sides, copies the target, treatment kind and Pmg. It then
    /// copies the per-support quantities matched by SupportId.
    /// </summary>
    private static void UpdateActionSupplies(Lanlavik.PV.Common.Action.Action action, Lanlavik.PV.Common.Action.Action consoleAction)
    {
        foreach (var actionSupply in action.ActionSupplies)
        {
            var consoleActionSupply = consoleAction.ActionSupplies.FirstOrDefault(item => item.ProdFactId == actionSupply.ProdFactId);

            if (consoleActionSupply is not null)
            {
                actionSupply.TargetId = consoleActionSupply.TargetId;
                actionSupply.TreatmentKindId = consoleActionSupply.TreatmentKindId;
                actionSupply.Pmg = consoleActionSupply.Pmg;

                foreach (var ass in actionSupply.ActionSupportProdFacts)
                {
                    var consoleASS = consoleActionSupply.ActionSupportProdFacts.FirstOrDefault(item => item.SupportId == ass.SupportId);

                    if (consoleASS is not null)
                    {
                        ass.Quantity = consoleASS.Quantity;
                    }
                }
            }
        }
    }

    private static void DeleteActionDetail(Lanlavik.PV.Common.Action.Action action, Lanlavik.PV.Common.Action.Action consoleAction)
    {
        /* Plots */
        var deleteSupportIds = action.ActionPlots.Where(pcPlot => !consoleAction.ActionPlots.Exists(consolePlot => consolePlot.PlotId == pcPlot.PlotId)).Select(item => item.SupportId).ToList();
        // Plots are kept or removed by whether their PlotId appears on the incoming action. The
        // removed lines' SupportIds are kept so that their per-support quantities can be cleared
        // below.
        action.ActionPlots.RemoveAll(item => deleteSupportIds.Contains(item.SupportId));

        /* Supplies */
        var deleteSupplyIds = action.ActionSupplies.Where(pcSupply => !consoleAction.ActionSupplies.Exists(consoleSupply => consoleSupply.ProdFactId == pcSupply.ProdFactId)).Select(item => item.ProdFactId).ToList();
        // Supplies, equipment, harvests and thirds are removed when their ProdFactId is absent
        // from the incoming action.
        action.ActionSupplies.RemoveAll(item => deleteSupplyIds.Contains(item.ProdFactId));

        /* Equipments */
        var deleteEquipmentIds = action.ActionEquipments.Where(pcEquipment => !consoleAction.ActionEquipments.Exists(consoleEquipment => consoleEquipment.ProdFactId == pcEquipment.ProdFactId)).Select(item => item.ProdFactId).ToList();
        action.ActionEquipments.RemoveAll(item => deleteEquipmentIds.Contains(item.ProdFactId));

        /* Harvests */
        var deleteHarvestIds = action.ActionHarvests.Where(pcHarvest => !consoleAction.ActionHarvests.Exists(consoleHarvest => consoleHarvest.ProdFactId == pcHarvest.ProdFactId)).Select(item => item.ProdFactId).ToList();
        action.ActionHarvests.RemoveAll(item => deleteHarvestIds.Contains(item.ProdFactId));

        /* Thirds */
        var deleteThirdIds = action.ActionThirds.Where(pcThird => !consoleAction.ActionThirds.Exists(consoleThird => consoleThird.ProdFactId == pcThird.ProdFactId)).Select(item => item.ProdFactId).ToList();
        action.ActionThirds.RemoveAll(item => deleteThirdIds.Contains(item.ProdFactId));

        // Lines that remain lose their per-support quantities for the deleted plots. Lines removed
        // above are skipped, since they are already gone.
        foreach (var actionSupply in action.ActionSupplies)
        {
            actionSupply.ActionSupportProdFacts.RemoveAll(prodFact => deleteSupportIds.Contains(prodFact.SupportId));
        }

        foreach (var actionEquipment in action.ActionEquipments)
        {
            actionEquipment.ActionSupportProdFacts.RemoveAll(prodFact => deleteSupportIds.Contains(prodFact.SupportId));
        }

        foreach (var actionHarvest in action.ActionHarvests)
        {
            actionHarvest.ActionSupportProdFacts.RemoveAll(prodFact => deleteSupportIds.Contains(prodFact.SupportId));
        }

        foreach (var actionThird in action.ActionThirds)
        {
            actionThird.ActionSupportProdFacts.RemoveAll(prodFact => deleteSupportIds.Contains(prodFact.SupportId));
        }
    }
}
