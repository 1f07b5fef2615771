/*
 * Shows a read-only history of one plot's fertilizing actions over a configurable number of years
 * and filters them by mineral or organic supply. LoadData fetches the actions through
 * IInputActionService, fills the operation and supply lookup caches, then calls FilterActions,
 * which builds the displayed list from the supplies it finds in the supply cache. Changing
 * ShowMineralFertilizers or ShowOrganicFertilizers only re-filters the loaded actions and does not
 * query again. UpdateHarvesYearCommand clears the loaded actions and reloads them. ShowActions
 * opens the selected action in a modal input-action form.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Fertilizing.Action
{
    /// <summary>
    /// Items are wrapped as ActionView, and the base is built with the ReadOnly option, so the list
    /// itself offers no editing.
    /// </summary>
    public class ActionHistoryModule : UIListModule<Common.Action.Action, ActionView>
    {
        public static readonly ViewValueProperty<ActionHistoryModule, bool> ShowOrganicFertilizersProperty = new ViewValueProperty<ActionHistoryModule, bool>(nameof(ShowOrganicFertilizers));
        public static readonly ViewValueProperty<ActionHistoryModule, bool> ShowMineralFertilizersProperty = new ViewValueProperty<ActionHistoryModule, bool>(nameof(ShowMineralFertilizers));
        public static readonly ViewValueProperty<ActionHistoryModule, int> HistoryYearsCountProperty = new ViewValueProperty<ActionHistoryModule, int>(nameof(HistoryYearsCount));
        /// <summary>
        /// The command's handler reloads the history, for example after HistoryYearsCount has
        /// changed.
        /// </summary>
        public static readonly ViewCommandProperty<ActionHistoryModule> UpdateHarvesYearCommandProperty = new ViewCommandProperty<ActionHistoryModule>(nameof(UpdateHarvesYearCommand), UpdateHarvestYearCommand_Execute);

        public ActionHistoryModule()
            : base(UIModuleBaseOptions.ReadOnly)
        {
            // LoadData passes this count of years to LoadActionHistory.
            HistoryYearsCount = 5;
            // The Changing handlers can veto turning a filter off. The Changed handler re-filters
            // the actions that are already loaded.
            ShowMineralFertilizersProperty.Changing += ShowMineralFertilizersProperty_Changing;
            ShowOrganicFertilizersProperty.Changing += ShowOrganicFertilizersProperty_Changing;
            ShowMineralFertilizersProperty.Changed += ShowFertilizersProperty_Changed;
            ShowOrganicFertilizersProperty.Changed += ShowFertilizersProperty_Changed;
        }

        /// <summary>
        /// Only Organic or Mineral turns a filter on. Any other kind leaves both flags false, so
        /// FilterActions keeps no action until a flag is set.
        /// </summary>
        public ActionHistoryModule(Guid plotId, Common.Fertilizing.IntakeKind intakeKind)
            : this()
        {
            _plotId = plotId;
            if(intakeKind == Common.Fertilizing.IntakeKind.Organic)
            {
                ShowOrganicFertilizers = true;
            }
            else if (intakeKind == Common.Fertilizing.IntakeKind.Mineral)
            {
                ShowMineralFertilizers = true;
            }
        }

        /// <summary>
        /// Passes false because non-fertilizing supplies were already stripped during the first
        /// filtering after load.
        /// </summary>
        private static void ShowFertilizersProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.Windows.Data.ListOfEntities<Common.Action.Action>, ActionHistoryModule, bool> e)
        {
            e.EntityView.FilterActions(false);
        }

        /// <summary>
        /// Example: organic is true and mineral is false, and organic is proposed false. The change
        /// is cancelled, so the setters can never turn off the last active filter. Turning a flag
        /// on is always accepted.
        /// </summary>
        private static void ShowOrganicFertilizersProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Lanlavik.Windows.Data.ListOfEntities<Common.Action.Action>, ActionHistoryModule, bool> e)
        {
            if(!e.ProposedValue && !e.EntityView.ShowMineralFertilizers)
            {
                e.CancelValue = true;
            }
        }

        private static void ShowMineralFertilizersProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Lanlavik.Windows.Data.ListOfEntities<Common.Action.Action>, ActionHistoryModule, bool> e)
        {
            if(!e.ProposedValue && !e.EntityView.ShowOrganicFertilizers)
            {
                e.CancelValue = true;
            }
        }

        public UnitSettings UnitSettings
        {
            get { return SettingsManager.GetSettings<UnitSettings>(); }
        }

        public string AllDecimalsSurfaceFormat
        {
            get { return ParcelRule.SurfaceFormat(UnitSettings, Common.Parcels.PlotKindSurfaceUnitType.Api, true); }
        }

        public bool ShowOrganicFertilizers
        {
            get { return GetValue(ShowOrganicFertilizersProperty); }
            set { SetValue(ShowOrganicFertilizersProperty, value); }
        }

        public bool ShowMineralFertilizers
        {
            get { return GetValue(ShowMineralFertilizersProperty); }
            set { SetValue(ShowMineralFertilizersProperty, value); }
        }

        public int HistoryYearsCount
        {
            get { return GetValue(HistoryYearsCountProperty); }
            set { SetValue(HistoryYearsCountProperty, value); }
        }

        public ViewCommand UpdateHarvesYearCommand
        {
            get { return GetValue(UpdateHarvesYearCommandProperty); }
        }

        private static void UpdateHarvestYearCommand_Execute(object sender, ViewCommandExecutedEventArgs<ActionHistoryModule> e)
        {
            e.EntityView.ReloadData();
        }

        /// <summary>
        /// Clearing _actions makes LoadData run the service query again instead of only
        /// re-filtering.
        /// </summary>
        private void ReloadData()
        {
            _actions = null;
            LoadData();
        }

        /// <summary>
        /// On a failed or null service result, the method returns while _actions is still null, so
        /// the next call queries again.
        /// </summary>
        internal void LoadData()
        {
            if (_actions == null)
            {
                var actionResult = InstanceOf<IInputActionService>().LoadActionHistory(_plotId, HistoryYearsCount);
                if (!CheckBusinessResult(actionResult) || actionResult.Value == null)
                {
                    return;
                }

                _actions = actionResult.Value;

                // First pass: loads the operation of each action with Constant data kind. The
                // cache result is merged into actionResult so that a single check covers both
                // calls.
                LookupOperationFilter lookupOperationFilter = new LookupOperationFilter()
                {
                    IdsToLoad = new System.Collections.Generic.HashSet<Guid>(_actions.Select(item => item.ActionDescription.OperationId)),
                    LoadingLevel = LoadingLevel.Simple,
                    DataKinds = PV.Common.DataKinds.Constant
                };

                var loadingResult = this.LookupOperationDataProviderDescription.GetEntities(lookupOperationFilter, out BusinessResult cacheResult);
                actionResult.Merge(cacheResult);

                if (!CheckBusinessResult(actionResult))
                {
                    return;
                }

                // One manager receives two filters: the national operations of the loaded
                // operations, and the fertilizing supplies. LoadEntities(this) then runs, and its
                // result is merged and checked.
                LoadingListManager managerOperationNational = new LoadingListManager<Common.Action.Action>();

                // The same filter object is reused. Only the ids and the data kind change, and
                // LoadingLevel stays Simple. Operations without a NationalId add nothing to the
                // set.
                lookupOperationFilter.IdsToLoad = new System.Collections.Generic.HashSet<Guid>(loadingResult.Where(item => item.NationalId != null).Select(item => item.NationalId.Value));
                lookupOperationFilter.DataKinds = PV.Common.DataKinds.Dynamic;

                managerOperationNational.GetEntities(lookupOperationFilter);

                // The HashSet keeps each supply id once, even when several actions share that
                // supply.
                var supplyIdsToLoad = new System.Collections.Generic.HashSet<Guid>(_actions.SelectMany(item => item.ActionSupplies).Select(item => item.ProdFactId));

                LookupSupplyFilter lookupSupplyFilter = new LookupSupplyFilter()
                {
                    IdsToLoad = supplyIdsToLoad,
                    LoadingLevel = LoadingLevel.Simple,
                    DataKinds = PV.Common.DataKinds.Constant,
                    SupplyCategories = SupplyCategories.Fertilizing
                };

                managerOperationNational.GetEntities(lookupSupplyFilter);

                actionResult.Merge(managerOperationNational.LoadEntities(this));
                if (!CheckBusinessResult(actionResult))
                {
                    return;
                }
            }

            // true makes the first filtering after a load strip supplies that are not in the
            // fertilizing cache.
            FilterActions(true);
        }

        /// <summary>
        /// Created on first access and kept in the field. FilterActions reads its cache for every
        /// action.
        /// </summary>
        public LookupSupplyDataProvider LookupSupplyDataProviderDescription
        {
            get
            {
                if (_lookupSupplyDataProviderDescription == null)
                {
                    _lookupSupplyDataProviderDescription = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
                }

                return _lookupSupplyDataProviderDescription;
            }
        }

        /// <summary>
        /// Created lazily the same way. LoadData uses it for the first operation query.
        /// </summary>
        public LookupOperationDataProvider LookupOperationDataProviderDescription
        {
            get
            {
                if (_lookupOperationDataProviderDescription == null)
                {
                    _lookupOperationDataProviderDescription = InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description);
                }

                return _lookupOperationDataProviderDescription;
            }
        }

        /// <summary>
        /// Rebuilds the displayed list from _actions using the current flags. Returns quietly
        /// before the data has been loaded.
        /// </summary>
        private void FilterActions(bool needRemoveNotFertilizerSupply)
        {
            if (_actions == null)
                return;

            Hourglass.StartWait();

            var filteredAction = new ActionCollection();
            foreach (var action in _actions)
            {
                // Only entries already in the cache come back, so supplies outside the fertilizing
                // category loaded by LoadData are absent here. The out result is discarded.
                var supplies = LookupSupplyDataProviderDescription.GetEntitiesInCache(action.ActionSupplies.Select(asu => asu.ProdFactId), out _);
                if (needRemoveNotFertilizerSupply)
                {
                    // Is applied to the loaded action itself rather than a copy, which is why it
                    // runs only on the first filtering after a load.
                    ActionHelper.RemoveActionSupplies(action, new HashSet<Guid>(supplies.Select(s => s.Id)));
                }

                // Actions with no supplies left are not shown at all.
                if (!action.ActionSupplies.IsNullOrEmpty())
                {
                    var supplyIds = new List<Guid>();
                    bool hasMineralSupply = false, hasOrganicSupply = false;
                    foreach (var actionSupply in action.ActionSupplies)
                    {
                        // A supply missing from the cache counts toward neither kind and is never
                        // shown.
                        var supply = supplies.FirstOrDefault(ls => ls.Id == actionSupply.ProdFactId);
                        if (supply != null)
                        {
                            // Every supply that is not mineral is treated as organic.
                            if (FertilizerRule.IsMineralSupply(supply.SupplyKindId))
                            {
                                hasMineralSupply = true;
                                if (ShowMineralFertilizers)
                                    supplyIds.Add(supply.Id);
                            }
                            else
                            {
                                hasOrganicSupply = true;
                                if(ShowOrganicFertilizers)
                                    supplyIds.Add(supply.Id);
                            }
                        }
                    }
                    
                    // Example: an action has one mineral and one organic supply, and only mineral
                    // is shown. supplyIds holds the mineral id, so the action is kept in trimmed
                    // form. With both flags off, supplyIds stays empty and the action is skipped.
                    if (!supplyIds.IsNullOrEmpty())
                    {
                        filteredAction.Add(GetFilteredAction(hasMineralSupply, hasOrganicSupply, action, supplyIds));
                    }
                }
            }

            // The visible entities are replaced in one load and then re-sorted. The hourglass
            // covers the whole pass.
            CurrentEntities.LoadFrom(filteredAction);
            SortDatas();
            Hourglass.StopWait();
        }

        /// <summary>
        /// Copies only when the action mixes both kinds and exactly one flag is on. The copy is
        /// trimmed with the visible supply ids, so the action held in _actions keeps all its
        /// supplies and switching the other flag back on can show them again. In every other case
        /// the original instance is returned.
        /// </summary>
        private Common.Action.Action GetFilteredAction(bool hasMineralFertilizers, bool hasOrganicFertilizers, Common.Action.Action action, List<Guid> supplyIds)
        {
            Common.Action.Action filteredAction = action;
            if (hasMineralFertilizers && hasOrganicFertilizers)
            {
                // && binds tighter than ||, so this is true when exactly one of the two flags is
                // set.
                if(ShowMineralFertilizers && !ShowOrganicFertilizers || ShowOrganicFertilizers && !ShowMineralFertilizers)
                {
                    filteredAction = action.DeepCopy();
                    ActionHelper.RemoveActionSupplies(filteredAction, new HashSet<Guid>(supplyIds));
                }
            }

            return filteredAction;
        }

        /// <summary>
        /// Orders rows by year descending, then by starting date, then by plot kind. The
        /// descriptions are added inside DeferRefresh so the view refreshes once instead of once
        /// per description.
        /// </summary>
        private void SortDatas()
        {
            CurrentItems.SortDescriptions.Clear();

            using (CurrentItems.DeferRefresh())
            {
                SortDescription sdYearId = new SortDescription("ActionDescription.YearId", System.ComponentModel.ListSortDirection.Descending);
                SortDescription sdStartingDate = new SortDescription("ActionDescription.StartingDate", System.ComponentModel.ListSortDirection.Ascending);
                SortDescription sdPlotKind = new SortDescription("PVPlotKind", System.ComponentModel.ListSortDirection.Ascending);

                CurrentItems.SortDescriptions.Add(sdYearId);
                CurrentItems.SortDescriptions.Add(sdStartingDate);
                CurrentItems.SortDescriptions.Add(sdPlotKind);
            }
        }

        /// <summary>
        /// Requires a current item, because its entity and harvest year are read without a null
        /// check. Returns Cancel when the input module loads nothing for that action.
        /// </summary>
        public DialogResult ShowActions()
        {
            // Only the selected action is handed to the input module, as a one-item collection.
            ActionCollection synchActionCollection = new ActionCollection() { CurrentItems.CurrentItem.Entity };
            var defaultFilterSettings = new DefaultFilterSettings
            {
                HarvestYearId = CurrentItems.CurrentItem.ActionDescription.HarvestYearId
            };

            var inputActionModule = new InputActionModule();
            inputActionModule.OnInitialized();
            inputActionModule.ActionFilter = new ActionFilter()
            {
                DefaultFilterSettings = defaultFilterSettings
            };
            // Sets the state that marks the module as a modal form opened from this history.
            inputActionModule.CurrentDiagnosisContext = DiagnosisContext.None;
            inputActionModule.IsFilterLoaded = true;
            inputActionModule.States.Include(CommonStates.UIModaleFormState);
            inputActionModule.States.Include(CommonStates.OpenFromActionHistoryState);
            // Loads the action at the Full info level. Tab index 1 is selected after loading.
            inputActionModule.LoadData(ActionInfoLevels.Full, synchActionCollection, null);
            inputActionModule.CurrentTabControlIndex = 1;

            if (inputActionModule.CurrentItems.Any())
            {
                // The detail control needs a current item, so the first row is selected when none
                // is.
                if (inputActionModule.CurrentItems.CurrentItem == null)
                {
                    inputActionModule.CurrentItems.MoveCurrentToFirst();
                }

                var inputActionDetailControl = new InputActionDetailControl
                {
                    DataContext = inputActionModule.CurrentItems,
                    Module = inputActionModule
                };

                // The using block disposes the modal form once the dialog closes, and its
                // DialogResult is returned to the caller.
                using (var form = new UIModalForm(inputActionModule, inputActionDetailControl, ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ConsultationActionModalTitle"), true))
                {
                    return form.ShowDialog(false);
                }
            }
            else
            {
                return DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Set only by the second constructor and passed to LoadActionHistory.
        /// </summary>
        private Guid _plotId;
        /// <summary>
        /// The actions as loaded. FilterActions never replaces this field, and a null value means
        /// not yet loaded.
        /// </summary>
        private ActionCollection _actions;
        private LookupSupplyDataProvider _lookupSupplyDataProviderDescription;
        private LookupOperationDataProvider _lookupOperationDataProviderDescription;
    }
}
