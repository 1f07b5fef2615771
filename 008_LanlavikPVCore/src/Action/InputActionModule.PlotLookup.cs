/*
 * Configures the lookup pickers of the input action module before they load: harvest product,
 * unit, plot, growth stage and operation. Each handler fills e.Params from the current action in
 * CurrentItems.CurrentItem and its child collections. Most handlers follow one pattern. When
 * FilterParams is present they do a full load with the typed criteria as FilterValue. Under the
 * StaticLookupItemsSource trigger they do an average load. They then add restrictions taken from
 * the action, such as selected keys, hidden ids or botanical species. InitializeLookupPlot
 * delegates to Set...ForInitLookupPlot helpers whose call order matters, because later helpers
 * overwrite values written by earlier ones. The handlers also read module state:
 * CurrentHarvestYear, IsCurrentActionAdvised, the ActionFilter defaults and _openFromSupport.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Localization;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Weather;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Action.InputAction;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Opérations réalisées module.
    /// </summary>
    /// <remarks>Module de gestion des Opérations réalisées.</remarks>
    public partial class InputActionModule : PVModule<Common.Action.Action, ActionView>, ICropProvider
    {
        #region Lookup Initialization

        /// <summary>
        /// When FilterParams is null and the trigger is not StaticLookupItemsSource, neither branch
        /// runs and the loading level and visibility stay as they were. The hiding, species and
        /// farm group rules below still apply in every case.
        /// </summary>
        private void InitializeLookupHarvest(object sender, InitializeLookupModuleEventArgs<LookupHarvestFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
                // The typed criteria become the filter text, and filtering starts only from two
                // characters. This picker cannot turn referential items into user data.
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.CanCreateUserDataFromReferential = false;
                e.Params.FilterValueMinLength = 2;
                e.Params.ShowHidden = false;
                e.Params.ShowVisible = true;
            }
            else if (e.CurrentTrigger == InitializeTrigger.StaticLookupItemsSource)
            {
                e.Params.LoadingLevel = LoadingLevel.Average;
                e.Params.ShowHidden = false;
                e.Params.ShowVisible = true;
            }

            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionHarvests != null && CurrentItems.CurrentItem.ActionHarvests.Any()
                && CurrentItems.CurrentItem.ActionHarvests.CurrentItem != null)
            {
                // Hides products already used by the action's other harvest lines but keeps the
                // current line's own product selectable, skipping empty ids. Example: lines with
                // products A and B, current line B, hides only A.
                e.Params.ToHide = new HashSet<Guid>(
                    CurrentItems.CurrentItem.ActionHarvests.Where(item => (item.ProdFactId != Guid.Empty) && item.ProdFactId != CurrentItems.CurrentItem.ActionHarvests.CurrentItem.ProdFactId).Select(item => item.ProdFactId));
                // The current product is preselected only when it is set. ToHide and SelectedKeys
                // are left untouched when ActionHarvests is empty, because Any() is then false.
                if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionHarvests.CurrentItem.ProdFactId))
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.ActionHarvests.CurrentItem.ProdFactId };
                }
            }

            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionPlots != null)
            {
                // Takes the first action plot whose lookup entity exists and has a positive
                // BotanicalSpeciesId. Null entries and plots without a matching entity are
                // skipped.
                var firstPlot = CurrentItems.CurrentItem.ActionPlots
                    .Where(item => item != null)
                    .Select(item => LookupPlotDataProviderDescription.GetEntity(item.PlotId))
                    .Where(item => item != null && item.BotanicalSpeciesId > 0)
                    .FirstOrDefault();
                // When no plot qualifies, -1 is sent as the single species id instead of leaving
                // the list empty or null.
                var targetBotanicalSpeciesId = (firstPlot != null) ? firstPlot.BotanicalSpeciesId : -1;
                e.Params.BotanicalSpeciesIds = new List<int> { targetBotanicalSpeciesId };
            }

            e.Params.InputKind = InputKinds.StockMvtFarm; // avoids selecting remotes or TP
            // The usage farm group is set only when right "217" is not of type none. It uses the
            // current action's farm group, or the default filter farm group when no action is
            // current.
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217"))
            {
                e.Params.ShowUsageFarmGroupId = CurrentItems.CurrentItem != null ?
                    CurrentItems.CurrentItem.ActionDescription.FarmGroupId
                    : ActionFilter.DefaultFilterSettings.GetDefaultFarmGroupId();
            }
        }

        /// <summary>
        /// Prepares the unit lookup for visible product units, limited to the unit kind derived
        /// from the current harvest line. The footer notifier is enabled. The loading level is
        /// chosen at the end with the same FilterParams and trigger rule as the other lookups.
        /// </summary>
        private void InitializeLookupUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            UnitKinds targetKind = UnitKinds.Undefined;
            e.Params.UnitUsageKinds = UnitUsageKinds.Products;
            e.Params.UnitVisibility = UnitVisibilityKind.Visible;

            e.Params.HasFooterNotifier = true;
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionHarvests != null && CurrentItems.CurrentItem.ActionHarvests.CurrentItem != null)
            {
                // The current line's unit is preselected only when it is set.
                if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionHarvests.CurrentItem.UnitId))
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.ActionHarvests.CurrentItem.UnitId };
                }

                // targetKind stays Undefined when there is no current harvest line or the line has
                // no product.
                if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionHarvests.CurrentItem.ProdFactId))
                {
                    LookupHarvest currentHarvest = LookupHarvestDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionHarvests.CurrentItem.ProdFactId);

                    //Récolte au moment de l'action 
                    if (currentHarvest.HarvestKind == HarvestKinds.Harvest)
                    {
                        // The unit kind comes from two lookups: the product's botanical species,
                        // then that species' UnitId, whose unit supplies UnitKinds.
                        LookupBotanicalSpecies currentBotanicalSpecies = LookupBotanicalSpeciesDataProviderDescription.GetEntity(currentHarvest.BotanicalSpeciesId);
                        targetKind = LookupUnitDataProviderApplicationDescription.GetEntity(currentBotanicalSpecies.UnitId).UnitKinds;
                    }
                    //Récolte mise à jour après l'action
                    else
                    {
                        // Any product kind other than Harvest is fixed to weights, whatever its
                        // species.
                        targetKind = UnitKinds.Weights;
                    }
                }
            }

            // Assigned after the branches, so Undefined is sent whenever no harvest line drove the
            // choice.
            e.Params.UnitKinds = targetKind;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.StaticLookupItemsSource)
            {
                e.Params.LoadingLevel = LoadingLevel.Average;
            }
        }

        /// <summary>
        /// Builds the plot lookup parameters in a fixed order. Plot kinds are set before
        /// SetFertiDataForInitLookupPlot, which replaces them for advised actions.
        /// BotanicalSpeciesIds is reset inside its own helper, so the order of the remaining
        /// helpers only matters where two of them write the same field.
        /// </summary>
        private void InitializeLookupPlot(object sender, InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            SetHarvestYearIdsForInitLookupPlot(e);
            SetFarmIdsForInitLookupPlot(e);
            SetPlotKindsForInitLookupPlot(e);
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.StaticLookupItemsSource)
            {
                e.Params.LoadingLevel = LoadingLevel.Average;
            }
            SetAffectedIdsAndCurrentPlotIdForInitLookupPlot(e);
            SetBotanicalSpeciesIdForInitLookupPlot(e);
            SetSurfaceUnitIdForInitLookupPlot(e);
            SetFertiDataForInitLookupPlot(e);

            // The column layout is the same for every action: plot kind, islet code and crop name
            // are shown, and the other columns are hidden.
            e.Params.DisplayPlotKindColumn = true;
            e.Params.DisplayIsletNameColumn = false;
            e.Params.DisplayIsletCodeColumn = true;
            e.Params.DisplayIsletCodeRoColumn = false;
            e.Params.DisplayCropNameColumn = true;
            e.Params.DisplaySoilKindColumn = false;
            e.Params.DisplayVarietyNameColumn = false;
            // Without a current action, the picker is not a ferti action selector.
            e.Params.IsFertiActionSelector = (CurrentItems.CurrentItem?.ActionDescription.ActionStatusId == 4);
        }

        /// <summary>
        /// Appends the PlotId of each action plot with a non-empty id to AffectedIds, creating the
        /// list on the first plot. AffectedIds therefore stays null when ActionPlots is empty. An
        /// existing list is extended, not replaced.
        /// </summary>
        private void SetAffectedIdsAndCurrentPlotIdForInitLookupPlot(InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            if (CurrentItems.CurrentItem?.ActionPlots != null)
            {
                foreach (ActionPlotView item in CurrentItems.CurrentItem.ActionPlots)
                {
                    if (e.Params.AffectedIds == null)
                    {
                        e.Params.AffectedIds = new List<Guid>();
                    }

                    if (!GuidHelper.IsNullOrEmpty(item.PlotId))
                    {
                        e.Params.AffectedIds.Add(item.PlotId);
                    }
                }

                // CurrentPlotId is set only when a plot row is selected. Otherwise it keeps its
                // previous value.
                if (CurrentItems.CurrentItem.ActionPlots.CurrentItem != null)
                {
                    e.Params.CurrentPlotId = CurrentItems.CurrentItem.ActionPlots.CurrentItem.PlotId;
                }
            }
        }

        /// <summary>
        /// Only for actions whose status id is not 4 and that have at least two plots. The lookup
        /// then receives the surface unit of the plot at index 0, not of the selected plot.
        /// Single-plot or empty actions leave SurfaceUnitId unchanged.
        /// </summary>
        private void SetSurfaceUnitIdForInitLookupPlot(InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            if (CurrentItems.CurrentItem != null)
            {
                if ((CurrentItems.CurrentItem.ActionDescription.ActionStatusId != 4)
                    && CurrentItems.CurrentItem.ActionPlots.IsNotNullOrEmpty() && CurrentItems.CurrentItem.ActionPlots.Count > 1)
                {
                    // A missing lookup entity for the first plot leaves SurfaceUnitId unchanged
                    // rather than failing.
                    LookupPlot mainPlot = LookupPlotDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionPlots[0].PlotId);
                    if (mainPlot != null)
                    {
                        e.Params.SurfaceUnitId = mainPlot.SurfaceUnitId;
                    }
                }
            }
        }

        /// <summary>
        /// Clears any earlier species filter first, including one set before this helper. A filter
        /// is applied again only when the harvest tab right override is Readonly and the action has
        /// at least two plots.
        /// </summary>
        private void SetBotanicalSpeciesIdForInitLookupPlot(InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            e.Params.BotanicalSpeciesIds = null;
            if ((CurrentItems.CurrentItem != null) && (CurrentItems.CurrentItem.HarvestTabItemOverrideRightType == RightType.Readonly))
            {
                int firstPlotBotanicalSpeciesId = -1;
                if (CurrentItems.CurrentItem.ActionPlots != null && CurrentItems.CurrentItem.ActionPlots.Count > 1)
                {
                    // Plots other than the selected one are scanned in order, and the first whose
                    // lookup entity exists with a species id other than -1 wins. Except also drops
                    // entries equal to one another. Example: P1 selected, P2 without entity, P3
                    // with species 12 gives [12]. If none qualifies, the list is [-1].
                    var subPlots = CurrentItems.CurrentItem.ActionPlots.Except(new List<ActionPlotView> { CurrentItems.CurrentItem.ActionPlots.CurrentItem });
                    foreach (ActionPlotView subPlot in subPlots)
                    {
                        var plot = LookupPlotDataProviderDescription.GetEntity(subPlot.PlotId);
                        if (plot != null && plot.BotanicalSpeciesId != -1)
                        {
                            firstPlotBotanicalSpeciesId = plot.BotanicalSpeciesId;
                            break;
                        }
                    }

                    e.Params.BotanicalSpeciesIds = new List<int> { firstPlotBotanicalSpeciesId };
                }
            }
        }

        /// <summary>
        /// FertiSpec plot information is always requested. For advised actions, the kinds set
        /// earlier are overwritten with plots and secondary crops only, so undersown crops drop out
        /// even when they are managed. Ferti plots become required and the ferti crop is shown.
        /// </summary>
        private void SetFertiDataForInitLookupPlot(InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            e.Params.PlotInfoLevels = PlotInfoLevels.FertiSpec;
            if (IsCurrentActionAdvised)
            {
                e.Params.PVPlotKinds = PVPlotKinds.Plot | PVPlotKinds.SecondaryCrop;
                e.Params.IsFertiPlotRequired = true;
                e.Params.DisplayFertiCrop = true;
            }
        }
        /// <summary>
        /// Starts from Plot and adds a flag for each setting equal to 1. Example: both settings at
        /// 1 give Plot | UndersownCrop | SecondaryCrop, and any other value adds nothing.
        /// </summary>
        private static void SetPlotKindsForInitLookupPlot(InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            e.Params.PVPlotKinds = PVPlotKinds.Plot;

            if (PlotSettings.IsUndersownCropsManaged == 1)
            {
                e.Params.PVPlotKinds |= PVPlotKinds.UndersownCrop;
            }

            if (PlotSettings.IsSecondaryCropsManaged == 1)
            {
                e.Params.PVPlotKinds |= PVPlotKinds.SecondaryCrop;
            }
        }

        /// <summary>
        /// The default farm ids come from the filter settings, or a list holding only Guid.Empty
        /// when those are null or empty. Narrowing by farm group happens only with a current
        /// action, and only when there is typed filter input or the static items trigger.
        /// </summary>
        private void SetFarmIdsForInitLookupPlot(InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            List<Guid> targetFarmIds = ActionFilter.DefaultFilterSettings.FarmIds?.Any() == true
                ? ActionFilter.DefaultFilterSettings.FarmIds
                : new List<Guid> { Guid.Empty };

            e.Params.FarmIds = targetFarmIds;

            var currentItem = CurrentItems.CurrentItem;
            if (currentItem == null || (e.FilterParams == null && e.CurrentTrigger != InitializeTrigger.StaticLookupItemsSource))
            {
                return;
            }

            var farmCriteria = new LookupFarmFilter
            {
                IdsToLoad = targetFarmIds.ToHashSet(),
                LoadingLevel = LoadingLevel.None
            };

            // Only the target farms are fetched, at LoadingLevel.None, so that each farm's
            // FarmGroupId can be compared with the action's.
            var farms = InstanceFor(LookupFarmDataProvider.Description).GetEntities(farmCriteria, out _);
            Guid actionFarmGroupId = currentItem.ActionDescription.FarmGroupId;

            // With two or more plots, the list keeps only farms of the action's farm group. An
            // empty result is assigned as is and does not fall back to the defaults.
            if (currentItem.ActionPlots.Count > 1)
            {
                e.Params.FarmIds = farms
                        .Where(farm => farm.FarmGroupId == actionFarmGroupId)
                        .Select(farm => farm.Id)
                        .ToList();
            }
            else if (currentItem.ActionPlots.Count == 1 && !currentItem.IsAdding)
            {
                // For a single plot on an action being edited, the action detail is reloaded into
                // the current item. The same narrowing applies only if the reload succeeds and an
                // equipment, third or supply line already has a product. Otherwise the defaults
                // stay.
                BusinessResult result = new BusinessResult();
                LoadActionDetail(currentItem, ActionInfoLevels.None, null, result);
                if (CheckBusinessResult(result) && IsCurrentItemHasProdFactExceptHarvest())
                {
                    e.Params.FarmIds = farms
                        .Where(farm => farm.FarmGroupId == actionFarmGroupId)
                        .Select(farm => farm.Id)
                        .ToList();
                }
            }
        }

        /// <summary>
        /// Checks only the first entry of each of the equipment, third and supply collections;
        /// harvest lines are not looked at. Since &amp;&amp; binds tighter than ||, each pair reads
        /// as a non-empty collection whose first item has a non-empty ProdFactId. The caller
        /// ensures CurrentItem is not null.
        /// </summary>
        private bool IsCurrentItemHasProdFactExceptHarvest()
        {
           return CurrentItems.CurrentItem.ActionEquipments.IsNotNullOrEmpty() && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionEquipments[0].ProdFactId)
                    ||
                    CurrentItems.CurrentItem.ActionThirds.IsNotNullOrEmpty() && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionThirds[0].ProdFactId)
                    ||
                    CurrentItems.CurrentItem.ActionSupplies.IsNotNullOrEmpty() && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionSupplies[0].ProdFactId);

        }

        /// <summary>
        /// Plots are limited to the current harvest year. Without one, HarvestYearIds keeps its
        /// previous value.
        /// </summary>
        private void SetHarvestYearIdsForInitLookupPlot(InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            if (CurrentHarvestYear != null)
            {
                e.Params.HarvestYearIds = new List<Guid> { CurrentHarvestYear.Id };
            }
        }

        /// <summary>
        /// Does nothing unless an action with a selected plot is current. Even when the plot's
        /// lookup entity is missing, the loading level and data kinds are still set and only the
        /// species is left unchanged.
        /// </summary>
        private void InitializeLookupGrowthStage(object sender, InitializeLookupModuleEventArgs<LookupGrowthStageFilter> e)
        {
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionPlots != null && CurrentItems.CurrentItem.ActionPlots.CurrentItem != null)
            {
                LookupPlot plot = LookupPlotDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionPlots.CurrentItem.PlotId);
                if (plot != null)
                {
                    // Advised actions filter stages by the ferti description's species. Other
                    // actions use the plot's own species.
                    if (IsCurrentActionAdvised)
                    {
                        e.Params.BotanicalSpeciesId = plot.FertiDescription.FertiPlotBotanicalSpeciesId;
                    }
                    else
                    {
                        e.Params.BotanicalSpeciesId = plot.BotanicalSpeciesId;
                    }
                }

                if (e.FilterParams != null)
                {
                    e.Params.LoadingLevel = LoadingLevel.Full;
                    e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                    // With the creation or add-from-referential right on "93", typed searches
                    // cover all data kinds and may create user data from the referential. Without
                    // either right, they are limited to reference data.
                    if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "93")
                        || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "93"))
                    {
                        e.Params.DataKinds = DataKinds.All;
                        e.Params.CanCreateUserDataFromReferential = true;
                    }
                    else
                    {
                        e.Params.DataKinds = DataKinds.Reference;
                        e.Params.CanCreateUserDataFromReferential = false;
                    }
                }
                else if (e.CurrentTrigger == InitializeTrigger.StaticLookupItemsSource)
                {
                    // The static items list is always limited to reference data, whatever the
                    // rights.
                    e.Params.DataKinds = DataKinds.Reference;
                    e.Params.LoadingLevel = LoadingLevel.Average;
                }
            }
        }
        
        /// <summary>
        /// Operations are always requested with support kind id 1 and the intervention base and
        /// definition info levels. When the picker was opened from a support, the stored
        /// _operationKinds become the kind filter.
        /// </summary>
        private void InitializeLookupOperation(object sender, InitializeLookupModuleEventArgs<LookupOperationFilter> e)
        {
            e.Params.SupportKindId = 1;
            e.Params.OperationInfoLevels = OperationInfoLevels.InterventionBase | OperationInfoLevels.Definition;

            if (_openFromSupport)
            {
                e.Params.OperationKinds = _operationKinds;
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                // Advised actions never get all data kinds or user data creation, even with the
                // creation or add-from-referential right on "33".
                if (!IsCurrentActionAdvised
                    && (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "33")
                        || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "33")))
                {
                    e.Params.DataKinds = DataKinds.All;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
                else
                {
                    e.Params.DataKinds = DataKinds.Reference;
                    e.Params.CanCreateUserDataFromReferential = false;
                }
            }
            else if (e.CurrentTrigger == InitializeTrigger.StaticLookupItemsSource)
            {
                e.Params.LoadingLevel = LoadingLevel.Average;
                e.Params.DataKinds = DataKinds.Reference;
            }

            // The action's operation is preselected only when the description exists and its
            // OperationId is set.
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionDescription != null
                && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDescription.OperationId))
            {
                e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.ActionDescription.OperationId };
            }

            // Runs after the support branch, so for advised actions New | Modified in filter mode
            // replaces any _operationKinds set above.
            if (IsCurrentActionAdvised)
            {
                e.Params.OperationKinds = OperationKinds.New | OperationKinds.Modified;
                e.Params.IsOperationKindsFilterMode = true;
            }
                
            // Set right filters Attribute.
            e.Params.ApplyRights = true;
        }

        #endregion
    }
}
