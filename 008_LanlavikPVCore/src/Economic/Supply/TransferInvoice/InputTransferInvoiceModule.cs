/*
 * Drives the list-and-detail screen for input transfer invoices, which move supplies from a source
 * farm to a destination farm. Invoices are loaded for the current default filter's farms and
 * harvest year, and the farm, unit and supply lookups they reference are preloaded. Lookup
 * initialize handlers narrow each combobox or modal lookup using the current invoice and its
 * current item row. While the user edits, supply ids taken off item rows by a change or a deletion
 * are gathered in a shared set. On save, deletions, additions and updates run in that order
 * through the transfer invoice service, and the stock helpers are then told about the saved
 * changes, including the gathered supply ids.
 */
namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.PV.Core.Supply;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.PV.Core.UIManager;
    using Lanlavik.Rights;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.Windows.Lookups.Internal;
    using Lanlavik.Windows.Rights;
    using FunctionManager = Lanlavik.Windows.Rights.FunctionManager;
    using LookupFarmFilterView = Lanlavik.PV.Core.Third.Farm.InputFarm.LookupFarmFilterView;
    using LookupFarmView = Lanlavik.PV.Core.Third.Farm.InputFarm.LookupFarmView;

    public class InputTransferInvoiceModule : PVModule<TransferInvoice, InputTransferInvoice.TransferInvoiceView>
    {
        /// <summary>
        /// Shared by every instance and filled on the first read of CurrencySymbol; it is not
        /// refreshed after that.
        /// </summary>
        private static string _currencySymbol;
        /// <summary>
        /// Description object created with context scope for this module type.
        /// </summary>
        public static readonly ObjectDescription<InputTransferInvoiceModule> StockDescription = new(ObjectScope.Context);
        /// <summary>
        /// Supply ids removed from item rows, either by changing a row's supply or by deleting
        /// rows, since the last successful save. They are handed to the stock update after a modify
        /// and cleared only when a save succeeds.
        /// </summary>
        private readonly HashSet<Guid> _oldSupplyIds = new HashSet<Guid>();
        /// <summary>
        /// Explicit filter settings. While this is null, DFS reads through to the base
        /// DefaultFilter.
        /// </summary>
        private Lanlavik.PV.Common.Settings.DefaultFilterSettings _dfs;
        /// <summary>
        /// Command that opens the multi-select supply modal for the current invoice; the static
        /// constructor assigns it.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<TransferInvoice>>.ViewCommandProperty<InputTransferInvoiceModule> ShowSuppliesLookupCommandProperty;

        /// <summary>
        /// Registers both view commands and sets grouping options. These options are static members
        /// of the generic base, so they apply to every module built on the same
        /// TransferInvoice/TransferInvoiceView arguments, not only to this one.
        /// </summary>
        static InputTransferInvoiceModule()
        {
            ShowSuppliesLookupCommandProperty = new ViewBase<ListOfEntities<TransferInvoice>>.ViewCommandProperty<InputTransferInvoiceModule>("ShowSuppliesLookupCommand", ShowSuppliesLookupCommandProperty_Execute);
            MoveToInvoiceCommandProperty = new ViewBase<ListOfEntities<TransferInvoice>>.ViewCommandProperty<InputTransferInvoiceModule>("MoveToInvoiceCommand", MoveToInvoiceCommandProperty_Execute);
            // Makes the list show grouped totals. GroupNameTotals below maps the TotalPrice column
            // to an empty string.
            PVModule<TransferInvoice, InputTransferInvoice.TransferInvoiceView>.IsGroupedWithTotals = true;
            PVModule<TransferInvoice, InputTransferInvoice.TransferInvoiceView>.GroupNameTotals = new Dictionary<string, string>
            {
                { "TotalPrice", "" }
            };
        }

        /// <summary>
        /// Builds the module in item save mode with stable validation scope, then connects its
        /// handlers. These cover save, the four lookups (source farm, destination farm, item
        /// supply, item unit), default values for new invoices and items, supply changes, item
        /// deletions and the invoice delete confirmation.
        /// </summary>
        public InputTransferInvoiceModule() : base(new UIModuleOption[]
        {
            UIListModuleOptions.ItemSaveMode,
            UIModuleBaseOptions.ValidationScopeStable
        })
        {
            ((UIModuleManager)(object)base.Manager).SaveExecuted += Manager_SaveExecuted;
            // The LookupEvents indexers are keyed by property descriptor, so each handler only
            // runs for the lookup bound to that property.
            UILookupModuleBase<LookupFarmModule, LookupFarm, LookupFarmView, Guid, LookupFarmFilter, LookupFarmFilterView>.LookupEvents[(InputPropertyDescriptor)(object)InputTransferInvoice.TransferInvoiceView.SourceFarmIdProperty].Initialize += Initialize_LookupFarm_Source;
            UILookupModuleBase<LookupFarmModule, LookupFarm, LookupFarmView, Guid, LookupFarmFilter, LookupFarmFilterView>.LookupEvents[(InputPropertyDescriptor)(object)InputTransferInvoice.TransferInvoiceView.DestinationFarmIdProperty].Initialize += Initialize_LookupFarm_Destination;
            UILookupModuleBase<LookupSupplyModule, LookupSupply, LookupSupplyView, Guid, LookupSupplyFilter, LookupSupplyFilterView>.LookupEvents[(InputPropertyDescriptor)(object)InputTransferInvoice.TransferInvoiceItemView.SupplyIdProperty].Initialize += Initialize_LookupSupply_Combobox;
            UILookupModuleBase<LookupUnitModule, LookupUnit, EntityViewBase<LookupUnit>, Guid, LookupUnitFilter, EntityViewBase<LookupUnitFilter>>.LookupEvents[(InputPropertyDescriptor)(object)InputTransferInvoice.TransferInvoiceItemView.UnitIdProperty].Initialize += Initialize_LookupUnit;
            InputTransferInvoice.TransferInvoiceView.TransferInvoiceViewInstance.SetDefaultValues += TransferInvoiceViewInstance_SetDefaultValues;
            InputTransferInvoice.TransferInvoiceItemView.TransferInvoiceItemViewInstance.SetDefaultValues += TransferInvoiceItemViewInstance_SetDefaultValues;
            InputTransferInvoice.TransferInvoiceView.TransferInvoiceViewInstance.Initialized += TransferInvoiceViewInstance_Initialized;
            ((UpdatablePropertyDescriptor<TransferInvoiceItem, InputTransferInvoice.TransferInvoiceItemView, Guid>)(object)InputTransferInvoice.TransferInvoiceItemView.SupplyIdProperty).Changed += SupplyIdProperty_Changed;
            ((ListPropertyDescriptor<TransferInvoice, InputTransferInvoice.TransferInvoiceView, TransferInvoiceItem, InputTransferInvoice.TransferInvoiceItemView, ListView<InputTransferInvoice.TransferInvoiceItemView>>)(object)InputTransferInvoice.TransferInvoiceView.TransferInvoiceItemsProperty).DeleteItems += TransferInvoiceItemsProperty_DeleteItems;
            // The footer notifier subscription is posted to the synchronization context rather
            // than done here. It therefore runs after the constructor returns, when the posted
            // callback is processed.
            AsyncOperationManager.SynchronizationContext.Post(delegate
            {
                AddNotifier();
            }, null);
            ((ListPropertyDescriptor<ListOfEntities<TransferInvoice>, UIListModule<TransferInvoice, InputTransferInvoice.TransferInvoiceView, UIListModuleManager>, TransferInvoice, InputTransferInvoice.TransferInvoiceView, ListView<InputTransferInvoice.TransferInvoiceView>>)(object)UIListModule<TransferInvoice, InputTransferInvoice.TransferInvoiceView, UIListModuleManager>.CurrentItemsProperty).DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
        }

        /// <summary>
        /// Command that opens the move-to-invoice dialog for the selected invoices; the static
        /// constructor assigns it.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<TransferInvoice>>.ViewCommandProperty<InputTransferInvoiceModule> MoveToInvoiceCommandProperty;

        public ViewCommand ShowSuppliesLookupCommand => GetValue((IInputPropertyDescriptor<ViewCommand>)(object)ShowSuppliesLookupCommandProperty);

        /// <summary>
        /// The DependOn attributes re-evaluate the command when the list becomes empty or the
        /// current invoice changes its adding state.
        /// </summary>
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentItem.IsAdding")]
        public ViewCommand MoveToInvoiceCommand => GetValue((IInputPropertyDescriptor<ViewCommand>)(object)MoveToInvoiceCommandProperty);

        /// <summary>
        /// Resource text with the currency symbol passed as a format argument. The same pattern is
        /// used by the total and net total labels.
        /// </summary>
        public static string UnitPriceWithCurrencyLabel => ApplicationResources.Instance.GetString("Core.Economic.Supply.TransferInvoice.InputTransferInvoiceForm.UnitaryPrice", (object)CurrencySymbol);

        /// <summary>
        /// Sum of every loaded invoice's TotalPrice, or zero when CurrentItems is null. For
        /// example, invoices totalling 120.50 and 30 give 150.50.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].TotalPrice")]
        [DependOn("CurrentItems.Count")]
        public decimal TotalNetPrice => CurrentItems?.Sum((InputTransferInvoice.TransferInvoiceView item) => item.TotalPrice) ?? decimal.Zero;

        public static string TotalWithCurrencyLabel => ApplicationResources.Instance.GetString("Core.Economic.Supply.TransferInvoice.InputTransferInvoiceForm.TotalPrice", (object)CurrencySymbol);

        public static string NetTotalWithCurrencyLabel => ApplicationResources.Instance.GetString("Core.Economic.Supply.TransferInvoice.InputTransferInvoiceForm.NetTotalPrice", (object)CurrencySymbol);

        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.IsAdded")]
        public RightType TransferOverrideRightType
        {
            get
            {
                if (base.CurrentItems.SelectedItems.Count == 0 || base.CurrentItems.CurrentItem is null || base.CurrentItems.CurrentItem.IsAdding)
                {
                    return RightType.None;
                }
                return RightType.Override;
            }
        }

        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public RightType NavigatorRightType
        {
            get
            {
                RightType result = RightType.Override;
                if (base.CurrentItems.SelectedItems.Count > 1 || !base.CurrentItems.Any() || FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "150"))
                {
                    result = RightType.Consultation;
                }
                return result;
            }
        }

        /// <summary>
        /// True when any of the functions "41" to "45", "111" or "112" grants either creation or
        /// add-from-referential rights. The chained negations reach the final check on "112" only
        /// when every earlier check failed.
        /// </summary>
        private static bool CanCreateSupplyFromReferential
        {
	        get
	        {
                if (!FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41") && !FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "41") && !FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "42") && !FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "42") && !FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "43") && !FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "43") && !FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "44") && !FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "44") && !FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "45") && !FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "45") && !FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "111") && !FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "111") && !FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "112"))
                {
                    return FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "112");
                }
                return true;
            }
        }

        /// <summary>
        /// Fetched once from the solution's main currency through the function manager and kept in
        /// the static field for later reads.
        /// </summary>
        public static string CurrencySymbol
        {
            get
            {
                if (_currencySymbol == null)
                {
                    _currencySymbol = FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol;
                }
                return _currencySymbol;
            }
        }

        /// <summary>
        /// Filter used for loading, defaults and lookups. It returns the explicitly assigned
        /// settings when present and the base DefaultFilter otherwise.
        /// </summary>
        public DefaultFilterSettings DFS
        {
            get
            {
                if (_dfs == null)
                {
                    return DefaultFilter;
                }
                return _dfs;
            }
            set
            {
                _dfs = value;
            }
        }

        /// <summary>
        /// Detail tabs stay disabled (None) until the current invoice has a source farm, because
        /// the destination and supply lookups are narrowed from that farm.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.SourceFarmId")]
        public RightType DetailTabRightType
        {
            get
            {
	            if ((base.CurrentItems?.CurrentItem?.SourceFarmId).IsNullOrEmpty())
	            {
                    return RightType.None;
	            }
                return RightType.Override;
            }
        }

        /// <summary>
        /// Prepares the unit lookup for the current item row. Unit kinds start at None and are only
        /// widened when the row already has a supply whose units can be resolved.
        /// </summary>
        private void Initialize_LookupUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            e.Params.UnitKinds = UnitKinds.None;
            e.Params.UnitUsageKinds = UnitUsageKinds.Supply;
            e.Params.UnitVisibility = UnitVisibilityKind.Visible;
            e.Params.HasFooterNotifier = true;
            if (base.CurrentItems.CurrentItem != null)
            {
                var transferInvoiceItems = base.CurrentItems.CurrentItem.TransferInvoiceItems;
                if (transferInvoiceItems != null && transferInvoiceItems.CurrentItem != null)
                {
                    // The row's existing unit is preselected so the lookup opens on it.
                    if (!base.CurrentItems.CurrentItem.TransferInvoiceItems.CurrentItem.UnitId.IsNullOrEmpty())
                    {
                        e.Params.SelectedKeys = new HashSet<Guid> { base.CurrentItems.CurrentItem.TransferInvoiceItems.CurrentItem.UnitId };
                    }
                    if (!base.CurrentItems.CurrentItem.TransferInvoiceItems.CurrentItem.SupplyId.IsNullOrEmpty())
                    {
                        // When the row has a supply, the unit filter is narrowed to the unit kinds
                        // of that supply. If the supply cannot be found, UnitKinds stays None.
                        LookupSupply lookupSupply = InstanceFor<LookupSupplyDataProvider>((IObjectDescription<LookupSupplyDataProvider>)(object)LookupSupplyDataProvider.Description).GetEntity(base.CurrentItems.CurrentItem.TransferInvoiceItems.CurrentItem.SupplyId);
                        if (lookupSupply is not null)
                        {
                            InitUnitFilterForInvoices(e, lookupSupply);
                        }
                    }
                }
            }
            // A non-null FilterParams means the user typed in the combobox. That typed text
            // becomes the filter and only a light load is done. An explicit lookup trigger loads
            // fully instead.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Light;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Lookup)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
            }
        }

        /// <summary>
        /// Builds the unit kinds allowed for an item from the supply's stock unit plus its optional
        /// purchase unit. For example, a unit with kinds A and a purchase unit with kinds B give A
        /// | B. A unit that cannot be resolved adds nothing.
        /// </summary>
        private void InitUnitFilterForInvoices(InitializeLookupModuleEventArgs<LookupUnitFilter> e, LookupSupply lookupSupply)
        {
            Guid unitId = lookupSupply.UnitId;
            LookupUnit unit = InstanceFor<LookupUnitDataProvider>((IObjectDescription<LookupUnitDataProvider>)(object)LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
            if (unit != null)
            {
                e.Params.UnitKinds = unit.UnitKinds;
            }
            Guid? purchaseUnitId = lookupSupply.PurchaseUnitId;
            if (!purchaseUnitId.IsNullOrEmpty())
            {
                LookupUnit purchaseUnit = InstanceFor<LookupUnitDataProvider>((IObjectDescription<LookupUnitDataProvider>)(object)LookupUnitDataProvider.ApplicationDescription).GetEntity(purchaseUnitId.Value);
                if (purchaseUnit != null)
                {
                    e.Params.UnitKinds |= purchaseUnit.UnitKinds;
                }
            }
        }

        /// <summary>
        /// Typed search in the supply combobox. External referential data is offered only when
        /// CanCreateSupplyFromReferential allows it. The search needs at least 3 characters and
        /// uses a light load. The full lookup shows internal data only.
        /// </summary>
        private void Initialize_LookupSupply_Combobox(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            InitializeLookupSupplyCommon(e);
            if (e.FilterParams != null)
            {
                if (CanCreateSupplyFromReferential)
                {
                    e.Params.DataKinds = DataKinds.Internal | DataKinds.External;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
                else
                {
                    e.Params.DataKinds = DataKinds.Internal;
                    e.Params.CanCreateUserDataFromReferential = false;
                }
                ((LookupFilterBase)(object)e.Params).LoadingLevel = LoadingLevel.Light;
                ((LookupFilterBase)(object)e.Params).FilterValue = e.FilterParams.Criteria.ToString();
                ((LookupFilterBase)(object)e.Params).FilterValueMinLength = 3;
            }
            else if (e.CurrentTrigger == InitializeTrigger.Lookup)
            {
                e.Params.DataKinds = DataKinds.Internal;
                ((LookupFilterBase)(object)e.Params).LoadingLevel = LoadingLevel.Full;
            }
        }

        /// <summary>
        /// Filter settings shared by the combobox and the modal supply lookup. The modal handler
        /// calls this first and then overrides some of the values.
        /// </summary>
        private void InitializeLookupSupplyCommon(InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            e.Params.SupplyCategories = SupplyCategories.Phyto | SupplyCategories.Fertilizer | SupplyCategories.Residue | SupplyCategories.Water;
            e.Params.MustAddTextToWaterSupplies = true;
            e.Params.IsBotanicalSpeciesDisplayed = true;
            // Harvest year and farm groups come from DFS, so they follow any explicitly assigned
            // filter.
            e.Params.CurrentHarvestYearId = DFS.HarvestYearId;
            e.Params.FarmGroupIds = [.. DFS.FarmGroupIds];
            e.Params.IsOpenFromCombobox = true;
            if (base.CurrentItems.CurrentItem != null && base.CurrentItems.CurrentItem.InvoiceDate.HasValue)
            {
                e.Params.ActionDate = base.CurrentItems.CurrentItem.InvoiceDate;
            }
            // With a source farm chosen, supplies are limited to that farm and its group. The
            // modal lookup later uses FarmIds being non-null as the sign that a farm was set here.
            if (base.CurrentItems.CurrentItem != null && base.CurrentItems.CurrentItem.SourceFarmId != Guid.Empty)
            {
                e.Params.FarmGroupId = GetFarmGroupId(base.CurrentItems.CurrentItem.SourceFarmId);
                e.Params.FarmIds = [base.CurrentItems.CurrentItem.SourceFarmId];
            }
            // Stock is shown only when function "150" grants Override. The same test decides
            // whether save invalidates the supply lookup cache.
            if (FunctionManager.Instance.GetFunction("150") != null && FunctionManager.Instance.GetFunction("150").RightType == RightType.Override)
            {
                e.Params.IsStockDisplayed = true;
            }
            // When the invoice has item rows, SelectedKeys is replaced with a new set. It then
            // holds at most the current row's supply.
            if (base.CurrentItems != null && base.CurrentItems.CurrentItem != null && base.CurrentItems.CurrentItem.TransferInvoiceItems != null && base.CurrentItems.CurrentItem.TransferInvoiceItems.Any())
            {
                e.Params.SelectedKeys = new HashSet<Guid>();
                if (base.CurrentItems.CurrentItem.TransferInvoiceItems.CurrentItem != null && !base.CurrentItems.CurrentItem.TransferInvoiceItems.CurrentItem.SupplyId.IsNullOrEmpty())
                {
                    e.Params.SelectedKeys.Add(base.CurrentItems.CurrentItem.TransferInvoiceItems.CurrentItem.SupplyId);
                }
            }
            // Usage sorting is turned on unless function "217" has no rights.
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217"))
            {
                e.Params.IsUsedSorted = true;
            }
        }

        /// <summary>
        /// Source farms are limited to DFS.FarmIds. When that list is missing or empty, an empty id
        /// set is assigned instead.
        /// </summary>
        private void Initialize_LookupFarm_Source(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
	        if (DFS.FarmIds?.Any() ?? false)
	        {
                e.Params.IdsToLoad = new HashSet<Guid>(DFS.FarmIds);
	        }
	        else
	        {
                e.Params.IdsToLoad = new HashSet<Guid>();
            }
            // A typed search does a light load filtered by the typed criteria and returns early.
            // Every other trigger does a full load.
            if (e.FilterParams != null)
            {
                ((LookupFilterBase)(object)e.Params).LoadingLevel = LoadingLevel.Light;
                ((LookupFilterBase)(object)e.Params).FilterValue = e.FilterParams.Criteria.ToString();
                return;
            }
            ((LookupFilterBase)(object)e.Params).LoadingLevel = LoadingLevel.Full;
        }

        /// <summary>
        /// Limits destination farms to the source farm's group and excludes the source farm itself.
        /// Nothing is narrowed until a source farm is set and its group can be resolved.
        /// </summary>
        private void Initialize_LookupFarm_Destination(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            // A non-empty id here implies CurrentItem is not null, which the farm loading further
            // down relies on.
            Guid? sourceFarmId = base.CurrentItems?.CurrentItem?.SourceFarmId;
            if (!sourceFarmId.IsNullOrEmpty())
            {
                LookupFarm sourceFarm = InstanceFor<LookupFarmDataProvider>((IObjectDescription<LookupFarmDataProvider>)(object)LookupFarmDataProvider.Description).GetEntity(sourceFarmId.Value);
                if (sourceFarm != null && !sourceFarm.FarmGroupId.IsNullOrEmpty())
                {
                    e.Params.FarmGroupIds = new List<Guid> { sourceFarm.FarmGroupId };
                    e.Params.ExcludedFarmId = sourceFarm.Id;
                    LookupFarmDataProvider farmDataProvider = InstanceFor<LookupFarmDataProvider>((IObjectDescription<LookupFarmDataProvider>)(object)LookupFarmDataProvider.Description);
                    // Loads every farm of the source farm's group so their ids can be passed as
                    // IdsToLoad.
                    LookupFarmFilter queryParams = new LookupFarmFilter
                    {
                        FarmGroupIds = [sourceFarm.FarmGroupId],
                        LoadingLevel = LoadingLevel.Full
                    };
                    BusinessResult<List<LookupFarm>> farms = farmDataProvider.GetEntities(queryParams);
                    if (farms != null)
                    {
                        // The load result is only reported when the current invoice has no warning
                        // or error violations on its properties.
                        if (!base.CurrentItems.CurrentItem.HasPropertiesViolation(BusinessViolationLevel.Warning) && !base.CurrentItems.CurrentItem.HasPropertiesViolation(BusinessViolationLevel.Error))
                        {
                            CheckBusinessResult(farms);
                        }
                        if (farms.Value?.Any() ?? false)
                        {
                            e.Params.IdsToLoad = new HashSet<Guid>(farms.Value.Select((LookupFarm item) => item.Id));
                        }
                    }
                }
            }
            if (e.FilterParams != null)
            {
                ((LookupFilterBase)(object)e.Params).LoadingLevel = LoadingLevel.Light;
                ((LookupFilterBase)(object)e.Params).FilterValue = e.FilterParams.Criteria.ToString();
                return;
            }
            ((LookupFilterBase)(object)e.Params).LoadingLevel = LoadingLevel.Full;
        }

        /// <summary>
        /// Static entry for the command. It does nothing without a current invoice with an item
        /// list and otherwise hands off to the module instance.
        /// </summary>
        private static void ShowSuppliesLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputTransferInvoiceModule> e)
        {
            if (e.EntityView?.CurrentItems?.CurrentItem?.TransferInvoiceItems == null)
            {
                return;
            }
            e.EntityView.ShowSuppliesLookupExecute(e.EntityView.CurrentItems.CurrentItem);
        }

        /// <summary>
        /// Opens the move dialog on the entities behind the selected invoices. The whole list is
        /// reloaded only when the dialog closes with OK.
        /// </summary>
        private static void MoveToInvoiceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputTransferInvoiceModule> e)
        {
            if (e.EntityView?.CurrentItems?.SelectedItems == null || e.EntityView.CurrentItems.SelectedItems.IsNullOrEmpty())
            {
                return;
            }
            DialogResult dialogResult;
            using (MoveToTransferInvoiceForm moveToTransferInvoiceForm = new MoveToTransferInvoiceForm(new List<TransferInvoice>(e.EntityView.CurrentItems.SelectedItems.Select((InputTransferInvoice.TransferInvoiceView item) => item.Entity))))
            {
                dialogResult = moveToTransferInvoiceForm.ShowDialog();
            }
            if (dialogResult == DialogResult.OK)
            {
                e.EntityView.LoadData();
            }
        }

        /// <summary>
        /// Reconciles the invoice's item rows with a multi-select supply modal. It adds rows for
        /// newly chosen supplies and removes rows whose supply was deselected.
        /// </summary>
        private void ShowSuppliesLookupExecute(InputTransferInvoice.TransferInvoiceView transferInvoiceView)
        {
            InputTransferInvoice.TransferInvoiceItemView transferInvoiceItemView = transferInvoiceView.TransferInvoiceItems.CurrentItem;
            // A row still being added is resolved first. A row without a supply is cancelled. A
            // row with a supply must validate, or the modal is not opened at all.
            if (transferInvoiceItemView != null && transferInvoiceItemView.IsAdding)
            {
                if (transferInvoiceItemView.SupplyId.IsNullOrEmpty())
                {
                    ((OwnedEditableObjectBase)(object)transferInvoiceItemView).CancelEdit();
                }
                else if (!((OwnedEditableObjectBase)(object)transferInvoiceItemView).Validate(CultureInfo.CurrentCulture))
                {
                    return;
                }
            }
            // Supplies already on the invoice; rows with an empty supply are left out. This set is
            // also used as the modal's preselection.
            HashSet<Guid> previousTransferInvoiceItems = new HashSet<Guid>(from item in transferInvoiceView.TransferInvoiceItems
                where !item.SupplyId.IsNullOrEmpty()
                select item.SupplyId);
            List<Guid> selectedIds = OpenSupplyLookup(previousTransferInvoiceItems);
            // When the returned keys match the previous set element by element in enumeration
            // order, the rows are left untouched.
            if (previousTransferInvoiceItems.SequenceEqual(selectedIds))
            {
                return;
            }
            Wait.ShowWaitStatus();
            List<InputTransferInvoice.TransferInvoiceItemView> addedItems = new List<InputTransferInvoice.TransferInvoiceItemView>();
            // Example: previous {A, B} and selected [B, C] give one new row for C here. Any row
            // holding A is removed further down.
            foreach (Guid supplyId in selectedIds.Except(previousTransferInvoiceItems))
            {
                // Add makes the new row current, which is why the next line sets the supply
                // through CurrentItem.
                addedItems.Add(transferInvoiceView.TransferInvoiceItems.Add());
                transferInvoiceView.TransferInvoiceItems.CurrentItem.SupplyId = supplyId;
            }
            ((OwnedEditableObjectBase)(object)transferInvoiceView.TransferInvoiceItems.CurrentItem).EndEdit();
            // ToList takes a snapshot of the matching rows before any removal, so the list is not
            // changed while it is being enumerated. Every row carrying a deselected supply is
            // removed, including duplicates.
            foreach (InputTransferInvoice.TransferInvoiceItemView item in transferInvoiceView.TransferInvoiceItems.Where((InputTransferInvoice.TransferInvoiceItemView item) => previousTransferInvoiceItems.Except(selectedIds).Contains(item.SupplyId)).ToList())
            {
                ((ListViewBase<InputTransferInvoice.TransferInvoiceItemView>)(object)transferInvoiceView.TransferInvoiceItems).Remove(item);
            }
        }

        /// <summary>
        /// Shows the modal supply lookup preselected with the given ids and returns the keys chosen
        /// there.
        /// </summary>
        private List<Guid> OpenSupplyLookup(HashSet<Guid> previousSelectedSupplyIds)
        {
            LookupHelper lookupHelper = LookupHelper.CreateHelper((IObjectProvider)(object)this);
            lookupHelper.KindId = "LookupSupplyModal";
            lookupHelper.IsMultiSelection = true;
            lookupHelper.SelectedKeys = previousSelectedSupplyIds.ToList();
            // The modal initialize handler is keyed to this helper and stays attached only for the
            // duration of Show. Other supply lookups therefore never get the modal settings.
            UILookupModuleBase<LookupSupplyModule, LookupSupply, LookupSupplyView, Guid, LookupSupplyFilter, LookupSupplyFilterView>.LookupEvents[lookupHelper].Initialize += InitializeLookuInitialize_LookupSupply_Modal;
            lookupHelper.Show();
            UILookupModuleBase<LookupSupplyModule, LookupSupply, LookupSupplyView, Guid, LookupSupplyFilter, LookupSupplyFilterView>.LookupEvents[lookupHelper].Initialize -= InitializeLookuInitialize_LookupSupply_Modal;
            return (List<Guid>)lookupHelper.SelectedKeys;
        }

        /// <summary>
        /// Modal supply settings. Nothing is set when there is no current invoice. Otherwise the
        /// shared combobox settings are applied first, then switched to modal display with a full
        /// load.
        /// </summary>
        public virtual void InitializeLookuInitialize_LookupSupply_Modal(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            if (base.CurrentItems.CurrentItem == null)
            {
                return;
            }
            InitializeLookupSupplyCommon(e);
            e.Params.SupplyCategoriesToDisplay = SupplyCategories.Phyto | SupplyCategories.Fertilizer | SupplyCategories.Residue | SupplyCategories.Water;
            e.Params.DataKinds = DataKinds.Internal;
            e.Params.IsOpenFromCombobox = false;
            e.Params.AllowDisplayUnapprovedPhytos = false;
            e.Params.DisplayUnapprovedPhytos = true;
            e.Params.IsBotanicalSpeciesDisplayed = true;
            ((LookupFilterBase)(object)e.Params).LoadingLevel = LoadingLevel.Full;
            // Referential (external) supplies are shown, and can be added as user data, only when
            // CanCreateSupplyFromReferential allows it.
            if (CanCreateSupplyFromReferential)
            {
                e.Params.DataKindsToDisplay = DataKinds.Internal | DataKinds.External;
                e.Params.CanCreateUserDataFromReferential = true;
            }
            else
            {
                e.Params.DataKindsToDisplay = DataKinds.Internal;
                e.Params.CanCreateUserDataFromReferential = false;
            }
            e.Params.AllowDisplayBioTreatmentPhytos = true;
            // FarmIds is only set by the shared settings when the invoice has a source farm. In
            // that case, bio-treatment phytos are displayed if at least one of those farms has
            // IsBioProduction above zero.
            if (e.Params.FarmIds != null)
            {
                LookupFarmDataProvider farmDataProvider = InstanceFor<LookupFarmDataProvider>((IObjectDescription<LookupFarmDataProvider>)(object)LookupFarmDataProvider.Description);
                LookupFarmFilter queryParams = new LookupFarmFilter
                {
                    IdsToLoad = new HashSet<Guid>(e.Params.FarmIds),
                    LoadingLevel = LoadingLevel.IdDisplayText
                };
                IEnumerable<LookupFarm> farms = farmDataProvider.GetEntities(queryParams, out var result);
                if (CheckBusinessResult(result) && !farms.IsNullOrEmpty() && !farms.Where((LookupFarm item) => item.IsBioProduction > 0).IsNullOrEmpty())
                {
                    e.Params.DisplayBioTreatmentPhytos = true;
                }
            }
        }

        /// <summary>
        /// Answers the supply footer notifier. Release and null notifications are ignored. Category
        /// and Filter supply the categories and filter this screen uses. Added places a newly
        /// created supply on the current item row.
        /// </summary>
        private void InputTransferInvoiceModule_Notified(object sender, SupplyFooterNotifierEventArgs e)
        {
            if (e == null || e.NotifierLevel == FooterNotifierLevel.Release)
            {
                return;
            }
            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.Category:
                    e.SupplyCategories = SupplyCategories.Phyto | SupplyCategories.Fertilizer | SupplyCategories.Residue | SupplyCategories.Water;
                    e.CanExecute = true;
                    break;
                case FooterNotifierLevel.Filter:
                    {
                        e.CanExecute = true;
                        // A new settings object receives a copy of DefaultFilter, so the notifier
                        // gets its own settings object instead of the module's DefaultFilter.
                        e.DefaultFilter = new Lanlavik.PV.Common.Settings.DefaultFilterSettings();
                        e.DefaultFilter.Copy(DefaultFilter);
                        if (base.CurrentItems?.CurrentItem != null)
                        {
                            e.CurrentFarmGroupId = GetFarmGroupId(base.CurrentItems.CurrentItem.SourceFarmId);
                        }
                        e.SupplyCategories = SupplyCategories.Phyto | SupplyCategories.Fertilizer | SupplyCategories.Residue | SupplyCategories.Water;
                        break;
                    }
                case FooterNotifierLevel.Added:
                    {
                        // Loads the new supply with this screen's categories and internal data
                        // kind before using it. The id is put on the current row only if that load
                        // raised no violations.
                        LookupSupplyFilter queryParams = new LookupSupplyFilter
                        {
                            IdsToLoad = new HashSet<Guid> { e.AddedEntityId },
                            LoadingLevel = LoadingLevel.IdDisplayText,
                            DataKinds = DataKinds.Internal,
                            MustAddTextToWaterSupplies = true,
                            CurrentHarvestYearId = DefaultFilter.HarvestYearId,
                            SupplyCategories = SupplyCategories.Phyto | SupplyCategories.Fertilizer | SupplyCategories.Residue | SupplyCategories.Water
                        };
                        base.InstanceFor<LookupSupplyDataProvider>((IObjectDescription<LookupSupplyDataProvider>)(object)LookupSupplyDataProvider.Description).GetEntities(queryParams, out var result);
                        base.CheckBusinessResult(result);
                        if (!result.HasViolations() && base.CurrentItems.CurrentItem?.TransferInvoiceItems?.CurrentItem != null)
                        {
                            // BeginEdit puts the current row into edit mode before its supply id
                            // is changed.
                            base.CurrentItems.CurrentItem.TransferInvoiceItems.CurrentItem.BeginEdit();
                            base.CurrentItems.CurrentItem.TransferInvoiceItems.CurrentItem.SupplyId = e.AddedEntityId;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Subscribes to the shared supply footer notifier obtained through InstanceFor; the
        /// constructor posts this call.
        /// </summary>
        private void AddNotifier()
        {
            base.InstanceFor<UINotifier<SupplyFooterNotifierEventArgs>>((IObjectDescription<UINotifier<SupplyFooterNotifierEventArgs>>)(object)SupplyFooterNotifierDescriptions.SupplyFooterNotifierDescription).Notified += InputTransferInvoiceModule_Notified;
        }

        /// <summary>
        /// The confirmation text for deleting invoices comes from the delete manager, called with
        /// false.
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<InputTransferInvoice.TransferInvoiceView> e)
        {
            e.Message = new TransferInvoiceDeleteManager(this).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Deleted rows' supplies are recorded so the stock update after save can account for them.
        /// </summary>
        private void TransferInvoiceItemsProperty_DeleteItems(object sender, DeleteItemsEventArgs<InputTransferInvoice.TransferInvoiceItemView> e)
        {
            IEnumerable<Guid> deletedSupplyIds = from item in e.DeleteItems
                select item.SupplyId;
            _oldSupplyIds.UnionWith(deletedSupplyIds);
        }

        /// <summary>
        /// Records the supply a row held before it was changed. Changes away from an empty supply
        /// add nothing.
        /// </summary>
        private void SupplyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TransferInvoiceItem, InputTransferInvoice.TransferInvoiceItemView, Guid> e)
        {
            if (e.OldValue != Guid.Empty)
            {
                _oldSupplyIds.Add(e.OldValue);
            }
        }

        private void TransferInvoiceItemViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<TransferInvoiceItem, InputTransferInvoice.TransferInvoiceItemView> e)
        {
            TransferInvoiceRule.SetDefaultValues(e.NewEntity);
        }

        /// <summary>
        /// New invoices receive defaults from the rule using DFS's harvest year and farms.
        /// </summary>
        private void TransferInvoiceViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<TransferInvoice, InputTransferInvoice.TransferInvoiceView> e)
        {
            TransferInvoiceRule.SetDefaultValues(e.NewEntity, DFS.HarvestYearId, DFS.FarmIds);
        }

        /// <summary>
        /// Allows the item list to move to a row that has validation errors.
        /// </summary>
        private void TransferInvoiceViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<TransferInvoice, InputTransferInvoice.TransferInvoiceView> e)
        {
            ((InputPropertyDescriptorEventArgs<TransferInvoice, InputTransferInvoice.TransferInvoiceView>)(object)e).EntityView.TransferInvoiceItems.CanNavigateOnError = true;
        }

        /// <summary>
        /// Runs the save in this order: deletions, then the add of a newly added invoice, then the
        /// update of a modified one. Each step runs only if every earlier step succeeded. When any
        /// step fails, e.Success is set to false and no stock notification is sent.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult result = new BusinessResult();
            if (base.DeletedEntities?.Any() ?? false)
            {
                new TransferInvoiceDeleteManager(this).TryDeleteEntities(out var remarkResult);
                result.Merge(remarkResult);
            }
            if (result.IsSuccess)
            {
                // GetUpdatingEntity renumbers item order before the entity is sent to the service.
                if (base.CurrentItems?.CurrentItem?.IsAdded ?? false)
                {
                    result.Merge(((IObjectProvider)(object)this).InstanceOf<IInputTransferInvoiceService>().Add(new List<TransferInvoice> { GetUpdatingEntity() }));
                }
            }
            if (result.IsSuccess && (base.CurrentItems?.CurrentItem?.IsModified).GetValueOrDefault())
            {
                result.Merge(((IObjectProvider)(object)this).InstanceOf<IInputTransferInvoiceService>().Update(new List<TransferInvoice> { GetUpdatingEntity() }));
            }
            if (!result.IsSuccess)
            {
                e.Success = false;
            }
            else
            {
                // The stock helpers are told about each kind of change that happened. The update
                // notification also receives the supply ids removed from rows since the last
                // successful save.
                if (base.CurrentItems?.CurrentItem?.IsAdded ?? false)
                {
                    UpdateStockUIHelper.AddedTransferInvoices(new List<TransferInvoice> { base.CurrentItems.CurrentItem.Entity }, ((IObjectProviderOwner)this).Context);
                }
                if ((base.CurrentItems?.CurrentItem?.IsModified).GetValueOrDefault())
                {
                    UpdateStockUIHelper.UpdatedTransferInvoice(GetUpdatingEntity(), _oldSupplyIds, ((IObjectProviderOwner)this).Context);
                }
                if (base.DeletedEntities?.Any() ?? false)
                {
                    UpdateStockUIHelper.DeletedTransferInvoices(base.DeletedEntities, ((IObjectProviderOwner)this).Context);
                }
                // Cleared only once the save succeeded.
                _oldSupplyIds.Clear();
            }
            // The merged result is reported whether the save succeeded or not.
            CheckBusinessResult(result);
            // With stock display enabled, cached supply lookup queries are invalidated so the
            // stock values shown reflect the save.
            if (FunctionManager.Instance.GetFunction("150") != null && FunctionManager.Instance.GetFunction("150").RightType == RightType.Override)
            {
                (base.InstanceFor<LookupSupplyDataProvider>((IObjectDescription<LookupSupplyDataProvider>)(object)LookupSupplyDataProvider.Description) as LookupSupplyDataProvider).InvalidateAllQueries();
            }
        }

        /// <summary>
        /// Loads invoices for the current filter and preloads their lookups. A failed load returns
        /// null, and the loaded list is then left unchanged.
        /// </summary>
        internal void LoadData()
        {
            List<TransferInvoice> transferInvoices = LoadTransferInvoices();
            if (transferInvoices == null)
            {
                return;
            }
            base.CurrentEntities.LoadFrom(transferInvoices);
            CheckBusinessResult(InitializeLookups(transferInvoices));
        }

        /// <summary>
        /// Batches every lookup the given invoices need into one LoadingListManager. The farm and
        /// supply requests are skipped when there are no ids. The full unit list is always
        /// requested.
        /// </summary>
        internal BusinessResult InitializeLookups(List<TransferInvoice> transferInvoices)
        {
            BusinessResult businessResult = new BusinessResult();
            // Source and destination farms are merged into one set without duplicates. For
            // example, an invoice from X to Y plus another from Y to X give {X, Y}.
            HashSet<Guid> farmIds = new HashSet<Guid>(transferInvoices.Select((TransferInvoice item) => item.DestinationFarmId).Union(transferInvoices.Select((TransferInvoice item) => item.SourceFarmId)));
            HashSet<Guid> supplyIds = new HashSet<Guid>(transferInvoices.SelectMany((TransferInvoice item) => item.TransferInvoiceItems).Select((TransferInvoiceItem item) => item.SupplyId));
            LoadingListManager loadingListManager = new LoadingListManager(this);
            if (farmIds.Any())
            {
                loadingListManager.GetEntities(new LookupFarmFilter
                {
                    LoadingLevel = LoadingLevel.Full,
                    IdsToLoad = farmIds
                });
            }
            loadingListManager.GetEntities(new LookupUnitFilter
            {
                LoadingLevel = LoadingLevel.Full
            });
            if (supplyIds.Any())
            {
                loadingListManager.GetEntities(new LookupSupplyFilter
                {
                    IdsToLoad = supplyIds,
                    LoadingLevel = LoadingLevel.IdDisplayText,
                    DataKinds = DataKinds.Internal,
                    MustAddTextToWaterSupplies = true,
                    SupplyCategories = SupplyCategories.Phyto | SupplyCategories.Fertilizer | SupplyCategories.Residue | SupplyCategories.Water,
                    CurrentHarvestYearId = DFS.HarvestYearId,
                    RespectThreshold = false,
                    IsBotanicalSpeciesDisplayed = true,
                    IsStockDisplayed = true,
                    FarmIds = DFS.FarmIds
                });
            }
            // Requests are only queued above; LoadEntities performs them, and its result is merged
            // and returned.
            loadingListManager.LoadEntities(this, out var loadingListResult);
            businessResult.Merge(loadingListResult);
            return businessResult;
        }

        /// <summary>
        /// Asks the service for invoices of DFS's farms and harvest year. It reports the result and
        /// returns null unless the load succeeded with a value.
        /// </summary>
        private List<TransferInvoice> LoadTransferInvoices()
        {
            List<TransferInvoice> result = null;
            BusinessResult<List<TransferInvoice>> businessResult = ((IObjectProvider)(object)this).InstanceOf<IInputTransferInvoiceService>().Load(DFS.FarmIds, DFS.HarvestYearId);
            CheckBusinessResult(businessResult);
            if (businessResult.IsSuccess && businessResult.Value != null)
            {
                result = businessResult.Value;
            }
            return result;
        }

        /// <summary>
        /// Same as LoadData for a list supplied by the caller, with no null check on that list.
        /// </summary>
        internal void LoadFromEntities(List<TransferInvoice> invoices)
        {
            base.CurrentEntities.LoadFrom(invoices);
            CheckBusinessResult(InitializeLookups(invoices));
        }

        /// <summary>
        /// Returns the current invoice's updating entity after numbering its items' SupplyOrder by
        /// list position. For example, three items get 0, 1 and 2. With no items or a null list,
        /// the comparison is false and nothing is renumbered.
        /// </summary>
        private TransferInvoice GetUpdatingEntity()
        {
            TransferInvoice updatingEntity = base.CurrentItems.CurrentItem.UpdatingEntity;
            int? itemCount = updatingEntity.TransferInvoiceItems?.Count;
            if (itemCount > 0)
            {
                for (short index = 0; index < itemCount; index++)
                {
                    updatingEntity.TransferInvoiceItems[index].SupplyOrder = index;
                }
            }
            return updatingEntity;
        }

        private LookupFarm GetLookupFarm(Guid farmId)
        {
            return base.InstanceFor<LookupFarmDataProvider>((IObjectDescription<LookupFarmDataProvider>)(object)LookupFarmDataProvider.Description).GetEntity(farmId);
        }

        /// <summary>
        /// Group id of the farm found through the farm lookup provider, or Guid.Empty when that
        /// farm cannot be resolved.
        /// </summary>
        protected Guid GetFarmGroupId(Guid farmId)
        {
            Guid result = Guid.Empty;
            LookupFarm lookupFarm = null;
            lookupFarm = GetLookupFarm(farmId);
            if (lookupFarm != null)
            {
                result = lookupFarm.FarmGroupId;
            }
            return result;
        }
    }
}
