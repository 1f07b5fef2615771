/*
 * Loads input actions and their detail collections (plots, equipments, thirds, supplies, harvests,
 * documents) into this module's entity and view collections, and keeps a cloned snapshot of each
 * loaded action keyed by Id. LoadData is the main path: it loads the business filter once,
 * optionally fetches actions through LoaderManager with the configured ActionFilter, fills
 * CurrentEntities, rebuilds the snapshot, then loads the requested details for the working or
 * current view. CalculateActionInfoLevelForProdFact works out which detail levels still need
 * loading from which collections are null. ReloadProperties re-fetches chosen actions and copies
 * selected parts onto existing items, and CompleteInitialAction copies freshly loaded detail
 * collections into the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Loader;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Plot;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule
    {
        #region Methods

        /// <summary>
        /// Attaches a third, by its ProdFactId, to the current action's current third entry,
        /// reloading the third lookup first when the action already has thirds, and throwing if
        /// that lookup reports business errors.
        /// </summary>
        private void AddActionThird(Guid farmLaborId)
        {
            if (CurrentItems.CurrentItem.ActionThirds != null)
            {
                // The set merges the existing ProdFactIds with the new id, so an id already
                // present is requested only once.
                var loadedActionThirdIds = new HashSet<Guid>();
                loadedActionThirdIds.UnionWith(CurrentItems.CurrentItem.ActionThirds.Select(item => item.ProdFactId));
                loadedActionThirdIds.Add(farmLaborId);

                // Queries are invalidated before GetEntities runs with the widened id set.
                LookupThirdDataProviderDescription.InvalidateAllQueries();
                var filter = new LookupThirdFilter { IdsToLoad = loadedActionThirdIds, LoadingLevel = LoadingLevel.Business, ThirdCategories = ThirdCategories.All };
                LookupThirdDataProviderDescription.GetEntities(filter, out var businessResult);
                ThrowBusinessResult(businessResult);
            }

            // The entity's collection is checked, not the view's; when it is null an empty
            // ActionThirdCollection is bound so the edit below has a collection to work on.
            if (CurrentItems.CurrentItem.Entity.ActionThirds == null)
            {
                ActionView.ActionThirdsProperty.CreateViewFromEntity(CurrentItems.CurrentItem, new ActionThirdCollection());
            }

            // The assignment is wrapped in BeginEdit/EndEdit so it goes through the item's edit
            // cycle.
            CurrentItems.CurrentItem.ActionThirds.CurrentItem.BeginEdit();
            CurrentItems.CurrentItem.ActionThirds.CurrentItem.ProdFactId = farmLaborId;
            CurrentItems.CurrentItem.ActionThirds.CurrentItem.EndEdit();
        }

        /// <summary>
        /// With None, builds the flags from scratch: each detail collection that is null on the
        /// view adds its level, and Harvest is added only when the operation shows harvests.
        /// Example: plots loaded, everything else null, harvest-visible operation gives
        /// Equipment|Third|Supply|Harvest. Document is not checked on this branch. With any other
        /// value, the entity overload prunes the given flags instead.
        /// </summary>
        private ActionInfoLevels CalculateActionInfoLevelForProdFact(ActionView actionView, ActionInfoLevels actionInfoLevels)
        {
            if (actionInfoLevels == ActionInfoLevels.None)
            {
                if (actionView.ActionPlots == null)
                {
                    actionInfoLevels |= ActionInfoLevels.Plot;
                }

                if (actionView.ActionEquipments == null)
                {
                    actionInfoLevels |= ActionInfoLevels.Equipment;
                }

                if (actionView.ActionThirds == null)
                {
                    actionInfoLevels |= ActionInfoLevels.Third;
                }

                if (actionView.ActionSupplies == null)
                {
                    actionInfoLevels |= ActionInfoLevels.Supply;
                }

                if (actionView.ActionHarvests == null)
                {
                    // The operation is looked up only when harvests are missing; the property
                    // pattern is false for a null operation as well as for IsHarvestVisible other
                    // than 1.
                    var operation = LookupOperationDataProviderDescription.GetEntity(actionView.ActionDescription.OperationId);

                    if (operation is { IsHarvestVisible: 1 })
                    {
                        actionInfoLevels |= ActionInfoLevels.Harvest;
                    }
                }
            }
            else
            {
                actionInfoLevels = CalculateActionInfoLevelForProdFact(actionView.Entity, actionInfoLevels);
            }

            return actionInfoLevels;
        }

        /// <summary>
        /// Clears each requested level whose collection is already loaded on the entity. Plot is
        /// the only level forced on when its collection is null. Harvest stays requested while
        /// _forceRefreshHarvest is set. Example: Supply|Third with thirds loaded and supplies null
        /// returns Supply|ActionInfo.
        /// </summary>
        private ActionInfoLevels CalculateActionInfoLevelForProdFact(Common.Action.Action action, ActionInfoLevels actionInfoLevels)
        {
            if (action.ActionPlots != null)
            {
                actionInfoLevels &= ~ActionInfoLevels.Plot;
            }
            else
            {
                actionInfoLevels |= ActionInfoLevels.Plot;
            }

            if (action.ActionEquipments != null)
            {
                actionInfoLevels &= ~ActionInfoLevels.Equipment;
            }

            if (action.ActionThirds != null)
            {
                actionInfoLevels &= ~ActionInfoLevels.Third;
            }

            if (action.ActionSupplies != null)
            {
                actionInfoLevels &= ~ActionInfoLevels.Supply;
            }

            if (action.ActionHarvests != null && !_forceRefreshHarvest)
            {
                actionInfoLevels &= ~ActionInfoLevels.Harvest;
            }

            if (action.ActionDocuments != null)
            {
                actionInfoLevels &= ~ActionInfoLevels.Document;
            }

            // A pending supply load also requests ActionInfo.
            if (actionInfoLevels.HasFlag(ActionInfoLevels.Supply))
            {
                actionInfoLevels |= ActionInfoLevels.ActionInfo;
            }
            return actionInfoLevels;
        }

        /// <summary>
        /// _isClosingDiagnosisAllowed is false while the diagnosis command runs, so any LoadData
        /// triggered during it skips CloseCurrentDiagnosis. Nothing happens when there are no
        /// items.
        /// </summary>
        public void LaunchDiagnostics(DisplayDataMode mode)
        {
            if (CurrentItems.Count > 0)
            {
                _isClosingDiagnosisAllowed = false;
                ActionTrackerDiagnosisCommand.Execute(mode);
                _isClosingDiagnosisAllowed = true;
            }
        }
        
        /// <summary>
        /// Returns false only when the action query reported HasTooManyItems; that violation is
        /// cleared and any remaining ones are thrown. The wait cursor is stopped in finally even
        /// when loading throws.
        /// </summary>
        public bool LoadData(ActionInfoLevels actionInfoLevels, ActionCollection actions = null, ActionView workingActionView = null)
        {
            Hourglass.StartWait();
            var returnValue = false;
            LoadBusinessFilterModule();
            try
            {
                var businessResult = new BusinessResult();
                // The harvest year is reset on every load, whatever levels are requested.
                _currentHarvestYear = new LookupHarvestYear();
                // Reloading action info discards the cached last input date and operation prices,
                // which depend on the action list.
                if (actionInfoLevels.HasFlag(ActionInfoLevels.ActionInfo))
                {
                    _lastInputActionDate = null;
                    _operationPrices = null;
                }

                if (actionInfoLevels.HasFlag(ActionInfoLevels.ActionInfo))
                {
                    // LoadActionInfo hands back the given actions unchanged when the caller
                    // supplied them, and fetches them only when none were passed.
                    actions = LoadActionInfo(actions, businessResult);
                    if (!businessResult.HasViolations())
                    {
                        // A null or empty result is replaced by an empty collection, so the
                        // lookups, entity load and snapshot below always get a non-null list.
                        if (actions.IsNotNullOrEmpty())
                        {
                            SearchLastInputActionDate(actions);
                        }
                        else
                        {
                            actions = new ActionCollection();
                        }

                        InitializeActionLookups(actions, businessResult);
                        _plotUnit = null;
                        // The snapshot is rebuilt from scratch: one clone per loaded action, keyed
                        // by its Id, so later edits to the live entities do not reach it.
                        _initialActions.Clear();
                        CurrentEntities.LoadFrom(actions);

                        foreach (Common.Action.Action actionEntity in actions)
                        {
                            Common.Action.Action actionEntityClone = actionEntity.Clone();
                            _initialActions.Add(actionEntityClone.Id, actionEntityClone);
                        }
                    }
                    else
                    {
                        // Too many items is treated as a soft outcome that only flips the return
                        // value; every other violation is thrown.
                        if (businessResult.HasViolations(BusinessErrorKindsPV.Rule.HasTooManyItems))
                        {
                            returnValue = true;
                            businessResult.Clear(BusinessErrorKindsPV.Rule.HasTooManyItems);
                        }

                        ThrowBusinessResult(businessResult);
                    }
                }

                #region ProdFact

                // An explicit working view takes precedence over the current selection.
                var actionView = workingActionView ?? CurrentItems.CurrentItem;
                if (actionView != null)
                {
                    // Details load only when at least one detail level is requested; ActionInfo,
                    // Validation or Weather alone skip this step.
                    if (actionInfoLevels.HasFlag(ActionInfoLevels.Plot) ||
                        actionInfoLevels.HasFlag(ActionInfoLevels.Equipment) ||
                        actionInfoLevels.HasFlag(ActionInfoLevels.Third) ||
                        actionInfoLevels.HasFlag(ActionInfoLevels.Harvest) ||
                        actionInfoLevels.HasFlag(ActionInfoLevels.Supply) ||
                        actionInfoLevels.HasFlag(ActionInfoLevels.Document))
                    {
                        LoadActionDetail(actionView, actionInfoLevels, null, businessResult);
                    }
                }
                #endregion

                // The timeline bounds follow the filter's start and end dates when filter settings
                // exist.
                if (ActionFilter != null && ActionFilter.ActionFilterSettings != null)
                {
                    TimeLineMinDate = ActionFilter.ActionFilterSettings.StartingFilterDate;
                    TimeLineMaxDate = ActionFilter.ActionFilterSettings.EndingFilterDate;
                }

                RaisePropertyChanged(nameof(IsExtendedTabItemProdFactRightType));

                // Ensures a selection exists whenever the list is not empty.
                if (CurrentItems.Any() && CurrentItems.CurrentItem == null)
                {
                    CurrentItems.MoveCurrentToFirst();
                }

                // minimize RefreshSuppliesHasCaution calls
                if (actionInfoLevels.HasFlag(ActionInfoLevels.Supply))
                {

                    // Caution refresh runs only for the current item and only once its supplies
                    // are loaded.
                    if (CurrentItems?.CurrentItem?.ActionSupplies != null)
                    {
                        RefreshSuppliesHasCaution(CurrentItems.CurrentItem);
                    }
                }

                // The open diagnosis closes only when supply diagnosis is active,
                // LaunchDiagnostics is not running, and Validation was requested.
                if (_isSupplyDiagnosisActive && _isClosingDiagnosisAllowed &&
                        actionInfoLevels.HasFlag(ActionInfoLevels.Validation))
                {
                    CloseCurrentDiagnosis();
                }

            }
            finally
            {
                Hourglass.StopWait();
            }

            // Inverted so callers get true for a normal load.
            return !returnValue;
        }

        /// <summary>
        /// Fetches only when no actions were passed, a default harvest year is set and at least one
        /// farm is selected; otherwise the input, possibly null, is returned. Results merge into
        /// the caller's BusinessResult, so earlier violations there also block wrapping the result.
        /// </summary>
        private ActionCollection LoadActionInfo(ActionCollection actions, BusinessResult businessResult)
        {
            if (actions == null && !ActionFilter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty())
            {
                SetLoadDataActionFilter();

                if (ActionFilter.DefaultFilterSettings.FarmIds != null && ActionFilter.DefaultFilterSettings.FarmIds.Count > 0)
                {
                    var result = LoaderManager.Load<Common.Action.Action, ActionFilter>(LoadingType.Synchronous, ThresholdConcept.PV, ActionFilter, ServiceProviderHelper<IInputActionService>.Instance);
                    businessResult.Merge(result);

                    if (businessResult.IsSuccess)
                    {
                        actions = new ActionCollection(result.Value);
                        InitializeActionsDrenchVolume(actions);
                    }
                }
            }

            return actions;
        }

        /// <summary>
        /// Sets the filter for a full load: Complete level, visible actions only, diagnosis info,
        /// and ActionInfo|Validation|Weather, plus Cuaderno when that right is held.
        /// HasFertiActionsRight is true when function "130" is unregistered or its RightType is not
        /// None.
        /// </summary>
        private void SetLoadDataActionFilter()
        { 
            ActionFilter.WithDiagnosisInfo = true;
            ActionFilter.LoadOnlyVisibleActions = true;
            ActionFilter.LoadingLevel = LoadingLevel.Complete;
            ActionFilter.ActionInfoLevel = ActionInfoLevels.ActionInfo | ActionInfoLevels.Validation | ActionInfoLevels.Weather;
            if (HasCuadernoRight)
            {
                ActionFilter.ActionInfoLevel |= ActionInfoLevels.Cuaderno;
            }
            ActionFilter.HasFertiActionsRight = FunctionManager.Instance.GetFunction("130") == null || FunctionManager.Instance.GetFunction("130").RightType != RightType.None;
        }

        /// <summary>
        /// Every detail level except Validation and Synthesis, which callers must request
        /// explicitly.
        /// </summary>
        public static ActionInfoLevels AllLoadingInfoLevels => ActionInfoLevels.ActionInfo | ActionInfoLevels.Plot | ActionInfoLevels.Supply | ActionInfoLevels.Equipment | ActionInfoLevels.Third | ActionInfoLevels.Harvest | ActionInfoLevels.Weather | ActionInfoLevels.Cuaderno | ActionInfoLevels.Document;

        public void ReloadProperties(HashSet<Guid> actionIds)
        {
            ReloadProperties(actionIds, AllLoadingInfoLevels);
        }

        /// <summary>
        /// An empty id set returns without calling the service. Actions are fetched at Molecular
        /// level with thresholds ignored, then each item in CurrentItems whose Id came back
        /// receives only the parts selected in infoLevels; items not returned stay untouched.
        /// </summary>
        public void ReloadProperties(HashSet<Guid> actionIds, ActionInfoLevels infoLevels)
        {
            if (actionIds.Count == 0)
            {
                return;
            }
            var filter = new ActionFilter
            {
                RespectThreshold = false,
                WithDiagnosisInfo=true,
            };
            var actions = ServiceProviderHelper<IInputActionService>.Instance.LoadActions(actionIds.ToList(), LoadingLevel.Molecular, infoLevels, filter, out var businessResult);
            CheckBusinessResult(businessResult);

            // Indexed by Id so each current item is matched by a single lookup.
            var actionsDictionary = actions.ToDictionary(item => item.Id);

            foreach (var item in CurrentItems)
            {
                if (actionsDictionary.TryGetValue(item.Id, out var itemToClone))
                {
                    if ((infoLevels & ActionInfoLevels.Synthesis) != 0)
                    {
                        // SetPropertiesWithoutEdit copies the values without opening an edit cycle
                        // on the item.
                        item.SetPropertiesWithoutEdit(itemToClone.ActionSummary);
                    }
                    if ((infoLevels & ActionInfoLevels.ActionInfo) != 0)
                    {
                        item.SetPropertiesWithoutEdit(itemToClone.ActionDescription);
                    }
                    if ((infoLevels & ActionInfoLevels.Plot) != 0)
                    {
                        item.SetPropertiesWithoutEdit(itemToClone.ActionPlots);
                    }
                    if ((infoLevels & ActionInfoLevels.Supply) != 0)
                    {
                        item.SetPropertiesWithoutEdit(itemToClone.ActionSupplies);
                    }
                    if ((infoLevels & ActionInfoLevels.Equipment) != 0)
                    {
                        item.SetPropertiesWithoutEdit(itemToClone.ActionEquipments);
                    }
                    if ((infoLevels & ActionInfoLevels.Third) != 0)
                    {
                        item.SetPropertiesWithoutEdit(itemToClone.ActionThirds);
                    }
                    if ((infoLevels & ActionInfoLevels.Harvest) != 0)
                    {
                        item.SetPropertiesWithoutEdit(itemToClone.ActionHarvests);
                    }
                    if ((infoLevels & ActionInfoLevels.Document) != 0)
                    {
                        item.SetPropertiesWithoutEdit(itemToClone.ActionDocuments);
                    }
                    if ((infoLevels & ActionInfoLevels.Weather) != 0)
                    {
                        item.SetPropertiesWithoutEdit(itemToClone.ActionWeather);
                    }
                    if ((infoLevels & ActionInfoLevels.Cuaderno) != 0)
                    {
                        item.SetPropertiesWithoutEdit(itemToClone.CuadernoAction);
                    }
                }
            }
        }


        /// <summary>
        /// Runs once per module; IsFilterLoaded guards repeat calls. View mode and rights are
        /// pushed to the filter module before LoadFilter, and only when it is an
        /// ActionBusinessFilterModule.
        /// </summary>
        private void LoadBusinessFilterModule()
        {
            if (!IsFilterLoaded)
            {
                if (BusinessFilterModule is ActionBusinessFilterModule filterModule)
                {
                    filterModule.ViewMode = ViewMode;
                    filterModule.HasRightOnAllActions = HasRightOnAllActions;
                }

                BusinessFilterModule.LoadFilter();
                IsFilterLoaded = true;
            }
        }

        /// <summary>
        /// Derives volume per hectare from total volume and initial worked surface. Example:
        /// DrenchVolume 300 over 2 ha gives 150. A zero surface leaves DrenchVolumeByHa unchanged
        /// rather than dividing by zero.
        /// </summary>
        private static void InitializeActionsDrenchVolume(ActionCollection actions)
        {
            actions.ForEach(
                item =>
                {
                    if (item.ActionDescription.InitialTotalWorkedSurface != decimal.Zero)
                    {
                        item.ActionDescription.DrenchVolumeByHa =
                            item.ActionDescription.DrenchVolume / item.ActionDescription.InitialTotalWorkedSurface;
                    }
                });
        }

        /// <summary>
        /// Replaces the entities without fetching, without loading details and without rebuilding
        /// the snapshot.
        /// </summary>
        public void LoadFromEntities(ActionCollection actions)
        {
            _currentHarvestYear = new LookupHarvestYear();
            CurrentEntities.LoadFrom(actions);
        }

        /// <summary>
        /// Copies detail collections just loaded on src into its snapshot entry, for each requested
        /// level whose collection is non-null. The masked comparison is equivalent to HasFlag. Each
        /// element is cloned, so the snapshot shares no items with the live entity. Nothing happens
        /// when the snapshot is empty.
        /// </summary>
        private void CompleteInitialAction(Common.Action.Action src, ActionInfoLevels actionInfoLevels)
        {
            if (_initialActions.IsNullOrEmpty())
            {
                return;
            }

            _initialActions.TryGetValue(src.Id, out var dst);

            if ((int)(actionInfoLevels & ActionInfoLevels.Plot) == (int)ActionInfoLevels.Plot && src.ActionPlots != null)
            {
                dst.ActionPlots = new ActionPlotCollection(src.ActionPlots.Select(item => (ActionPlot)item.Clone()));
            }
            if ((int)(actionInfoLevels & ActionInfoLevels.Equipment) == (int)ActionInfoLevels.Equipment && src.ActionEquipments != null)
            {
                dst.ActionEquipments = new ActionEquipmentCollection(src.ActionEquipments.Select(item => (ActionEquipment)item.Clone()));
            }
            if ((int)(actionInfoLevels & ActionInfoLevels.Supply) == (int)ActionInfoLevels.Supply && src.ActionSupplies != null)
            {
                dst.ActionSupplies = new ActionSupplyCollection(src.ActionSupplies.Select(item => (ActionSupply)item.Clone()));
            }
            if ((int)(actionInfoLevels & ActionInfoLevels.Third) == (int)ActionInfoLevels.Third && src.ActionThirds != null)
            {
                dst.ActionThirds = new ActionThirdCollection(src.ActionThirds.Select(item => (ActionThird)item.Clone()));
            }
            if ((int)(actionInfoLevels & ActionInfoLevels.Harvest) == (int)ActionInfoLevels.Harvest && src.ActionHarvests != null)
            {
                dst.ActionHarvests = new ActionHarvestCollection(src.ActionHarvests.Select(item => (ActionHarvest)item.Clone()));
            }
            if ((int)(actionInfoLevels & ActionInfoLevels.Document) == (int)ActionInfoLevels.Document && src.ActionDocuments != null)
            {
                // Documents go into a plain List, and their Clone needs no cast, unlike the other
                // collections.
                dst.ActionDocuments = new List<ActionDocument>(src.ActionDocuments.Select(item => item.Clone()));
            }
        }
        #endregion
    }
}
