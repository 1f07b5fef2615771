/*
 * Loads, edits and saves supply entries and their item lines for a screen whose entry kind, info
 * level, purchase-unit handling and stock display come from abstract properties of each subclass.
 * LoadData fetches entries through IInputSupplyEntryService and then preloads the lookup lists
 * that the rows refer to: farms, thirds, units, invoice kinds, supplies and batch numbers. Lookup
 * Initialize handlers shape the farm, supply and unit filters from the current entry and the
 * current line. Changing a line's supply picks its unit, and the supply selector adds and removes
 * lines in bulk. On save, Manager_SaveExecuted runs exactly one of the delete, add or update paths
 * and then notifies UpdateStockUIHelper. Two fields carry state between calls: _oldSupplyIds
 * gathers replaced or removed supply ids for the next update, and _lastThirdId passes the third of
 * the last added entry to the next new entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.UI.Economic.Supply;
using Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Abstract base for the supply-entry list modules; subclasses decide which entry kind and info
    /// level are loaded, whether purchase units are used, and which delete message path applies.
    /// </summary>
    public abstract class InputSupplyEntryModule : PVModule<SupplyEntry, SupplyEntryView>
    {
        #region Variables

        /// <summary>
        /// Set by SaveAdded from the current entry's third and read once by
        /// SupplyEntryViewInstance_SetDefaultValues, which nulls it right away, so only the first
        /// new entry after an add inherits that third.
        /// </summary>
        private Guid? _lastThirdId;
        /// <summary>
        /// Supply ids that existing entries no longer reference: old values replaced on a line and
        /// the ids of deleted lines. SaveModified hands them to UpdateStockUIHelper.UpdatedEntries.
        /// Duplicates collapse because the field is a set.
        /// </summary>
        private readonly HashSet<Guid> _oldSupplyIds = new HashSet<Guid>();

        #endregion

        #region Construction

        /// <summary>
        /// Passes item save mode and a stable validation scope to the base, then wires the save,
        /// lookup, view and delete handlers that the rest of the class depends on.
        /// </summary>
        protected InputSupplyEntryModule()
            : base(UIListModuleOptions.ItemSaveMode,
                UIModuleBaseOptions.ValidationScopeStable)
        {
            // Every save of this module goes through Manager_SaveExecuted, which chooses between
            // the delete, add and update paths.
            Manager.SaveExecuted += Manager_SaveExecuted;

            InitLookupEvents();
            InitViewEvents();

            // Posting to the synchronization context defers AddNotifier until that context
            // processes the callback, which happens after this constructor and any derived
            // constructor have returned, instead of running it during construction.
            AsyncOperationManager.SynchronizationContext.Post(o => AddNotifier(), null);
            // The delete confirmation text comes from SupplyEntryDeleteManager, built with the
            // same DeleteMessagePath that SaveDeleted uses for the actual deletion.
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
        }

        /// <summary>
        /// Subscribes InputSupplyEntryModule_Notified to the supply footer notifier, which handles
        /// access checks, navigation and selection requests coming from the supply lookup footer.
        /// </summary>
        private void AddNotifier()
        {
            InstanceFor(SupplyFooterNotifierDescriptions.SupplyFooterNotifierDescription).Notified +=
                InputSupplyEntryModule_Notified;
        }
        #endregion

        #region Chargement des événements

        /// <summary>
        /// Hooks defaults and validation for new entries and new lines, tracks supply changes and
        /// line deletions for _oldSupplyIds, and loads item lines lazily when their grid becomes
        /// visible.
        /// </summary>
        private void InitViewEvents()
        {
            SupplyEntryView.SupplyEntryViewInstance.SetDefaultValues += SupplyEntryViewInstance_SetDefaultValues;
            SupplyEntryView.SupplyEntryViewInstance.Validating += SupplyEntryViewInstance_Validating;
            ItemSupplyEntryView.SupplyIdProperty.Changed += SupplyIdProperty_Changed;
            SupplyEntryView.ItemSupplyEntriesProperty.DeleteItems += ItemSupplyEntriesProperty_DeleteItems;
            SupplyEntryView.ItemSupplyEntriesProperty.LoadingValueOnVisible +=
                ItemSupplyEntriesProperty_LoadingValueOnVisible;
            ItemSupplyEntryView.ItemSupplyEntryViewInstance.SetDefaultValues += ItemSupplyEntryViewInstance_SetDefaultValues;
        }

        /// <summary>
        /// The three InputSupplyEntryModule_Initialize overloads are told apart by the filter type
        /// of each lookup's Initialize event: farm, supply or unit.
        /// </summary>
        private void InitLookupEvents()
        {
            LookupFarmModule.LookupEvents[SupplyEntryDescriptionView.FarmIdProperty].Initialize +=
                InputSupplyEntryModule_Initialize;
            LookupSupplyModule.LookupEvents[ItemSupplyEntryView.SupplyIdProperty].Initialize +=
                InputSupplyEntryModule_Initialize;
            LookupUnitModule.LookupEvents[ItemSupplyEntryView.UnitIdProperty].Initialize +=
                InputSupplyEntryModule_Initialize;
        }

        /// <summary>
        /// Farm lookup setup. The farms are limited to those of the default filter, and the loading
        /// depth depends on whether filter parameters come with the request.
        /// </summary>
        private void InputSupplyEntryModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            // Example: DefaultFilter.FarmIds {A, B} gives IdsToLoad {A, B} as a new set, so later
            // changes to the default filter do not reach these params. A null filter, null list or
            // empty list gives an empty set instead.
            if(DefaultFilter != null && DefaultFilter.FarmIds != null && DefaultFilter.FarmIds.Any())
            {
                e.Params.IdsToLoad = new HashSet<Guid>(DefaultFilter.FarmIds);
            }
            else
            {
                e.Params.IdsToLoad = new HashSet<Guid>();
            }

            // With filter parameters, the criteria text becomes FilterValue and only the FKTab
            // level is loaded. Without them, the whole farm list is loaded.
            if(e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FKTab;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }

            else
            {
                e.Params.LoadingLevel = LoadingLevel.All;
            }
        }

        /// <summary>
        /// Supply combobox lookup setup. Common settings come first, so the branches below only
        /// override data kinds, loading level and the filter text.
        /// </summary>
        private void InputSupplyEntryModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            InitializeLookupSupplyCommon(e);  

            // AffectedSupplyIds is set only when the current entry already has lines. For any kind
            // other than StockUpdate, the already chosen supplies are not sent.
            if(CurrentItems != null &&
                CurrentItems.CurrentItem != null &&
                CurrentItems.CurrentItem.ItemSupplyEntries != null &&
                CurrentItems.CurrentItem.ItemSupplyEntries.Any())
            {
                if(CurrentItems.CurrentItem.SupplyEntryDescription.SupplyEntryKind == (int)SupplyEntryKind.StockUpdate)
                {
                    // On envoi la liste des supplies déja sélecté, pour qu'elle soit affichée en premier
                    List<Guid> itemSupplyEntries = CurrentItems.CurrentItem.ItemSupplyEntries.Where(item => !item.SupplyId.IsNullOrEmpty()).Select(item => item.SupplyId).ToList();
                    e.Params.AffectedSupplyIds = itemSupplyEntries;
                }
            }

            // When filter parameters are present, the data kinds depend on
            // CanCreateSupplyFromReferential. With that right, non-referential data is searched
            // and user data may be created from the referential. Without it, only user data is
            // searched. The filter value is given a minimum length of 3.
            if(e.FilterParams != null)
            {
                if(CanCreateSupplyFromReferential)
                {
                    e.Params.DataKinds = DataKinds.NotReferential;
                    ((LookupFilterBase)e.Params).CanCreateUserDataFromReferential = true;
                }
                else
                {
                    e.Params.DataKinds = DataKinds.UserData;
                    ((LookupFilterBase)e.Params).CanCreateUserDataFromReferential = false;
                }
                e.Params.LoadingLevel = LoadingLevel.FKTab;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.FilterValueMinLength = 3;
            }
            else
            {
                // Without filter parameters, only a button click sets user data and a full load.
                // Other triggers keep whatever InitializeLookupSupplyCommon set.
                if(e.CurrentTrigger == InitializeTrigger.ButtonClick)
                {
                    e.Params.DataKinds = DataKinds.UserData;
                    e.Params.LoadingLevel = LoadingLevel.All;
                }
            }

        }

        /// <summary>
        /// Unit lookup setup. It starts from no unit kinds, the Other usage and units visible for
        /// the current company, preselects the line's unit, and narrows the list to the line's
        /// supply when that supply is in the lookup provider.
        /// </summary>
        private void InputSupplyEntryModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            e.Params.UnitKinds = UnitKinds.None;
            e.Params.UnitUsageKinds = UnitUsageKinds.Other;
            e.Params.UnitVisibility = UnitVisibilityKind.VisibleForCurrentCompany;
            e.Params.HasFooterNotifier = true;
            if(CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ItemSupplyEntries != null && CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem != null)
            {
                if(!CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.UnitId.IsNullOrEmpty())
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.UnitId };
                }

                if(!CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.SupplyId.IsNullOrEmpty())
                {
                    // A null result, meaning the supply is absent from LookupSupplyDataProvider,
                    // leaves UnitKinds at None and IdsToDisplay unset.
                    var lookupSupply = InstanceFor<LookupSupplyDataProvider>().GetEntity(CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.SupplyId);
                    if(lookupSupply != null)
                    {
                        // StockUpdate entries may only show the supply's own units. Every other
                        // kind widens the filter by unit kinds instead.
                        if(CurrentItems.CurrentItem.SupplyEntryDescription.SupplyEntryKind == (int)SupplyEntryKind.StockUpdate)
                        {
                            InitUnitFilterForInventories(e, lookupSupply);
                        }
                        else
                        {
                            InitUnitFilterForInvoices(e, lookupSupply);
                        }
                    }
                }
            }

            // Same pattern as the other lookups: filter parameters set a text search at FKTab
            // depth, and a button click without them loads everything.
            if(e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FKTab;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }

            else
            {
                if(e.CurrentTrigger == InitializeTrigger.ButtonClick)
                {
                    e.Params.LoadingLevel = LoadingLevel.All;
                }
            }
        }

        /// <summary>
        /// Replaces the UnitKinds of the filter with the kinds of the supply's counting unit, then
        /// ORs in the kinds of its purchase unit. Example: counting unit kinds K1 and purchase unit
        /// kinds K2 give K1|K2. If the counting unit is missing from the provider, UnitKinds stays
        /// None, and None|K2 leaves K2 alone.
        /// </summary>
        private void InitUnitFilterForInvoices(InitializeLookupModuleEventArgs<LookupUnitFilter> e, LookupSupply lookupSupply)
        {
            var unitId = lookupSupply.UnitId;
            var lookupUnit = InstanceFor<LookupUnitDataProvider>().GetEntity(unitId);

            if(lookupUnit != null)
            {
                e.Params.UnitKinds = lookupUnit.UnitKinds;
            }

            var purchaseUnitId = lookupSupply.PurchaseUnitId;
            if(!purchaseUnitId.IsNullOrEmpty())
            {

                var lookupPurchaseUnit = InstanceFor<LookupUnitDataProvider>().GetEntity(purchaseUnitId.Value);

                if(lookupPurchaseUnit != null)
                {
                    // Bitwise OR, so units matching either kind flag pass the filter.
                    e.Params.UnitKinds = e.Params.UnitKinds | lookupPurchaseUnit.UnitKinds;
                }
            }
        }

        /// <summary>
        /// Restricts the displayed units to the supply's counting unit plus its purchase unit when
        /// one exists, so at most two units can be offered.
        /// </summary>
        private static void InitUnitFilterForInventories(InitializeLookupModuleEventArgs<LookupUnitFilter> e, LookupSupply lookupSupply)
        {
            e.Params.IdsToDisplay = new HashSet<Guid> { lookupSupply.UnitId };

            if(!lookupSupply.PurchaseUnitId.IsNullOrEmpty())
            {
                e.Params.IdsToDisplay.Add(lookupSupply.PurchaseUnitId.Value);
            }
        }

        #endregion

        #region Propriétés

        /// <summary>
        /// Sent in every SupplyEntryFilter this class builds and passed to the UpdateStockUIHelper
        /// calls for updates, deletions and transfers.
        /// </summary>
        public abstract SupplyEntryKindInfoLevel SupplyEntryKindInfoLevel { get; }

        /// <summary>
        /// Entry kind that SupplyEntryRule.InitializeDefaultValues gives to each new entry.
        /// </summary>
        public abstract SupplyEntryKind DefaultSupplyEntryKind { get; }

        /// <summary>
        /// Combined with Creation rights on function "150", it turns on stock display in supply
        /// lookups and triggers invalidation of the supply lookup queries after each save.
        /// </summary>
        public abstract bool IsStockDisplayedInLookupSupply { get; }

        /// <summary>
        /// When true and the chosen supply has a purchase unit, SupplyIdProperty_Changed defaults a
        /// reinitialised line to that purchase unit rather than the counting unit.
        /// </summary>
        public abstract bool ManagePurchaseUnit { get; }

        /// <summary>
        /// Passed to SupplyEntryDeleteManager both for the confirmation message and for the
        /// deletion itself.
        /// </summary>
        public abstract string DeleteMessagePath { get; }

        /// <summary>
        /// Null until StartChrono runs. The transfer command stops it and reports its elapsed time
        /// only when it is non-null.
        /// </summary>
        public Stopwatch Chrono { get; private set; }

        #endregion
        #region Should elements be visible or enabled

        /// <summary>
        /// Creation once the current entry has a farm, otherwise Consultation. The DependOn
        /// attributes re-evaluate it when the selection or the farm changes.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.SupplyEntryDescription.FarmId")]
        public RightType DetailTabRightType
        {
            get
            {
                if(CurrentItems.CurrentItem != null &&
                    CurrentItems.CurrentItem.SupplyEntryDescription != null &&
                    !CurrentItems.CurrentItem.SupplyEntryDescription.FarmId.IsNullOrEmpty())
                {
                    return RightType.Creation;
                }
                else
                {
                    return RightType.Consultation;
                }
            }
        }

        /// <summary>
        /// Like DetailTabRightType, but it also needs exactly one selected row. Example: two
        /// selected rows give Consultation even if the current entry has a farm.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.SupplyEntryDescription.FarmId")]
        public RightType ContentDetailTabRightType
        {
            get
            {
                if(CurrentItems.SelectedItems.Count == 1
                    && CurrentItems.CurrentItem != null
                    && CurrentItems.CurrentItem.SupplyEntryDescription != null
                    && !CurrentItems.CurrentItem.SupplyEntryDescription.FarmId.IsNullOrEmpty())
                {
                    return RightType.Creation;
                }
                else
                {
                    return RightType.Consultation;
                }
            }
        }

        /// <summary>
        /// None when more than one row is selected, the list is empty, or function "150" only has
        /// Consultation rights. Otherwise Creation.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public RightType NavigatorRightType
        {
            get
            {
                RightType right = RightType.Creation;
                if(CurrentItems.SelectedItems.Count > 1 || !CurrentItems.Any() || FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "150"))
                {
                    // plusieurs lignes sélectionnées ou aucune ligne dans l'encart
                    right = RightType.None;
                }
                return right;
            }
        }

        /// <summary>
        /// Vérifie si l'utilisateur peut créer des données des supplies issus des référentiels (à partir des modules List)
        /// </summary>
        public static bool CanCreateSupplyFromReferential
        {
            get
            {

                // True as soon as any of the seven listed functions grants either Creation or
                // AddFromReferential. The || chain stops at the first match. Both supply lookups
                // read this to choose between non-referential data with creation from the
                // referential and user data only.
                return (
                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "41") ||

                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "42") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "42") ||

                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "43") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "43") ||

                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "44") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "44") ||

                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "45") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "45") ||

                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "111") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "111") ||

                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "112") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "112")
                    );

            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Answers requests from the supply footer notifier according to their level. A null
        /// argument or the None level is ignored, and unlisted levels fall through the switch
        /// untouched.
        /// </summary>
        private void InputSupplyEntryModule_Notified(object sender, SupplyFooterNotifierEventArgs e)
        {
            if(e is null || e.NotifierLevel == FooterNotifierLevel.None)
                return;

            switch(e.NotifierLevel)
            {
                case FooterNotifierLevel.CheckAccess:

                    // Access checks are always granted for all supply categories.
                    e.SupplyCategories = SupplyCategories.All;
                    e.CanExecute = true;
                    break;

                case FooterNotifierLevel.GotoEntity:

                    e.CanExecute = true;
                    // Workaround pour la liste deroulante de supply qui appelle le notifier
                    e.DefaultFilter = new DefaultFilterSettings();
                    // The notifier gets a new settings object filled from DefaultFilter through
                    // Copy, rather than the module's own DefaultFilter instance.
                    e.DefaultFilter.Copy(DefaultFilter);

                    if(CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.SupplyEntryDescription != null)
                    {
                        // The farm group comes from the current entry's farm. If that farm is not
                        // in the farm lookup, GetFarmGroupId returns Guid.Empty.
                        e.CurrentFarmGroupId = GetFarmGroupId(CurrentItems.CurrentItem.SupplyEntryDescription.FarmId);
                    }
                    e.SupplyCategories = SupplyCategories.All;
                    break;

                case FooterNotifierLevel.SelectEntity:

                    // Sélection et ajout 
                    var filter = new LookupSupplyFilter
                    {
                        IdsToLoad = new HashSet<Guid> { e.AddedEntityId },
                        LoadingLevel = LoadingLevel.SelectedKeys,
                        DataKinds = DataKinds.UserData,
                        MustAddTextToWaterSupplies = true,
                        CurrentHarvestYearId = DefaultFilter.HarvestYearId,
                        SupplyCategories = SupplyCategories.All,
                    };
                    // Only the business result of this load is examined here; the returned list is
                    // discarded.
                    InstanceFor<LookupSupplyDataProvider>().GetEntities(filter, out var businessResult);
                    CheckBusinessResult(businessResult);

                    // On a clean load, the current line is put in edit and given the new supply
                    // id. That assignment goes through the view property whose Changed event
                    // SupplyIdProperty_Changed handles.
                    if(!businessResult.HasViolations())
                    {
                        CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.BeginEdit();
                        CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.SupplyId = e.AddedEntityId;
                    }
                    break;
            }
        }
        #endregion 

        #region Chargement des données

        /// <summary>
        /// Loads by flag. ModuleLevel reloads the entry list with its header lookups, and
        /// ItemlLevel loads the lines of the current entry. InitMasterDataTotal then runs, and the
        /// hourglass stops in every path. The method returns true whenever it does not throw.
        /// </summary>
        public bool LoadData(SupplyEntryInfoLevel supplyEntryInfoLevel)
        {

            try
            {
                Hourglass.StartWait();

                if((supplyEntryInfoLevel & SupplyEntryInfoLevel.ModuleLevel) == SupplyEntryInfoLevel.ModuleLevel)// évite de faire le load dans le cas ou on fait juste un resfresh
                {

                    BusinessResult<SupplyEntryCollection> businessResult = null;

                    var filter = new SupplyEntryFilter()
                    {
                        DefaultFilterSettings = DefaultFilter,
                        LoadingLevel = LoadingLevel.All,
                        SupplyEntryKindInfoLevel = SupplyEntryKindInfoLevel,
                        SupplyEntryInfoLevel = supplyEntryInfoLevel
                    };

                    // A single service call returns the entry collection together with its
                    // business result.
                    businessResult = ServiceProviderHelper<IInputSupplyEntryService>.Instance.Load(filter);

                    if(businessResult.IsSuccess)
                    {
                        var supplyEntries = businessResult.Value;

                        // Header lookups are loaded before the list is replaced. Entries reach
                        // CurrentEntities only when both the service load and the lookup loading
                        // have no violations; otherwise the previous list stays and
                        // CheckBusinessResult reports the problem.
                        var lookupResult = InitializeLookupsSupplyEntry(supplyEntries);

                        businessResult.Merge(lookupResult);

                        if(!businessResult.HasViolations())
                        {
                            CurrentEntities.LoadFrom(supplyEntries);
                        }
                    }

                    CheckBusinessResult(businessResult);
                }

                // Example: the lazy load on visibility passes ItemlLevel alone, so the module
                // block above is skipped and only the current entry's lines are fetched.
                if(CurrentItems.CurrentItem != null)
                {
                    if(supplyEntryInfoLevel.HasFlag(SupplyEntryInfoLevel.ItemlLevel))
                    {
                        LoadItemSupplyInvoice();
                    }
                }

                // Subclass hook for totals. It is empty here and runs after both the list load and
                // the line load.
                InitMasterDataTotal();
            }
            finally
            {
                Hourglass.StopWait();
            }
            return true;
        }

        protected virtual void InitMasterDataTotal()
        {
        }

        /// <summary>
        /// Fills the module from a collection already in memory, without a service call, and then
        /// loads the header and line lookups. Unlike LoadData, the entities are loaded before the
        /// lookups, and the lookup results are discarded.
        /// </summary>
        public void LoadFromEntities(SupplyEntryCollection supplyEntries)
        {
            CurrentEntities.LoadFrom(supplyEntries);

            InitializeLookupsSupplyEntry(supplyEntries);
            InitializeLookupsItemSupplyEntry(supplyEntries);
        }

        #endregion

        #region Subview : ItemSupplyEntries

        /// <summary>
        /// Item lines are fetched only for a saved entry that is not being cancelled and whose
        /// lines are still null. Lines already loaded, or entries being created, are left alone.
        /// </summary>
        private void ItemSupplyEntriesProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<SupplyEntryView> e)
        {
            if (CurrentItems != null && CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.IsAdding && !CurrentItems.CurrentItem.IsCancelingEdit && CurrentItems.CurrentItem.ItemSupplyEntries == null)
            {
                LoadData(SupplyEntryInfoLevel.ItemlLevel);
            }
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ItemSupplyEntries != null)
            {
                // Runs after any load, so navigation on error is enabled even when the lines were
                // already present.
                CurrentItems.CurrentItem.ItemSupplyEntries.CanNavigateOnError = true;
            }
        }

        /// <summary>
        /// Reloads just the current entry at OwnedItem depth with both module and item info levels,
        /// and then grafts the returned lines onto the current entity.
        /// </summary>
        private void LoadItemSupplyInvoice()
        {
            if(CurrentItems.CurrentItem != null)
            {
                BusinessResult<SupplyEntryCollection> businessResult = null;
                SupplyEntryFilter filter = new SupplyEntryFilter()
                {
                    DefaultFilterSettings = DefaultFilter,
                    LoadingLevel = LoadingLevel.OwnedItem,
                    SupplyEntryKindInfoLevel = SupplyEntryKindInfoLevel,
                    SupplyEntryInfoLevel = SupplyEntryInfoLevel.ModuleLevel | SupplyEntryInfoLevel.ItemlLevel,
                    IdsToLoad = new List<Guid> { CurrentItems.CurrentItem.Id }
                };

                businessResult = ServiceProviderHelper<IInputSupplyEntryService>.Instance.Load(filter);

                if(businessResult.IsSuccess)
                {
                    var supplyEntries = businessResult.Value;
                    var lookupResult = InitializeLookupsItemSupplyEntry(supplyEntries);

                    businessResult.Merge(lookupResult);

                    // Only the first returned entry is used, which is the one whose id was
                    // requested. Lines are replaced only if the load and the supply and batch
                    // lookups had no violations and the result holds lines.
                    if(!businessResult.HasViolations() && supplyEntries != null && supplyEntries.Any() && supplyEntries[0].ItemSupplyEntries != null)
                    {
                        CurrentItems.CurrentItem.Entity.ItemSupplyEntries = supplyEntries[0].ItemSupplyEntries;
                    }
                }

                CheckBusinessResult(businessResult);
            }
        }

        #endregion

        #region Gestion des événements de la vue

        private void SupplyEntryViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<SupplyEntry, SupplyEntryView> e)
        {
            // The last added third is used once and then forgotten whatever the outcome. If
            // CheckBusinessResult fails, the event is marked handled.
            var businessResult = new SupplyEntryRule().InitializeDefaultValues(e.NewEntity, DefaultSupplyEntryKind, _lastThirdId, DefaultFilter);
            _lastThirdId = null;

            if(!CheckBusinessResult(businessResult))
            {
                e.Handled = true;
            }
        }

        private void ItemSupplyEntryViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<ItemSupplyEntry, ItemSupplyEntryView> e)
        {
            // Line defaults are delegated to SupplyEntryRule, with true as the second argument.
            SupplyEntryRule.InitItemDefautValues(e.NewEntity, true);
        }

        private void SupplyEntryViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<SupplyEntry, SupplyEntryView> e)
        {
            // Checks the required fields of the entry being updated and merges any violations into
            // the event's result, which holds the outcome of the validation.
            var businessResult = new SupplyEntryRule().CheckRequiredFields(e.EntityView.UpdatingEntity);
            e.BusinessResult.Merge(businessResult);
        }

        /// <summary>
        /// Reacts when a line's supply changes. It records the replaced supply for stock refresh
        /// and decides whether the line's unit must be reset or only its purchase-unit flag
        /// adjusted.
        /// </summary>
        private void SupplyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ItemSupplyEntry, ItemSupplyEntryView, Guid> e)
        {
            if(CurrentItems.CurrentItem.ItemSupplyEntries == null ||
                CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem == null)
                return;

            var supply = InstanceFor<LookupSupplyDataProvider>().GetEntity(e.CurrentValue);

            // Old ids are recorded only for entries that already exist, and this happens before
            // the null check on the new supply, so a replaced supply is tracked even if the new
            // one is missing from the lookup.
            if(!CurrentItems.CurrentItem.IsAdding &&
                e.OldValue != Guid.Empty)
            {
                _oldSupplyIds.Add(e.OldValue);
            }

            if(supply == null)
                return;

            // For a line that already had a supply, the unit is kept when it is the new supply's
            // counting or purchase unit. Otherwise the unit is reset below.
            bool initItemSupplyEntry = false;
            // Only change the unit if it's a new supply id
            if(!e.OldValue.IsNullOrEmpty())
            {
                var oldUnitId = CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.UnitId;
                // Example: old unit U. A new supply with unit V and purchase unit W matches
                // neither, so the unit is reset. A new supply with unit U or purchase unit U keeps
                // it.
                if(supply.UnitId != oldUnitId && !supply.PurchaseUnitId.IsEqual(oldUnitId))
                {
                    initItemSupplyEntry = true;
                }
                else
                {

                    // The PurchaseUnit flag is corrected so that it describes the kept unit.
                    // Example: flag true and new supply with unit U and purchase unit P, where P
                    // is not U, gives false. Flag false and new supply with unit V and purchase
                    // unit U gives true.
                    if(CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.PurchaseUnit != null)
                    {
                        // on change l'unité
                        bool useSupplyPurchaseUnit = CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.PurchaseUnit.Value;
                        // on teste sur quelle unité se situe l'ancien supply
                        if(useSupplyPurchaseUnit && !supply.PurchaseUnitId.IsEqual(oldUnitId))
                        {
                            // on avait selectionné une unité achat du supply mais le nouveau supply n'a pas d'unité achat, il 
                            // faut utiliser alors l'unité de comptage
                            useSupplyPurchaseUnit = false;
                        }
                        else if(!useSupplyPurchaseUnit && !supply.UnitId.IsEqual(oldUnitId))
                        {
                            // on évite le cas ou on a choisi manuellement une unité achat pour le supply alors que celle-ci n'avait pas d'unité achat
                            useSupplyPurchaseUnit = true;
                        }

                        e.EntityView.PurchaseUnit = useSupplyPurchaseUnit;
                    }

                }
            }

            // If it's a new supply id, the unit must be added
            if(CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.IsAdding)
            {
                // A line being added always gets its unit from the supply, even when it had an
                // earlier supply.
                initItemSupplyEntry = true;
            }

            if(initItemSupplyEntry)
            {
                // The counting unit is the default. The purchase unit wins only when the supply
                // has one and ManagePurchaseUnit is true. Example: unit U with purchase unit P
                // gives UnitId P and PurchaseUnit true. Without management it gives U and false.
                bool useSupplyPurchaseUnit = false;
                var unitId = supply.UnitId;
                if(!supply.PurchaseUnitId.IsNullOrEmpty() && ManagePurchaseUnit)
                {
                    unitId = supply.PurchaseUnitId.Value;
                    useSupplyPurchaseUnit = true;
                }

                e.EntityView.BeginEdit();
                e.EntityView.UnitId = unitId;
                e.EntityView.PurchaseUnit = useSupplyPurchaseUnit;
            }
        }

        private void ItemSupplyEntriesProperty_DeleteItems(object sender, DeleteItemsEventArgs<ItemSupplyEntryView> e)
        {
            // Every deleted line adds its supply id to the set, so SaveModified can refresh stock
            // for supplies that no longer appear on the entry.
            _oldSupplyIds.UnionWith(e.DeleteItems.Select(item => item.SupplyId));
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<SupplyEntryView> e)
        {
            // Each delete request builds a new manager to produce the confirmation text.
            e.Message = new SupplyEntryDeleteManager(this, DeleteMessagePath).GetDeleteRequestMessage();
        }

        #endregion

        #region Sauvegarde / Suppression

        /// <summary>
        /// Runs on save and performs only one path per call, with deletions first. Example: pending
        /// deletions together with a modified current entry save only the deletions this time. It
        /// then reports the result, may refresh the supply lookups, sets the success flag and
        /// records the save duration.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            Stopwatch chrono = Stopwatch.StartNew(); //Trace
            BusinessResult businessResult = new BusinessResult();

            // DeletedEntities is checked before the current item's IsAdded and IsModified flags.
            if(DeletedEntities.Any())
            {
                SaveDeleted(businessResult);
            }
            else if(CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsAdded)
            {
                SaveAdded(businessResult);
            }
            else if(CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsModified)
            {
                SaveModified(businessResult);
            }

            // Cleared after a successful save, so the old supply ids of a failed save are still
            // recounted by the next one.
            if (businessResult.IsSuccess)
            {
                _oldSupplyIds.Clear();
            }

            CheckBusinessResult(businessResult);

            // The same right check as for stock display in the lookups. When stock is shown, every
            // cached supply lookup query is invalidated so the stock values are reloaded.
            if(IsStockDisplayedInLookupSupply && FunctionManager.Instance.GetFunction("150") != null
                && FunctionManager.Instance.GetFunction("150").RightType == RightType.Creation)
            {
                // Rafraichissement du lookup supply (mise à jour de stockValid)
                InstanceFor<LookupSupplyDataProvider>().InvalidateAllQueries();
            }

            // The save is marked successful only if the chosen path produced a successful result.
            e.Success = businessResult.IsSuccess;
            chrono.Stop(); //Trace
            TraceSaveExecuted(chrono.Elapsed.TotalSeconds, sender.GetType()); //Trace
        }

        /// <summary>
        /// Maps the sender's type name to a metric name. Save handlers raised from either the
        /// module or the form variants are covered, and any other type gets the fallback label
        /// followed by its type name.
        /// </summary>
        private static void TraceSaveExecuted(double seconds, Type type) //Trace
        {
            string nameTrace = string.Empty; //Trace
            switch (type.Name)     //Trace
            {
               case "InputSupplyInvoiceModule":
                        //Trace
                        nameTrace = "Stocks_Enregistrer_Facture";
                        break;    
               case "InputSupplyInventoryModule":
                        //Trace
                        nameTrace = "Stocks_Enregistrer_Inventaire";
                        break;
               case "InputSupplyInvoiceForm":
                        //Trace
                        nameTrace = "Stocks_Enregistrer_Facture";
                        break;    
               case "InputSupplyInventoryForm":
                        //Trace
                        nameTrace = "Stocks_Enregistrer_Inventaire";
                        break;    
               default:                            
                        nameTrace = "Cas non prévu";    
                        if(type.Name.IsNotNullOrEmpty())
                        {
                           nameTrace += type.Name; 
                        }
                        break;  
            }

            Lanlavik.Diagnostics.Trace.TrackMetric(nameTrace, seconds, null);    //Trace
        }

        private void SaveModified(BusinessResult businessResult)
        {
            // Every modified entity is sent, but the info level comes from the current item alone,
            // and it decides which parts of the entries the service updates.
            var supplyEntries = new SupplyEntryCollection(ModifiedEntities);

            SupplyEntryInfoLevel supplyEntryInfoLevel = CurrentItems.CurrentItem.CalculateSupplyEntryInfoLevel();

            // With nothing to update, neither the service nor the stock helper is called.
            if(supplyEntryInfoLevel == SupplyEntryInfoLevel.None)
                return;

            businessResult.Merge(ServiceProviderHelper<IInputSupplyEntryService>.Instance.Update(supplyEntries, supplyEntryInfoLevel));

            // Stock is refreshed for the saved entries and for the supplies collected in
            // _oldSupplyIds, whatever the update's own result.
            UpdateStockUIHelper.UpdatedEntries(_oldSupplyIds, supplyEntries, ((IObjectProviderOwner)this).Context, SupplyEntryKindInfoLevel);
        }

        private void SaveAdded(BusinessResult businessResult)
        {
            // All added entities are sent together in one Add call.
            var addedEntries = new SupplyEntryCollection(AddedEntities);
            businessResult.Merge(ServiceProviderHelper<IInputSupplyEntryService>.Instance.Add(addedEntries));

            if(CurrentItems.CurrentItem != null)
            {
                // Remembers the third of the current entry so that the next new entry starts with
                // it.
                _lastThirdId = CurrentItems.CurrentItem.SupplyEntryDescription.ThirdId;
            }

            UpdateStockUIHelper.AddedEntries(addedEntries, ((IObjectProviderOwner)this).Context);
        }

        private void SaveDeleted(BusinessResult businessResult)
        {
            // Lines are prepared on the deleted entries before the deletion. The stock helper is
            // notified after it, using a fresh list of DeletedEntities each time.
            UpdateStockUIHelper.InitItemSupplyEntries(DeletedEntities.ToList(), SupplyEntryKindInfoLevel);

            var supplyEntryDeleteManager = new SupplyEntryDeleteManager(this, DeleteMessagePath);
            supplyEntryDeleteManager.TryDeleteEntities(out var result);
            businessResult.Merge(result);

            UpdateStockUIHelper.DeletedEntries(DeletedEntities.ToList(), ((IObjectProviderOwner)this).Context);
        }
        #endregion


        /// <summary>
        /// Reads a farm from the farm lookup provider and returns whatever GetEntity returns for
        /// that id.
        /// </summary>
        private LookupFarm GetLookupFarm(Guid farmId)
        {
            return InstanceFor<LookupFarmDataProvider>().GetEntity(farmId);
        }

        /// <summary>
        /// Gets the company of the current entry's farm, or Guid.Empty when there is no current
        /// entry or the farm is not in the farm lookup.
        /// </summary>
        protected Guid GetCurrentCompanyId()
        {
            Guid companyId = Guid.Empty;
            LookupFarm lookupFarm = null;

            if(CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.SupplyEntryDescription != null)
            {
                lookupFarm = GetLookupFarm(CurrentItems.CurrentItem.SupplyEntryDescription.FarmId);
            }

            if(lookupFarm != null)
            {
                companyId = lookupFarm.CompanyId;
            }

            return companyId;

        }

        /// <summary>
        /// Gets the farm group of the given farm, or Guid.Empty when the lookup has no such farm.
        /// </summary>
        protected Guid GetFarmGroupId(Guid farmId)
        {
            Guid farmGroupId = Guid.Empty;
            LookupFarm lookupFarm = null;
            lookupFarm = GetLookupFarm(farmId);

            if(lookupFarm != null)
            {
                farmGroupId = lookupFarm.FarmGroupId;
            }

            return farmGroupId;
        }
        /// <summary>
        /// Shared by the supply combobox and the modal selector. It fills categories, harvest year,
        /// farm groups, entry date, farm restriction, stock display, preselection and used-first
        /// sorting from the default filter and the current entry.
        /// </summary>
        private void InitializeLookupSupplyCommon(InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            e.Params.SupplyCategories = SupplyCategories.All; // Commun

            // Le filtre "Textes eaux" est gardé en mémoire par supply (champ S_MMOLX)
            e.Params.MustAddTextToWaterSupplies = true;  
            e.Params.IsBotanicalSpeciesDisplayed = true;
            e.Params.CurrentHarvestYearId = DefaultFilter.HarvestYearId;
            // The farm groups are copied into a new list, so the filter does not share
            // DefaultFilter's collection.
            e.Params.FarmGroupIds = DefaultFilter.FarmGroupIds.ToList();
            e.Params.IsOpenFromCombobox = true;
            if(CurrentItems.CurrentItem != null)
            {
                e.Params.ActionDate = CurrentItems.CurrentItem.SupplyEntryDescription.EntryDate;
            }
            // Farm group and farm restrictions apply only once the entry has a farm. A new entry
            // without a farm searches across the default filter's farm groups.
            if(CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.SupplyEntryDescription.FarmId != Guid.Empty)
            {
                e.Params.FarmGroupId = GetFarmGroupId(CurrentItems.CurrentItem.SupplyEntryDescription.FarmId);
                e.Params.FarmIds = new List<Guid> { CurrentItems.CurrentItem.SupplyEntryDescription.FarmId };
            }

            // Stock appears in the lookup only if the subclass asks for it and function "150" has
            // Creation rights.
            if(IsStockDisplayedInLookupSupply && FunctionManager.Instance.GetFunction("150") != null
                && FunctionManager.Instance.GetFunction("150").RightType == RightType.Creation)
            {
                e.Params.IsStockDisplayed = true;
            }

            // Preselection covers only the current line. Example: three lines with the current
            // line on supply S give {S}; a current line without a supply gives an empty set.
            if(CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ItemSupplyEntries != null && CurrentItems.CurrentItem.ItemSupplyEntries.Any())
            {
                e.Params.SelectedKeys = new HashSet<Guid>();
                if(CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem != null && !CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.SupplyId.IsNullOrEmpty())
                {
                    e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.SupplyId);
                }

            }

            // Filtre "Liste de sélection des produits", tri les produits en sélectionnant les produits utilisés en priorité
            if(!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217"))
            {
                // Turned on for any right on function "217" other than None.
                e.Params.IsUsedSorted = true;
            }
        }


        /// <summary>
        /// BR14524 : Pour chaque supply et chaque Third, on charge le lookup associé
        /// </summary>
        private BusinessResult InitializeLookupsSupplyEntry(SupplyEntryCollection supplyEntries)
        {
            // Collects the distinct farm and third ids used by the entries, queues the farm and
            // external third lookups plus the full unit and invoice kind lists, and then loads
            // them all in one LoadEntities call. An empty collection still queues units and
            // invoice kinds.
            var chargementListesResult = new BusinessResult();
            var farmIds = new HashSet<Guid>();
            var thirdIds = new HashSet<Guid>();

            foreach(SupplyEntry supplyEntry in supplyEntries)
            {

                // Met à jour les données du FarmId
                if(!supplyEntry.SupplyEntryDescription.FarmId.IsNullOrEmpty() && !farmIds.Contains(supplyEntry.SupplyEntryDescription.FarmId))
                {
                    farmIds.Add(supplyEntry.SupplyEntryDescription.FarmId);
                }

                // Met à jour les données du Third
                if(!supplyEntry.SupplyEntryDescription.ThirdId.IsNullOrEmpty())
                {
                    if(!thirdIds.Contains(supplyEntry.SupplyEntryDescription.ThirdId.Value))
                    {
                        thirdIds.Add(supplyEntry.SupplyEntryDescription.ThirdId.Value);
                    }
                }
            }

            // The manager queues filters with GetEntities; nothing is fetched until LoadEntities
            // runs.
            var loadingListManager = new LoadingListManager(this);
            // Pour les supplyEntrys, chargement des données de third et de farm lookup
            if(farmIds.Any())
            {
                loadingListManager.GetEntities(new LookupFarmFilter
                {
                    LoadingLevel = LoadingLevel.All,
                    IdsToLoad = farmIds
                });
            }

            if(thirdIds.Any())
            {
                // Thirds are loaded only for the selected keys, whereas farms are loaded at the
                // All level.
                loadingListManager.GetEntities(new LookupExternalThirdFilter
                {
                    IdsToLoad = thirdIds,
                    LoadingLevel = LoadingLevel.SelectedKeys
                });
            }

            loadingListManager.GetEntities(new LookupUnitFilter()
            {
                LoadingLevel = LoadingLevel.All
            });

            loadingListManager.GetEntities(new LookupSupplyInvoiceKindFilter
            {
                LoadingLevel = LoadingLevel.All
            });

            // Any violations from the combined load are merged into the result that callers
            // combine with their service result.
            loadingListManager.LoadEntities(this, out var lookupResult);

            chargementListesResult.Merge(lookupResult);

            return chargementListesResult;

        }
        private BusinessResult InitializeLookupsItemSupplyEntry(SupplyEntryCollection supplyEntries)
        {
            // Gathers every supply id and batch number id across all lines of all entries and
            // loads them as selected keys. The returned result lets callers refuse to apply the
            // data when there are violations.
            var chargementListesResult = new BusinessResult();
            var supplyIds = new HashSet<Guid>();
            var supplyBatchNumberIds = new HashSet<Guid>();

            foreach(SupplyEntry supplyEntry in supplyEntries)
            {
                // Example: entry 1 with lines on S1 and S2, and entry 2 with a line on S1 that has
                // batches B1 and B2, give supplyIds {S1, S2} and supplyBatchNumberIds {B1, B2}.
                foreach(ItemSupplyEntry itemSupplyEntry in supplyEntry.ItemSupplyEntries)
                {
                    // Met à jour les données du SupplyId sans quantité
                    if(!itemSupplyEntry.SupplyId.IsNullOrEmpty() && !supplyIds.Contains(itemSupplyEntry.SupplyId))
                    {
                        supplyIds.Add(itemSupplyEntry.SupplyId);
                    }

                    //Met à jour les supply batch number id du supply id correspondant
                    if(itemSupplyEntry.SupplyBatchNumberIds != null && itemSupplyEntry.SupplyBatchNumberIds.Any())
                    {
                        foreach(Guid supplyBatchNumberId in itemSupplyEntry.SupplyBatchNumberIds)
                        {
                            supplyBatchNumberIds.Add(supplyBatchNumberId);
                        }
                    }
                }
            }

            var loadingListManager = new LoadingListManager<SupplyEntry>();

            // Pour les itemSupplyEntrys, chargement des données supply lookup
            if(supplyIds.Any())
            {
                // RespectThreshold false and selected-key loading bring in exactly the referenced
                // supplies.
                var lookupSupplyFilter = new LookupSupplyFilter
                {
                    IdsToLoad = supplyIds,
                    LoadingLevel = LoadingLevel.SelectedKeys,
                    DataKinds = DataKinds.UserData, // à ne pas charger les données internes pour la liste des supply
                    MustAddTextToWaterSupplies = true,  // Le filtre "Textes eaux" est gardé en mémoire par supply (champ S_MMOLX)
                    SupplyCategories = SupplyCategories.All, // Commun
                    CurrentHarvestYearId = DefaultFilter.HarvestYearId,
                    RespectThreshold = false,
                    IsBotanicalSpeciesDisplayed = true
                };

                if(IsStockDisplayedInLookupSupply && FunctionManager.Instance.GetFunction("150") != null
                    && FunctionManager.Instance.GetFunction("150").RightType == RightType.Creation)
                {
                    lookupSupplyFilter.IsStockDisplayed = true;
                }

                // The farm restriction comes from the current entry, even when the collection
                // holds entries for several farms.
                lookupSupplyFilter.FarmIds = new List<Guid> { CurrentItems.CurrentItem.SupplyEntryDescription.FarmId };
                loadingListManager.GetEntities(lookupSupplyFilter);
            }

            if(supplyBatchNumberIds.Any())
            {
                loadingListManager.GetEntities(new LookupSupplyBatchNumberFilter()
                {
                    IdsToLoad = supplyBatchNumberIds,
                    LoadingLevel = LoadingLevel.SelectedKeys,
                    DataKinds = DataKinds.UserData, // à ne pas charger les données internes pour la liste des lots
                });
            }

            loadingListManager.LoadEntities(this, out var lookupResult);
            chargementListesResult.Merge(lookupResult);

            return chargementListesResult;
        }

        #region Commandes

        /// <summary>
        /// Static command property. Its static handler gets the module through the event args and
        /// forwards to the instance method.
        /// </summary>
        public static readonly ViewCommandProperty<InputSupplyEntryModule> ShowSuppliesLookupCommandProperty = new ViewCommandProperty<InputSupplyEntryModule>(nameof(ShowSuppliesLookupCommand), ShowSuppliesLookupCommandProperty_Execute);

        public ViewCommand ShowSuppliesLookupCommand
        {
            get { return GetValue(ShowSuppliesLookupCommandProperty); }
        }

        private static void ShowSuppliesLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSupplyEntryModule> e)
        {
            // The command does nothing without a current entry whose lines are loaded.
            if(e.EntityView.CurrentItems == null || e.EntityView.CurrentItems.CurrentItem == null || e.EntityView.CurrentItems.CurrentItem.ItemSupplyEntries == null)
            {
                return;
            }

            SupplyEntryView supplyEntryView = e.EntityView.CurrentItems.CurrentItem;
            e.EntityView.ShowSuppliesLookupExecute(supplyEntryView);
        }

        /// <summary>
        /// True only while ShowSuppliesLookupExecute adds lines for the selected supplies, and
        /// readable by others through its public getter.
        /// </summary>
        public bool AddSuppliesBySelector { get; private set; }

        /// <summary>
        /// Ouvre le lookup des supplies et ajoute la sélection
        /// </summary>
        /// <param name="supplyEntryView"></param>
        private void ShowSuppliesLookupExecute(SupplyEntryView supplyEntryView)
        {
            // Opens the supply selector and aligns the lines with the result. Newly selected
            // supplies get lines and deselected ones lose theirs. The selector does not open while
            // any line has a warning-level property violation, unless that line's result holds a
            // lookup "too many items" violation.
            foreach(ItemSupplyEntryView itemSupplyEntryView in supplyEntryView.ItemSupplyEntries)
            {
                if(itemSupplyEntryView.HasPropertiesViolation(BusinessViolationLevel.Warning)
                    && !itemSupplyEntryView.GetCurrentBusinessResult().HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems))
                {
                    return;
                }
            }

            // on ajoute la ligne courante s'il y a des champs obligatoires renseignés. (cf fiche 24020)
            if(supplyEntryView.ItemSupplyEntries.CurrentItem != null && supplyEntryView.ItemSupplyEntries.CurrentItem.IsAdding)
            {
                // An unfinished new line without a supply is cancelled. One with a supply must
                // validate, or the selector does not open.
                if(supplyEntryView.ItemSupplyEntries.CurrentItem.SupplyId.IsNullOrEmpty())
                {
                    supplyEntryView.ItemSupplyEntries.CurrentItem.CancelEdit();
                }
                else if(!supplyEntryView.ItemSupplyEntries.CurrentItem.Validate())
                {
                    return;
                }
            }

            // Supplies already on the entry, sent as the lookup's preselection and later used to
            // work out what was added and removed.
            var previousItemSupplyEntries = new HashSet<Guid>(supplyEntryView.ItemSupplyEntries
                .Where(itemSupplyEntry => !itemSupplyEntry.SupplyId.IsNullOrEmpty())
                .Select(itemSupplyEntry => itemSupplyEntry.SupplyId));

            List<Guid> selectedIds = OpenSupplyLookup(previousItemSupplyEntries);

            // The set's enumeration order is compared with the returned list order. If the same
            // ids come back in a different order, the steps below run but add and remove nothing,
            // and the total is simply recomputed.
            if(previousItemSupplyEntries.SequenceEqual(selectedIds))
            {
                return;
            }

            Wait.ShowWaitStatus();

            var addedItemSupplyEntries = new List<ItemSupplyEntryView>();
            AddSuppliesBySelector = true;
            // Each newly selected id gets a new line. Add makes that line current, so the
            // assignment below targets it. Example: previous {A, B} and selected [B, C] add C
            // here, and A is removed further down.
            foreach(Guid supplyIdToAdd in selectedIds.Except(previousItemSupplyEntries))
            {
                addedItemSupplyEntries.Add(supplyEntryView.ItemSupplyEntries.Add());
                supplyEntryView.ItemSupplyEntries.CurrentItem.SupplyId = supplyIdToAdd;
            }
            AddSuppliesBySelector = false;

            // Subclass hook, called with only the lines created in this pass.
            SuppliesAddedBySelector(addedItemSupplyEntries, supplyEntryView);

            // If the lookup only removed supplies and the current line was cancelled above,
            // CurrentItem may be null at this point, and then there is no edit to end.
            supplyEntryView.ItemSupplyEntries.CurrentItem?.EndEdit();

            // Supprime les lignes des supplies désélectionnés dans le lookup
            List<ItemSupplyEntryView> itemSupplyEntriesToRemove = supplyEntryView.ItemSupplyEntries
                .Where(itemSupplyEntry => (previousItemSupplyEntries.Except(selectedIds)).Contains(itemSupplyEntry.SupplyId)).ToList();

            // The total lock is held while lines are removed and released before the single
            // ComputeTotalAmount call below.
            supplyEntryView.LockComputeTotalAmount = true;

            foreach(ItemSupplyEntryView item in itemSupplyEntriesToRemove)
            {
                supplyEntryView.ItemSupplyEntries.Remove(item);
            }

            supplyEntryView.LockComputeTotalAmount = false;

            // On recalcule le total Master pour être sur de la cohérence des données
            SupplyEntryComputeHelper.ComputeTotalAmount(supplyEntryView);
        }

        /// <summary>
        /// Empty here. Subclasses can finish the lines that the selector has just added.
        /// </summary>
        protected virtual void SuppliesAddedBySelector(List<ItemSupplyEntryView> itemsAdded, SupplyEntryView supplyEntry)
        {

        }

        /// <summary>
        /// Opens the modal multi-select supply lookup with the given preselection. Its Initialize
        /// handler stays attached only around Show, so this setup applies only to the modal. Show
        /// must return after the user closes the modal, because SelectedKeys is read straight
        /// afterwards and cast to a list.
        /// </summary>
        private List<Guid> OpenSupplyLookup(HashSet<Guid> previousSelectedSupplyIds)
        {
            LookupHelper lookupHelper = LookupHelper.CreateHelper(this);
            lookupHelper.KindId = "LookupSupplyModal";
            lookupHelper.IsMultiSelection = true;
            lookupHelper.SelectedKeys = previousSelectedSupplyIds.ToList();
            LookupSupplyModule.LookupEvents[lookupHelper].Initialize += InitializeLookupSupplyModal;
            lookupHelper.Show();
            LookupSupplyModule.LookupEvents[lookupHelper].Initialize -= InitializeLookupSupplyModal;
            return (List<Guid>)lookupHelper.SelectedKeys;
        }

        /// <summary>
        /// Initialize the lookup supply 
        /// </summary>
        public virtual void InitializeLookupSupplyModal(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            // Modal setup. Without a current entry, the filter is left untouched.
            if(CurrentItems.CurrentItem == null)
            {
                return;
            }

            InitializeLookupSupplyCommon(e);
            // After the common setup, the modal shows every category, always searches user data,
            // and marks itself as not opened from the combobox.
            e.Params.SupplyCategoriesToDisplay = SupplyCategories.All; // Commun
            e.Params.DataKinds = DataKinds.UserData;
            e.Params.IsOpenFromCombobox = false;

            if(CanCreateSupplyFromReferential)
            {
                e.Params.DataKindsToDisplay = DataKinds.NotReferential;
                ((LookupFilterBase)e.Params).CanCreateUserDataFromReferential = true;
            }
            else
            {
                e.Params.DataKindsToDisplay = DataKinds.UserData;
                ((LookupFilterBase)e.Params).CanCreateUserDataFromReferential = false;
            }

            // Unapproved phytos are displayed without the option to toggle them, and bio treatment
            // phytos can be shown, but are shown only when a farm qualifies below.
            e.Params.AllowDisplayUnapprovedPhytos = false;
            e.Params.DisplayUnapprovedPhytos = true;
            e.Params.IsBotanicalSpeciesDisplayed = true;
            e.Params.LoadingLevel = LoadingLevel.All;
            e.Params.AllowDisplayBioTreatmentPhytos = true;

            LookupFarmFilter lookupFarmFilter = new LookupFarmFilter();
            // The farms come from the FarmIds set by InitializeLookupSupplyCommon when the entry
            // has a farm.
            lookupFarmFilter.IdsToLoad = new HashSet<Guid>(e.Params.FarmIds);
            lookupFarmFilter.LoadingLevel = LoadingLevel.SelectedKeys;

            IEnumerable<LookupFarm> farmLookupList = this.InstanceFor<LookupFarmDataProvider>().GetEntities(lookupFarmFilter, out BusinessResult businessResultLookupFarm);

            if (CheckBusinessResult(businessResultLookupFarm))
            {
                // Bio treatment phytos are shown when at least one loaded farm has IsBioProduction
                // greater than 0, and only if the farm load succeeded.
                if (farmLookupList.IsNotNullOrEmpty() && (farmLookupList.Where(item => item.IsBioProduction > 0).IsNotNullOrEmpty()))
                {
                    e.Params.DisplayBioTreatmentPhytos = true;
                }
            }
        }

        #endregion

        #region Transfert

        /// <summary>
        /// Re-evaluated when the list empties or the current entry enters or leaves adding mode.
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentItem.IsAdding")]
        public ViewCommand TransferSupplyEntriesCommand
        {
            get { return GetValue(TransferSupplyEntriesCommandProperty); }
        }

        public static readonly ViewCommandProperty<InputSupplyEntryModule> TransferSupplyEntriesCommandProperty = new ViewCommandProperty<InputSupplyEntryModule>(nameof(TransferSupplyEntriesCommand),
        TransferSupplyEntriesCommandProperty_Execute);

        /// <summary>
        /// Shows the transfer dialog for the selected entries. On OK it reloads the entry list and
        /// refreshes stock for the transferred entries. The duration metric is sent whenever Chrono
        /// exists, even with no selection or a cancelled dialog.
        /// </summary>
        private static void TransferSupplyEntriesCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSupplyEntryModule> e)
        {
            if(!e.EntityView.CurrentItems.SelectedItems.IsNullOrEmpty())
            {
                // The dialog receives the underlying entities of the selected rows rather than
                // their views.
                SupplyEntryCollection supplyEntryCollection = new SupplyEntryCollection(e.EntityView.CurrentItems.SelectedItems.Select(item => item.Entity));

                TransferSupplyEntriesForm supplyEntriesForm = new TransferSupplyEntriesForm(supplyEntryCollection, ((InputSupplyEntryModule)sender));

                var result = supplyEntriesForm.ShowDialog();

                if(result == DialogResult.OK)
                {
                    e.EntityView.LoadData(SupplyEntryInfoLevel.ModuleLevel);
                    UpdateStockUIHelper.TransferedEntries(supplyEntryCollection, ((IObjectProviderOwner)sender).Context, e.EntityView.SupplyEntryKindInfoLevel);

                }
            }

            if(e.EntityView.Chrono != null)
            {
                e.EntityView.Chrono.Stop();  //Trace
                TraceTransferExecuted(e.EntityView.Chrono.Elapsed.TotalSeconds, sender.GetType()); //Trace
            }
        }
        
        /// <summary>
        /// Replaces Chrono with a newly started stopwatch. The transfer command measures from this
        /// call.
        /// </summary>
        public void StartChrono()
        {
            Chrono = Stopwatch.StartNew(); //Trace
        }

        /// <summary>
        /// Only the two module type names get dedicated transfer metrics. Any other sender gets the
        /// fallback label followed by its type name.
        /// </summary>
        private static void TraceTransferExecuted(double seconds, Type type) //Trace
        {
            string nameTrace = string.Empty; //Trace
            switch (type.Name)     //Trace
            {
               case "InputSupplyInvoiceModule":
                        //Trace
                        nameTrace = "Stocks_Deplacer_Campagne_Facture";
                        break;    
               case "InputSupplyInventoryModule":
                        //Trace
                        nameTrace = "Stocks_Deplacer_Campagne_Inventaire";
                        break;    
               default:                            
                        nameTrace = "Cas non prévu";     
                        if(type.Name.IsNotNullOrEmpty())
                        {
                           nameTrace += type.Name; 
                        }
                        break;  
            }

            Lanlavik.Diagnostics.Trace.TrackMetric(nameTrace, seconds, null);     //Trace
        }

        #endregion

        #region Supprimables

        /// <summary>
        /// Creation when at least one row is selected and the current entry is not being added,
        /// otherwise Consultation.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.IsAdded")]
        public RightType TransferOverrideRightType
        {
            get
            {
                bool hasItemSelected = CurrentItems.SelectedItems.Count != 0;

                if(hasItemSelected && CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.IsAdding)
                {
                    return RightType.Creation;
                }

                return RightType.Consultation;
            }
        }

        #endregion
    }
}
