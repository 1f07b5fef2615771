/*
 * Drives a screen for entering equipment maintenance records: the operation, supplies with batch
 * numbers, farm labor, an equipment supplier and depreciation. The constructor hooks
 * lookup-initialization events, value-change handlers and the save event, and queues footer "add
 * new" notifier subscriptions through the synchronization context. Lookups are narrowed at open
 * time using the current farm group, harvest year and the current maintenance row, and the add
 * buttons are gated by the static right properties. On save, added or modified rows go to the
 * maintenance service; supply ids that were replaced or deleted since the last successful save are
 * collected in a set and passed to the stock update helper. LoadData fills the list and then
 * preloads every lookup cache the loaded rows refer to.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.Equipment.InputEquipment;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.SupplyBatchNumber;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Equipment
{
    public class InputEquipmentMaintenanceModule : PVModule<EquipmentMaintenance, EquipmentMaintenanceView>
    {
        /// <summary>
        /// Built on first access and then reused from the static field, so all module instances
        /// share one description object.
        /// </summary>
        public static ObjectDescription<InputEquipmentMaintenanceModule> Description =>
            _description ?? (_description = new ObjectDescription<InputEquipmentMaintenanceModule>(ObjectScope.InstanceUIModule));

        static ObjectDescription<InputEquipmentMaintenanceModule> _description;

        /// <summary>
        /// Context ids held by the module. The harvest year and equipment seed new rows in
        /// EquipmentMaintenanceViewInstance_SetDefaultValues, and the farm group narrows every
        /// lookup filter and footer "new" dialog below.
        /// </summary>
        public System.Guid CurrentHarvestYearId { get; set; }
        public System.Guid CurrentEquipmentId { get; set; }
        public System.Guid CurrentFarmGroupId { get; set; }

        /// <summary>
        /// Last starting date stored by a successful save, or today's date assigned by the getter;
        /// it stays null until one of those happens.
        /// </summary>
        System.DateTime? _defaultStartingDate;

        public System.DateTime DefaultStartingDate
        {
            get
            {
                // The user's action settings decide the date. With DefaultCurrentDate the value is
                // reset to today on every read. With CurrentUseAndSaveSelectedDate it is set to
                // today only when nothing is stored yet, so a saved date (for example 2 March
                // after saving a row that starts then) keeps being offered to later new rows. Any
                // other setting returns whatever is stored.
                var actionSettings = SettingsManager.GetSettings<ActionSettings>();
                if (actionSettings.ActionUserSettings.DefaultStartingDate == DefaulStartingDate.DefaultCurrentDate || actionSettings.ActionUserSettings.DefaultStartingDate == DefaulStartingDate.CurrentUseAndSaveSelectedDate && !this._defaultStartingDate.HasValue)
                {
                    this._defaultStartingDate = System.DateTime.Today;
                }

                return this._defaultStartingDate.Value;
            }
        }

        public InputEquipmentMaintenanceModule()
            : base()
        {

            // Lookup events are hooked synchronously, while footer notifiers are queued with Post,
            // so those subscriptions take effect only once the posted callback runs rather than
            // inside this constructor.
            InitLookupEvents();
            AsyncOperationManager.SynchronizationContext.Post((o) =>
            {
                AddNotifier();
            }, null
            );

            InitEvents();
        }

        /// <summary>
        /// Supply ids removed from maintenance rows, either replaced in a row or deleted from the
        /// list, since the last successful save. Manager_SaveExecuted hands them to the stock
        /// update and then empties the set.
        /// </summary>
        readonly System.Collections.Generic.HashSet<System.Guid> _oldSupplyIds = new System.Collections.Generic.HashSet<System.Guid>();

        /// <summary>
        /// The DependOn attributes name the paths this value derives from: the current row's
        /// operation and the list position.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.OperationId")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType BatchNumberColumnOverrideRightType
        {
            get
            {
                // The batch number column is editable only when a current row has an operation
                // whose DisplayBatchNumber is exactly 1. No row, an empty operation id, an
                // operation the lookup cannot find, or any other flag value all give None.
                if (CurrentItems.CurrentItem != null)
                {
                    if (!CurrentItems.CurrentItem.OperationId.IsNullOrEmpty())
                    {
                        var operation = InstanceFor<LookupOperationDataProvider>().GetEntity(CurrentItems.CurrentItem.OperationId);

                        if (operation != null)
                        {
                            if (operation.DisplayBatchNumber == 1)
                            {
                                return RightType.Modification;
                            }
                        }
                    }
                }

                return RightType.None;
            }
        }

        /// <summary>
        /// Droit override : saisie des maintenances aux matériels
        /// </summary>
        public static RightType EquipmentMaintenanceContentOverrideRightType
        {
            get
            {
                // Consultation is tested first, so a user holding consultation on code 285 gets
                // Consultation even if modification or creation is also granted. Only without it
                // does modification or creation map to Modification.
                if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "285"))
                {
                    return RightType.Consultation;
                }
                else if (FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "285") || FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "285"))
                {
                    return RightType.Modification;
                }

                return RightType.None;
            }
        }

        public static RightType SupplyTabOverrideRightType
        {
            get
            {
                // Any of consultation, modification or creation on either code 111 or code 112
                // enables the supply tab as Modification. There is no read-only outcome here.
                if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "111") ||
                    FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "111") ||
                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "111") ||
                    FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "112") ||
                    FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "112") ||
                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "112")
                    )
                {
                    return RightType.Modification;
                }

                return RightType.None;
            }
        }

        public static RightType SupplyAddOverrideRightType
        {
            get
            {
                // Adding supplies needs the creation right on code 111 or 112. Notified_Supply
                // reads this value to enable the footer add action.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "111") ||
                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "112"))
                {
                    return RightType.Modification;
                }

                return RightType.None;
            }
        }

        public static RightType FarmLaborTabOverrideRightType
        {
            get
            {
                // Any of the three rights on code 21 makes the farm labor tab editable.
                if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "21") ||
                    FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "21") ||
                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "21")
                    )
                {
                    return RightType.Modification;
                }

                return RightType.None;
            }
        }

        public static RightType FarmLaborAddOverrideRightType
        {
            get
            {
                // Only creation on code 21 allows adding farm labor. Notified_FarmLabor uses this
                // for its Display level.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "21"))
                {
                    return RightType.Modification;
                }

                return RightType.None;
            }
        }

        public static RightType SupplierTabOverrideRightType
        {
            get
            {
                // Any right on code 22 or 23 opens the supplier tab, while
                // SupplierAddOverrideRightType below checks only creation on code 23.
                if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "22") ||
                    FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "22") ||
                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "22") ||
                    FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "23") ||
                    FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "23") ||
                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "23")
                    )
                {
                    return RightType.Modification;
                }

                return RightType.None;
            }
        }

        public static RightType SupplierAddOverrideRightType
        {
            get
            {
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "23"))
                {
                    return RightType.Modification;
                }

                return RightType.None;
            }
        }

        public static RightType OperationAddOverrideRightType
        {
            get
            {
                // Creation on code 33 allows adding operations from the operation footer.
                // Initialize_Operation also checks this code for referential access.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "33"))
                {
                    return RightType.Modification;
                }

                return RightType.None;
            }
        }

        public static string CurrencySymbol
        {
            // Main currency symbol of the solution, read on every access.
            get { return FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol; }
        }

        void AddNotifier()
        {
            // Each footer notifier is resolved by its description and wired to the handler that
            // presets, rights-checks and selects a newly created supplier, operation, supply or
            // farm labor.
            this.InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += Notified_Supplier;
            this.InstanceFor<UINotifier<OperationFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.OperationFooterNotifierDescription).Notified += Notified_Operation;
            this.InstanceFor<UINotifier<SupplyFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.SupplyFooterNotifierDescription).Notified += Notified_Supply;
            this.InstanceFor<UINotifier<FarmLaborFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.FarmLaborFooterNotifierDescription).Notified += Notified_FarmLabor;
        }

        private void InitLookupEvents()
        {
            // LookupEvents is reached through the generic type, so it is a static registry keyed
            // by property descriptor. Each lookup column (operation, supply, batch numbers, farm
            // labor, supplier) gets its filter-building handler.
            UILookupModuleBase<LookupOperationModule, LookupOperation, LookupOperationView, System.Guid, LookupOperationFilter, EntityViewBase<LookupOperationFilter>>.LookupEvents[(InputPropertyDescriptor)EquipmentMaintenanceView.OperationIdProperty].Initialize += new System.EventHandler<InitializeLookupModuleEventArgs<LookupOperationFilter>>(Initialize_Operation);
            UILookupModuleBase<LookupSupplyModule, LookupSupply, LookupSupplyView, System.Guid, LookupSupplyFilter, LookupSupplyFilterView>.LookupEvents[(InputPropertyDescriptor)EquipmentMaintenanceSupplyView.SupplyIdProperty].Initialize += new System.EventHandler<InitializeLookupModuleEventArgs<LookupSupplyFilter>>(Initialize_Supply);
            UILookupModuleBase<LookupSupplyBatchNumberModule, LookupSupplyBatchNumber, EntityViewBase<LookupSupplyBatchNumber>, System.Guid, LookupSupplyBatchNumberFilter, EntityViewBase<LookupSupplyBatchNumberFilter>>.LookupEvents[(InputPropertyDescriptor)EquipmentMaintenanceSupplyView.SupplyBatchNumberIdsProperty].Initialize += new System.EventHandler<InitializeLookupModuleEventArgs<LookupSupplyBatchNumberFilter>>(Initialize_SupplyBatchNumber);
            UILookupModuleBase<LookupThirdModule, LookupThird, LookupThirdView, System.Guid, LookupThirdFilter, LookupThirdFilterView>.LookupEvents[(InputPropertyDescriptor)EquipmentMaintenanceFarmLaborView.FarmLaborIdProperty].Initialize += new System.EventHandler<InitializeLookupModuleEventArgs<LookupThirdFilter>>(Initialize_FarmLabor);
            UILookupModuleBase<LookupExternalThirdModule, LookupExternalThird, EntityViewBase<LookupExternalThird>, System.Guid, LookupExternalThirdFilter, EntityViewBase<LookupExternalThirdFilter>>.LookupEvents[(InputPropertyDescriptor)EquipmentMaintenanceSupplierView.SupplierIdProperty].Initialize += new System.EventHandler<InitializeLookupModuleEventArgs<LookupExternalThirdFilter>>(Initialize_Supplier);
        }

        private void InitEvents()
        {
            // Save persistence, default values for new rows, and the reactions to duration,
            // supply, supply deletion, supplier and operation changes are all event-driven from
            // here.
            Manager.SaveExecuted += new System.EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
            EquipmentMaintenanceView.EquipmentMaintenanceViewInstance.SetDefaultValues += this.EquipmentMaintenanceViewInstance_SetDefaultValues;
            (EquipmentMaintenanceView.DurationProperty as UpdatablePropertyDescriptor<EquipmentMaintenance, EquipmentMaintenanceView, int?>).Changed += new System.EventHandler<UpdatablePropertyChangedEventArgs<EquipmentMaintenance, EquipmentMaintenanceView, int?>>(this.DurationProperty_Changed);
            (EquipmentMaintenanceSupplyView.SupplyIdProperty as UpdatablePropertyDescriptor<EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Guid>).Changed += new System.EventHandler<UpdatablePropertyChangedEventArgs<EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Guid>>(this.SupplyIdProperty_Changed);
            (EquipmentMaintenanceView.SuppliesProperty as ListPropertyDescriptor<EquipmentMaintenance, EquipmentMaintenanceView, EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, ListView<EquipmentMaintenanceSupplyView>>).DeleteItems += new System.EventHandler<DeleteItemsEventArgs<EquipmentMaintenanceSupplyView>>(this.SuppliesProperty_DeleteItems);
            (EquipmentMaintenanceSupplierView.SupplierIdProperty as UpdatablePropertyDescriptor<EquipmentMaintenanceSupplier, EquipmentMaintenanceSupplierView, System.Guid?>).Changed += new System.EventHandler<UpdatablePropertyChangedEventArgs<EquipmentMaintenanceSupplier, EquipmentMaintenanceSupplierView, System.Guid?>>(this.SupplierIdProperty_Changed);
            (EquipmentMaintenanceView.OperationIdProperty as UpdatablePropertyDescriptor<EquipmentMaintenance, EquipmentMaintenanceView, System.Guid>).Changing += new System.EventHandler<UpdatablePropertyChangingEventArgs<EquipmentMaintenance, EquipmentMaintenanceView, System.Guid>>(this.OperationIdProperty_Changing);
        }

        void OperationIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<EquipmentMaintenance, EquipmentMaintenanceView, System.Guid> e)
        {
            // Runs before the operation id changes and can veto it. Nothing happens unless the
            // operation for e.CurrentValue is depreciable and the row already holds depreciation
            // lines.
            var newOperation = InstanceFor<LookupOperationDataProvider>().GetEntity(e.CurrentValue);

            if (newOperation == null || !newOperation.IsDepreciable)
            {
                return;
            }

            if (e.EntityView.Depreciation.IsEmpty)
            {
                return;
            }

            // If the operation for e.ProposedValue is also depreciable, the depreciation lines
            // still apply and are kept without asking.
            var oldOperation = InstanceFor<LookupOperationDataProvider>().GetEntity(e.ProposedValue);
            if (oldOperation != null && oldOperation.IsDepreciable)
            {
                return;
            }

            // Cancel in the confirmation dialog sets CancelValue, which keeps the old operation
            // and the depreciation. Any other answer lets the change go ahead and drops all
            // depreciation lines.
            if (DialogBox.Confirm("Core.Equipment.EquipmentMaintenance.LoosingDepreciation") == MessageBoxResult.Cancel)
            {
                e.CancelValue = true;
                return;
            }

            e.EntityView.Depreciation.Clear();
        }

        private void SupplierIdProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<EquipmentMaintenanceSupplier, EquipmentMaintenanceSupplierView, System.Guid?> e)
        {
            // Only clearing the supplier (null or empty id) resets its cost. Picking another
            // supplier keeps the cost already entered.
            if (!e.CurrentValue.IsNullOrEmpty())
            {
                return;
            }

            e.EntityView.Cost = null;
        }

        private void DurationProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<EquipmentMaintenance, EquipmentMaintenanceView, int?> e)
        {
            // Duration is copied down to the farm labor lines only while none of them has a
            // duration of its own. Example: lines with null and 0 both receive the new value 90;
            // if one line already holds 30, no line changes.
            if (CurrentItems.CurrentItem.FarmLabors == null || !CurrentItems.CurrentItem.FarmLabors.Any())
            {
                return;
            }

            if (CurrentItems.CurrentItem.FarmLabors.Any(item => item.Duration != null && item.Duration != 0))
            {
                return;
            }

            foreach (var flabor in CurrentItems.CurrentItem.FarmLabors)
            {
                // Each line is wrapped in BeginEdit/EndEdit so that the assignment is committed as
                // an edit of that line.
                flabor.BeginEdit();
                flabor.Duration = e.CurrentValue;
                flabor.EndEdit();
            }
        }

        void EquipmentMaintenanceViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<EquipmentMaintenance, EquipmentMaintenanceView> e)
        {
            // New rows are seeded with the module's current equipment and harvest year and with
            // DefaultStartingDate. Rule failures are reported through CheckBusinessResult.
            BusinessResult r = EquipmentMaintenanceRule.InitDefaultValues(e.NewEntity, CurrentEquipmentId, CurrentHarvestYearId, DefaultStartingDate);
            CheckBusinessResult(r);
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Only the current row is persisted. Added and modified states are checked one after
            // another, and a failed business result on either call marks the whole save as
            // unsuccessful.
            if (CurrentItems != null && CurrentItems.CurrentItem != null)
            {
                BusinessResult result;

                if (CurrentItems.CurrentItem.IsAdded)
                {
                    // The service receives UpdatingEntity, while the stock helper is given Entity
                    // after the result check succeeds.
                    result = ServiceProviderHelper<IInputEquipmentMaintenanceService>.Instance.Add(new System.Collections.Generic.List<EquipmentMaintenance> { CurrentItems.CurrentItem.UpdatingEntity });
                    if (!CurrentItems.CurrentItem.CheckBusinessResult(result))
                    {
                        e.Success = false;
                    }
                    else
                    {
                        UpdateStockUIHelper.AddedMaintenances(new List<EquipmentMaintenance>() { CurrentItems.CurrentItem.Entity }, this.Context);
                        // Remembering the saved starting date feeds DefaultStartingDate when the
                        // user setting keeps the last selected date.
                        _defaultStartingDate = CurrentItems.CurrentItem.StartingDate;
                    }
                }

                if (CurrentItems.CurrentItem.IsModified)
                {
                    result = ServiceProviderHelper<IInputEquipmentMaintenanceService>.Instance.Update(new System.Collections.Generic.List<EquipmentMaintenance> { CurrentItems.CurrentItem.UpdatingEntity });
                    if (!CurrentItems.CurrentItem.CheckBusinessResult(result))
                    {
                        e.Success = false;
                    }
                    else
                    {
                        // Updates also pass the replaced and deleted supply ids, so stock can be
                        // adjusted for supplies that no longer appear on the row.
                        UpdateStockUIHelper.UpdatedMaintenances(_oldSupplyIds, new List<EquipmentMaintenance>() { CurrentItems.CurrentItem.Entity }, this.Context);
                        _defaultStartingDate = CurrentItems.CurrentItem.StartingDate;
                    }
                }
            }

            // The set is emptied after a successful save, so each save sees the supplies changed
            // since the last successful one.
            if (e.Success)
            {
                _oldSupplyIds.Clear();
            }
        }

        private void Initialize_Supplier(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            // Only equipment suppliers of the current farm group are offered. The company comes
            // from the farm group when the lookup finds it; otherwise CompanyId is left as the
            // filter had it.
            e.Params.ThirdKinds = ThirdKinds.EquipmentSupplier;
            e.Params.FarmGroupId = CurrentFarmGroupId;
            e.Params.LoadingLevel = LoadingLevel.WithNoChildren;

            var farmGroup = InstanceFor<LookupFarmGroupDataProvider>().GetEntity(CurrentFarmGroupId);
            if (farmGroup != null)
            {
                e.Params.CompanyId = farmGroup.CompanyId;
            }

            // When the user is typing, the typed criteria become the filter text and full child
            // data is loaded. Otherwise the lighter no-children level set above stays.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.WithAllChildren;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
        }

        private void Initialize_FarmLabor(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<LookupThirdFilter> e)
        {
            // Restricts the lookup to farm labor of the current farm group, with farmer mode off.
            e.Params.ThirdCategories = ThirdCategories.FarmLabor;
            e.Params.FarmerMode = false;
            e.Params.FarmGroupId = CurrentFarmGroupId;

            if (CurrentItems.CurrentItem != null)
            {
                var currentEntityView = CurrentItems.CurrentItem;
                if (!currentEntityView.FarmLabors.IsEmpty)
                {
                    // Farm labor ids already used on this maintenance are passed as
                    // AffectedThirds, and the row being edited is passed as CurrentThirdId, so the
                    // lookup knows which entries are taken and which one belongs to the current
                    // line.
                    var affectedFarmLabors = currentEntityView.FarmLabors.Where(item => item.FarmLaborId != null).Select(item => item.FarmLaborId).ToList();
                    e.Params.AffectedThirds = affectedFarmLabors;
                    if (currentEntityView.FarmLabors.CurrentItem != null)
                    {
                        e.Params.CurrentThirdId = currentEntityView.FarmLabors.CurrentItem.FarmLaborId;
                    }
                }
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.WithAllChildren;
                e.Params.FilterValue = (e.FilterParams.Criteria).ToString();
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.CurrentItemChanged)
            {
                e.Params.LoadingLevel = LoadingLevel.WithNoChildren;
            }
        }

        private void Initialize_SupplyBatchNumber(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<LookupSupplyBatchNumberFilter> e)
        {
            // Only user data is offered. Typed searches start from a single character and load
            // full children, while a change of current item loads without children.
            e.Params.DataKinds = DataKinds.User;
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.WithAllChildren;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.FilterValueMinLength = 1;
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.CurrentItemChanged)
            {
                e.Params.LoadingLevel = LoadingLevel.WithNoChildren;
            }

            System.Guid supplyId;

            // The sender is the supply row when the lookup is raised from a row. Otherwise the
            // current supply row of the current maintenance is used, so batch numbers are always
            // scoped to one supply when its id is set.
            if (sender is EquipmentMaintenanceSupplyView)
            {
                supplyId = (sender as EquipmentMaintenanceSupplyView).SupplyId;
            }
            else
            {
                supplyId = CurrentItems.CurrentItem.Supplies.CurrentItem.SupplyId;
            }

            if (!supplyId.IsNullOrEmpty())
            {
                e.Params.SupplyId = supplyId;
            }

            e.Params.FarmGroupId = CurrentFarmGroupId;
            // Batch numbers already chosen on the current supply row are copied into a new set and
            // preselected. A missing row or a null id list leaves SelectedKeys untouched.
            if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.Supplies != null && CurrentItems.CurrentItem.Supplies.CurrentItem != null && CurrentItems.CurrentItem.Supplies.CurrentItem.SupplyBatchNumberIds != null)
            {
                e.Params.SelectedKeys = new System.Collections.Generic.HashSet<System.Guid>(CurrentItems.CurrentItem.Supplies.CurrentItem.SupplyBatchNumberIds);
            }
        }

        private void Initialize_Supply(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            // The operation cache is cleared and then only the current row's operation is
            // reloaded, at a level that includes its supply kinds. The supply filter below is
            // derived from those kinds.
            InstanceFor<LookupOperationDataProvider>().Clear();
            var lookupOperationFilter = new LookupOperationFilter
            {
                IdsToLoad = new System.Collections.Generic.HashSet<System.Guid>() { CurrentItems.CurrentItem.OperationId },
                DataKinds = DataKinds.User, //avec les operations creees par l'utilisateur
                LoadingLevel = LoadingLevel.WithChildren,
                OperationInfoLevels = OperationInfoLevels.LightPriceAndOperationSupplies //on charge la liste des supports et le type de matiere 1 et 2 pour filtrage
            };

            var result = InstanceFor<LookupOperationDataProvider>().GetEntities(lookupOperationFilter);
            CheckBusinessResult(result);
            if (result != null)
            {
                // Starts from no kinds and ORs in one flag per supply kind of the returned
                // operation, each parsed from the kind's id text. Two kinds A and B give A | B. An
                // operation with no supply kinds instead forces consumable fuel kinds 1 and 2.
                e.Params.SupplyKinds = SupplyKinds.None;
                foreach (var operation in result.Value)
                {
                    if (operation.OperationSupplyKinds.Any())
                    {
                        foreach (var kind in operation.OperationSupplyKinds)
                        {
                            e.Params.SupplyKinds |= kind.Id.ToString().EnumValueOf<SupplyKinds>();
                        }
                    }
                    else //Si aucun support de dmd dans l operation
                    {
                        e.Params.SupplyCategories = SupplyCategories.Consumable;
                        e.Params.SupplyKinds = SupplyKinds.Fuel1 | SupplyKinds.Fuel2; //on filtre sur les consommables type Carb
                    }
                }
            }
            else // (BUG #39259) Si l utilisateur n a pas defini d operation tracteur, on autorise les types de fournitures carburant travaux et essence
            {
                // A null result falls back to the same consumable fuel filter as an operation
                // without supply kinds.
                e.Params.SupplyCategories = SupplyCategories.Consumable;
                e.Params.SupplyKinds = SupplyKinds.Fuel1 | SupplyKinds.Fuel2; //on filtre sur les consommables type Carb
            }

            e.Params.FarmGroupId = CurrentFarmGroupId;
            e.Params.DataKinds = DataKinds.User;
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.Supplies.IsNotNullOrEmpty())
            {
                // Supplies already on the maintenance go to AffectedSupplyIds, and only the
                // current supply row's id is preselected. SelectedKeys is reset to an empty set
                // first, so an empty current row leaves nothing selected.
                var supplyIds = CurrentItems.CurrentItem.Supplies.Where(item => item.SupplyId != null).Select(item => item.SupplyId).ToList();

                if (supplyIds.IsNotNullOrEmpty())
                {
                    e.Params.AffectedSupplyIds = supplyIds;
                }

                e.Params.SelectedKeys = new HashSet<System.Guid>();

                if (CurrentItems.CurrentItem.Supplies.CurrentItem != null && !CurrentItems.CurrentItem.Supplies.CurrentItem.SupplyId.IsNullOrEmpty())
                {
                    e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.Supplies.CurrentItem.SupplyId);
                }
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.WithAllChildren;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                // While typing, referential supplies are offered, and may be turned into user
                // data, only with the creation or add-from-referential right on code 111 or 112.
                // Typed searches need at least two characters and match anywhere in the text.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "111") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "111") ||
                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "112") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "112")
                    )
                {
                    e.Params.DataKinds = DataKinds.Referential | DataKinds.User;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
                else
                {
                    e.Params.DataKinds = DataKinds.User;
                    e.Params.CanCreateUserDataFromReferential = false;
                }

                e.Params.FilterValueMinLength = 2;
                e.Params.FilterContains = true;
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.CurrentItemChanged)
            {
                e.Params.LoadingLevel = LoadingLevel.WithNoChildren;
            }
        }

        private void Initialize_Operation(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<LookupOperationFilter> e)
        {
            // Only ground-support operations are listed, with price and threshold information.
            e.Params.SupportKindId = (int)SupportKinds.Ground;
            e.Params.OperationInfoLevels = OperationInfoLevels.LightPriceAndOperationThreshsolds;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.WithAllChildren;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                // While typing, referential operations are offered and can be copied into user
                // data only with the creation or add-from-referential right on code 33. Otherwise
                // the search is limited to user operations.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "33") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "33"))
                {
                    e.Params.DataKinds = DataKinds.Referential | DataKinds.User;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
                else
                {
                    e.Params.DataKinds = DataKinds.User;
                    e.Params.CanCreateUserDataFromReferential = false;
                }
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.CurrentItemChanged)
            {
                e.Params.LoadingLevel = LoadingLevel.WithNoChildren;
                e.Params.DataKinds = DataKinds.User;
            }

            // The current row's operation is preselected unless it is Guid.Empty.
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.OperationId != System.Guid.Empty)
            {
                e.Params.SelectedKeys = new System.Collections.Generic.HashSet<System.Guid>() { CurrentItems.CurrentItem.OperationId };
            }
        }

        private void Notified_Supplier(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            // The footer notifier has four levels here. Display decides whether the add action is
            // enabled, New presets and locks the creation form, AfterNew selects the created
            // entity, and None is ignored.
            if (e == null)
            {
                return;
            }

            if (e.NotifierLevel == FooterNotifierLevel.None)
            {
                return;
            }

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.Display:
                    e.CanExecute = SupplierAddOverrideRightType == RightType.Modification;
                    break;
                case FooterNotifierLevel.New:
                    // A supplier created from this screen is forced into the current farm group
                    // with the equipment-supplier kind, and both choices are locked.
                    e.FarmGroupId = CurrentFarmGroupId;
                    e.LockFarmGroup = true;
                    e.ThirdKind.IsEquipmentSupplier = true;
                    e.LockEquipementSupplierKind = true;
                    break;
                case FooterNotifierLevel.AfterNew:
                    // On vérifie que le nouveau fournisseur matériel a bien été ajouté
                    var filter = new LookupExternalThirdFilter
                    {
                        IdsToLoad = new HashSet<System.Guid> { e.AddedEntityId },
                        LoadingLevel = LoadingLevel.WithChildren,
                        ThirdKinds = ThirdKinds.EquipmentSupplier
                    };
                    // The new id is loaded into the supplier lookup cache with the
                    // equipment-supplier filter. Only on success is it placed into the current
                    // row's supplier, which is opened for editing first.
                    this.InstanceFor<LookupExternalThirdDataProvider>().GetEntities(filter, out BusinessResult result);
                    CheckBusinessResult(result);
                    if (result.IsSuccess) //Nous selectionnons le nouveau fournisseur matériel dans la liste
                    {
                        CurrentItems.CurrentItem.Supplier.BeginEdit();
                        CurrentItems.CurrentItem.Supplier.SupplierId = e.AddedEntityId;
                    }

                    break;
                default:
                    break;
            }
        }

        private void Notified_FarmLabor(object sender, FarmLaborFooterNotifierEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.NotifierLevel == FooterNotifierLevel.None)
            {
                return;
            }

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.Display:
                    e.CanExecute = FarmLaborAddOverrideRightType == RightType.Modification;
                    break;
                case FooterNotifierLevel.New:
                    // New farm labor is locked to the current farm group, but its labor kinds stay
                    // editable.
                    e.FarmGroupId = CurrentFarmGroupId;
                    e.LockFarmGroup = true;
                    e.LockFarmLaborKinds = false;
                    break;
                case FooterNotifierLevel.AfterNew:
                    // On vérifie que la nouvelle main d'oeuvre a bien été ajouté
                    var filter = new LookupThirdFilter
                    {
                        IdsToLoad = new HashSet<System.Guid> { e.AddedEntityId },
                        LoadingLevel = LoadingLevel.WithChildren,
                        ThirdCategories = ThirdCategories.FarmLabor
                    };
                    // The created farm labor is loaded into the lookup cache, and on success it is
                    // assigned to the current farm labor line.
                    this.InstanceFor<LookupThirdDataProvider>().GetEntities(filter, out BusinessResult result);
                    CheckBusinessResult(result);
                    if (result.IsSuccess) //Nous selectionnons le nouveau prestataire dans la liste
                    {
                        CurrentItems.CurrentItem.FarmLabors.CurrentItem.BeginEdit();
                        CurrentItems.CurrentItem.FarmLabors.CurrentItem.FarmLaborId = e.AddedEntityId;
                    }

                    break;
                default:
                    break;
            }
        }

        private void Notified_Supply(object sender, SupplyFooterNotifierEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.NotifierLevel == FooterNotifierLevel.None)
            {
                return;
            }

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.Display:
                    e.CanExecute = SupplyAddOverrideRightType == RightType.Modification;
                    break;
                case FooterNotifierLevel.New:
                    // Unlike the other notifiers, New sets CanExecute as well. The new-supply form
                    // is defaulted to the current harvest year and farm group and restricted to
                    // consumable fuel kinds 1 and 2.
                    e.CanExecute = true;
                    e.DefaultFilter = new DefaultFilterSettings()
                    {
                        HarvestYearId = CurrentHarvestYearId,
                        FarmGroupIds = new List<System.Guid> { CurrentFarmGroupId }
                    };
                    e.CurrentFarmGroupId = CurrentFarmGroupId;
                    e.SupplyCategories = SupplyCategories.Consumable;
                    e.SupplyKinds = SupplyKinds.Fuel1 | SupplyKinds.Fuel2; //on filtre sur les consommables type Carb
                    break;
                case FooterNotifierLevel.AfterNew:
                    var filter = new LookupSupplyFilter
                    {
                        IdsToLoad = new HashSet<System.Guid> { e.AddedEntityId },
                        LoadingLevel = LoadingLevel.WithChildren,
                        DataKinds = DataKinds.User,
                        SupplyKinds = SupplyKinds.Fuel1 | SupplyKinds.Fuel2, //on filtre sur les consommables type Carb
                        SupplyCategories = SupplyCategories.Consumable
                    };
                    // The reload uses the same consumable fuel filter, so the new supply is
                    // selected on the current supply line only when it matches that filter and the
                    // load succeeds.
                    this.InstanceFor<LookupSupplyDataProvider>().GetEntities(filter, out BusinessResult result);
                    CheckBusinessResult(result);
                    if (result.IsSuccess) //Nous selectionnons le nouveau support fourniture dans la liste
                    {
                        CurrentItems.CurrentItem.Supplies.CurrentItem.BeginEdit();
                        CurrentItems.CurrentItem.Supplies.CurrentItem.SupplyId = e.AddedEntityId;
                    }

                    break;
                default:
                    break;
            }
        }

        private void Notified_Operation(object sender, OperationFooterNotifierEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.NotifierLevel == FooterNotifierLevel.None)
            {
                return;
            }

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.Display:
                    e.CanExecute = OperationAddOverrideRightType == RightType.Modification;
                    break;
                case FooterNotifierLevel.New:
                    // New operations are created with ground support, matching the operation
                    // lookup filter.
                    e.SupportKinds = SupportKinds.Ground;
                    break;
                case FooterNotifierLevel.AfterNew:
                    // On vérifie que la nouvelle opération a bien été ajouté
                    var filter = new LookupOperationFilter
                    {
                        IdsToLoad = new HashSet<System.Guid> { e.AddedEntityId },
                        LoadingLevel = LoadingLevel.WithChildren,
                        DataKinds = DataKinds.User
                    };
                    // The new operation is cached as user data, and on success it becomes the
                    // current row's operation. That assignment passes through
                    // OperationIdProperty_Changing like any other change.
                    this.InstanceFor<LookupOperationDataProvider>().GetEntities(filter, out BusinessResult result);
                    CheckBusinessResult(result);
                    if (result.IsSuccess) //Nous selectionnons la nouvelle opération dans la liste
                    {
                        CurrentItems.CurrentItem.BeginEdit();
                        CurrentItems.CurrentItem.OperationId = e.AddedEntityId;
                    }

                    break;
                default:
                    break;
            }
        }

        internal void LoadData(EquipmentMaintenanceFilter filter)
        {
            // A failed load is reported by CheckBusinessResult before the list is cleared and
            // refilled from result.Value. The lookups are then preloaded for the loaded rows.
            BusinessResult<List<EquipmentMaintenance>> result = ServiceProviderHelper<IInputEquipmentMaintenanceService>.Instance.Load(filter);
            CheckBusinessResult(result);

            CurrentItems.Clear();
            CurrentItems.LoadEntities(result.Value);
            InitializeLookups(result.Value);
        }

        public void InitializeLookups(List<EquipmentMaintenance> maintenances)
        {
            // Each referenced id kind is collected into a HashSet, so an id shared by many rows is
            // requested once. Rows without a supplier and supplies without batch number lists are
            // skipped.
            InitializeOperationLookups(new HashSet<System.Guid>(maintenances.Select(m => m.OperationId)));

            InitializeSupplyLookups(new HashSet<System.Guid>(maintenances.SelectMany(m => m.Supplies.Select(s => s.SupplyId))));

            InitializeSupplyBatchNumberLookups(new HashSet<System.Guid>(maintenances.SelectMany(m => m.Supplies).Where(s => s.SupplyBatchNumberIds != null).SelectMany(s => s.SupplyBatchNumberIds)));

            InitializeFarmLaborLookups(new HashSet<System.Guid>(maintenances.SelectMany(m => m.FarmLabors.Select(s => s.FarmLaborId))));

            InitializeSupplierLookups(new HashSet<System.Guid>(maintenances.Where(item => item.Supplier != null && item.Supplier.SupplierId != null).Select(m => (System.Guid)m.Supplier.SupplierId)));
        }

        void InitializeOperationLookups(HashSet<System.Guid> operationIds)
        {
            // An empty id set skips the service call. Loading with RespectThreshold off brings
            // every referenced operation into the provider cache, so loaded rows can display their
            // operation.
            if (operationIds.Count == 0)
            {
                return;
            }

            var filter = new LookupOperationFilter()
            {
                IdsToLoad = operationIds,
                LoadingLevel = LoadingLevel.WithChildren,
                DataKinds = DataKinds.User,
                RespectThreshold = false,
            };

            InstanceFor<LookupOperationDataProvider>().GetEntities(filter, out BusinessResult result);

            CheckBusinessResult(result);
        }

        void InitializeSupplyLookups(HashSet<System.Guid> supplyIds)
        {
            // Same preload for supplies, limited to consumable fuel kinds 1 and 2 and user data,
            // matching the filter the supply lookup uses.
            if (supplyIds.Count == 0)
            {
                return;
            }

            var filter = new LookupSupplyFilter()
            {
                IdsToLoad = supplyIds,
                LoadingLevel = LoadingLevel.WithChildren,
                DataKinds = DataKinds.User,
                SupplyKinds = SupplyKinds.Fuel1 | SupplyKinds.Fuel2, //on filtre sur les consommables type Carb
                SupplyCategories = SupplyCategories.Consumable,
                RespectThreshold = false,
            };

            InstanceFor<LookupSupplyDataProvider>().GetEntities(filter, out BusinessResult result);

            CheckBusinessResult(result);
        }

        void InitializeSupplyBatchNumberLookups(HashSet<System.Guid> supplyBatchNumerberIds)
        {
            // Preloads every batch number referenced by the loaded supply lines, with the
            // threshold ignored.
            if (supplyBatchNumerberIds.Count == 0)
            {
                return;
            }

            var filter = new LookupSupplyBatchNumberFilter()
            {
                IdsToLoad = supplyBatchNumerberIds,
                LoadingLevel = LoadingLevel.WithChildren,
                RespectThreshold = false,
            };

            InstanceFor<LookupSupplyBatchNumberDataProvider>().GetEntities(filter, out BusinessResult result);

            CheckBusinessResult(result);
        }

        void InitializeFarmLaborLookups(HashSet<System.Guid> farmLaborIds)
        {
            // Preloads the farm labor referenced by the loaded rows.
            if (farmLaborIds.Count == 0)
            {
                return;
            }

            var filter = new LookupThirdFilter()
            {
                IdsToLoad = farmLaborIds,
                LoadingLevel = LoadingLevel.WithChildren,
                ThirdCategories = ThirdCategories.FarmLabor,
                RespectThreshold = false,
            };

            InstanceFor<LookupThirdDataProvider>().GetEntities(filter, out BusinessResult result);

            CheckBusinessResult(result);
        }

        void InitializeSupplierLookups(HashSet<System.Guid> supplierIds)
        {
            // Preloads the equipment suppliers referenced by the loaded rows.
            if (supplierIds.Count == 0)
            {
                return;
            }

            var filter = new LookupExternalThirdFilter()
            {
                IdsToLoad = supplierIds,
                LoadingLevel = LoadingLevel.WithChildren,
                ThirdKinds = ThirdKinds.EquipmentSupplier,
                RespectThreshold = false,
            };

            InstanceFor<LookupExternalThirdDataProvider>().GetEntities(filter, out BusinessResult result);

            CheckBusinessResult(result);
        }

        void SuppliesProperty_DeleteItems(object sender, DeleteItemsEventArgs<EquipmentMaintenanceSupplyView> e)
        {
            // Deleted supply lines add their supply ids to the pending set. UnionWith ignores ids
            // that are already present, so a supply removed twice is recorded once.
            IEnumerable<System.Guid> deleteItemIds = e.DeleteItems.Select(item => item.SupplyId);
            _oldSupplyIds.UnionWith(deleteItemIds);
        }

        void SupplyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<EquipmentMaintenanceSupply, EquipmentMaintenanceSupplyView, System.Guid> e)
        {
            // An empty old value means a supply is being picked for the first time, so there is
            // nothing to record or reset.
            if (e.OldValue == System.Guid.Empty)
            {
                return;
            }

            // The replaced supply is recorded for the stock update, and the quantity and batch
            // numbers entered for it are cleared because they belonged to the previous supply.
            _oldSupplyIds.Add(e.OldValue);

            e.EntityView.Quantity = null;
            e.EntityView.SupplyBatchNumberIds = null;
        }
    }
}
