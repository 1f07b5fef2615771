/*
 * Edits equipment records in a list module: the static constructor registers the module's view
 * properties and commands once, and the instance constructor attaches handlers to view, property
 * and lookup events. The handlers shown keep per-harvest-year repartition percentages consistent
 * and keep maintenance rows in step with the service. CurrentHarvestYearId selects which
 * repartition rows are checked. After a percentage edit, the repartition row and footer are
 * recomputed at once, while maintenance is only flagged through _needComputeMaintenance.
 * Maintenance deletion goes through the maintenance service, then refreshes the list, stock and
 * footer.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Document;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Equipment
{
    public partial class InputEquipmentModule : PVModule<Common.Equipment.Equipment, InputEquipment.EquipmentView>
    {
        #region Fields

        string _equipmentFarmLabel = string.Empty;
        Guid _defaultImageId = Guid.Empty;
        #endregion

        /// <summary>
        /// Runs once for the type, before any instance exists, so the property and command
        /// descriptors here are shared by every module instance; each command pairs an Execute
        /// handler with a CanExecute handler.
        /// </summary>
        static InputEquipmentModule()
        {
            _ratio = decimal.One;
            ModeProperty = new ViewValueProperty<Windows.Data.ListOfEntities<Common.Equipment.Equipment>, InputEquipmentModule, EquipmentMode>("Mode");
            CurrentHarvestYearIdProperty = new ViewValueProperty<InputEquipmentModule, Guid>("CurrentHarvestYearId");
            RepartitionTotalFooterProperty = new ViewValueProperty<InputEquipmentModule, string>("RepartitionTotalFooter");
            RepartitionPercentageFooterProperty = new ViewValueProperty<InputEquipmentModule, string>("RepartitionPercentageFooter");
            TotalMaintenanceOperationProperty = new ViewValueProperty<InputEquipmentModule, string>("TotalMaintenanceOperation");
            MaintenanceFooterCostLabelProperty = new ViewValueProperty<InputEquipmentModule, string>("MaintenanceFooterCostLabel");
            TotalCostProperty = new ViewValueProperty<InputEquipmentModule, string>("TotalCost");
            TotalMaintenanceDurationProperty = new ViewValueProperty<InputEquipmentModule, decimal>("TotalMaintenanceDuration");
            CreateEquipmentMaintenanceCommandProperty = new ViewCommandProperty<InputEquipmentModule>("CreateEquipmentMaintenanceCommand", CreateEquipmentMaintenanceCommandProperty_Execute, CreateEquipmentMaintenanceCommandProperty_CanExecute);
            ComputeEquipmentRepartitionCommandProperty = new ViewCommandProperty<InputEquipmentModule>("ComputeEquipmentRepartitionCommand", ComputeEquipmentRepartitionCommandProperty_Execute, ComputeEquipmentRepartitionCommandProperty_CanExecute);
            PreviousHarvestYearCommandProperty = new ViewCommandProperty<InputEquipmentModule>("PreviousHarvestYearCommand", PreviousHarvestYearCommandProperty_Execute, PreviousHarvestYearCommandProperty_CanExecute);
            NextHarvestYearCommandProperty = new ViewCommandProperty<InputEquipmentModule>("NextHarvestYearCommand", NextHarvestYearCommandProperty_Execute, NextHarvestYearCommandProperty_CanExecute);
            // Update and duplicate share one CanExecute handler, so the two commands are always
            // enabled or disabled together.
            EquipmentMaintenanceUpdateCommandProperty = new ViewCommandProperty<InputEquipmentModule>("EquipmentMaintenanceUpdateCommand", EquipmentMaintenanceUpdateCommandProperty_Execute, EquipmentMaintenanceUpdateOrDuplicateCommandProperty_CanExecute);
            EquipmentMaintenanceDuplicateCommandProperty = new ViewCommandProperty<InputEquipmentModule>("EquipmentMaintenanceDuplicateCommand", EquipmentMaintenanceDuplicateCommandProperty_Execute, EquipmentMaintenanceUpdateOrDuplicateCommandProperty_CanExecute);
            // Subscribing inside the static constructor attaches the capacity-unit lookup handler
            // once per type rather than once per instance, which also requires that handler to be
            // static.
            LookupUnitModule.LookupEvents[InputEquipment.EquipmentView.CapacityUnitIdProperty].Initialize += InputEquipmentModule_InitializeLookupUnit;
        }

        /// <summary>
        /// Passes item save mode and a stable validation scope to the base list module, then
        /// attaches instance handlers; these subscriptions are added each time a module is
        /// constructed.
        /// </summary>
        public InputEquipmentModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
            Manager.SaveExecuted += Manager_SaveExecuted;
            InputEquipment.EquipmentView.EquipmentViewInstance.Initialized += EquipmentViewInstance_Initialized;
            InputEquipment.EquipmentView.EquipmentViewInstance.SetDefaultValues += EquipmentViewInstance_SetDefaultValues;
            InputEquipment.EquipmentView.EquipmentViewInstance.Validating += EquipmentViewInstance_Validating;
            InputEquipment.EquipmentView.EquipmentKindIdProperty.Changing += EquipmentKindIdProperty_Changing;
            InputEquipment.EquipmentView.CapacityProperty.Changed += CapacityProperty_Changed;
            InputEquipment.EquipmentView.IsSelfPropelledProperty.Changed += IsSelfPropelledProperty_Changed;
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
            InputEquipment.EquipmentView.EquipmentMaintenancesProperty.LoadingValueOnVisible += EquipmentMaintenancesProperty_LoadingValueOnVisible;
            InputEquipment.EquipmentView.EquipmentRepartitionsProperty.LoadingValueOnVisible += EquipmentRepartitionsProperty_LoadingValueOnVisible;
            CurrentHarvestYearIdProperty.Changed += CurrentHarvestYearIdProperty_Changed;
            CurrentHarvestYearIdProperty.Changing += CurrentHarvestYearIdProperty_Changing;
            InputEquipment.EquipmentView.EquipmentMaintenancesProperty.PreviewFilter += EquipmentMaintenancesProperty_PreviewFilter;
            InputEquipment.EquipmentView.EquipmentRepartitionsProperty.PreviewFilter += EquipmentRepartitionsProperty_PreviewFilter;
            CurrentItemsProperty.CurrentItemChange += CurrentItemsProperty_CurrentItemChange;
            InputEquipment.EquipmentView.EquipmentMaintenancesProperty.DeleteItems += EquipmentMaintenancesProperty_DeleteItems;
            InputEquipment.EquipmentView.EquipmentMaintenancesProperty.PreviewDeleteItems += EquipmentMaintenancesProperty_PreviewDeleteItems;
            InputEquipment.EquipmentView.EquipmentMaintenancesProperty.DeleteRequestMessage += EquipmentMaintenancesProperty_DeleteRequestMessage;
            InputEquipment.EquipmentRepartitionView.PercentageProperty.Changing += PercentageProperty_Changing;
            InputEquipment.EquipmentRepartitionView.PercentageProperty.Changed += PercentageProperty_Changed;
            LookupFarmGroupModule.LookupEvents[InputEquipment.EquipmentView.FarmGroupIdProperty].Initialize += InputEquipmentModule_InitializeLookupFarmGroup;
            LookupCompanyModule.LookupEvents[InputEquipment.EquipmentView.CompanyIdProperty].Initialize += InputEquipmentModule_InitializeLookupCompanyModule;
            InstanceFor<UINotifier<UnitFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notified += InputEquipmentModule_Notified;
            ShowMaintenanceTabItem = true;
            // The maintenance sub-module is created here, after the event wiring, and is kept in a
            // field for the module's lifetime.
            _equipmentMaintenanceModule = new InputEquipmentMaintenanceModule();
            // The footer cost label is filled from resources only when the right checked under
            // code "143" is not of type none; otherwise it stays an empty string and the label
            // shows nothing.
            MaintenanceFooterCostLabel = !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "143")
                ? ApplicationResources.Instance.GetString("Core.Equipment.InputEquipmentForm.MaintenanceFooterCostLabel")
                : string.Empty;
        }

        /// <summary>
        /// Builds the confirmation text from the maintenance rows about to be deleted by handing
        /// them to EquipmentMaintenanceDeleteManager with a false flag.
        /// </summary>
        private void EquipmentMaintenancesProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<InputEquipment.EquipmentMaintenanceView> e)
        {
            e.Message = new EquipmentMaintenanceDeleteManager(e.DeleteItems).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Runs before the harvest year switches, while CurrentHarvestYearId still holds the year
        /// being left, so the check covers that year's repartitions. It is skipped when there is no
        /// current item or it has no repartitions.
        /// </summary>
        private void CurrentHarvestYearIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Windows.Data.ListOfEntities<Common.Equipment.Equipment>, InputEquipmentModule, Guid> e)
        {
            if (CurrentItems.CurrentItem != null &&
                CurrentItems.CurrentItem.UpdatingEntity.EquipmentRepartitions != null &&
                CurrentItems.CurrentItem.UpdatingEntity.EquipmentRepartitions.Any()
                )
            {
                // ToList yields a List, which implements IList, so the cast never produces null;
                // only rows of the outgoing year are summed.
                CheckTotalRepartition(CurrentItems.CurrentItem.UpdatingEntity.EquipmentRepartitions.
                    Where(i => i.HarvestYearId == CurrentHarvestYearId).ToList() as IList<EquipmentRepartition>, e.BusinessResult);
                if (e.BusinessResult.HasViolations())
                {
                    // The dialog only reports the problem; blocking the switch is done by the next
                    // line.
                    Windows.DialogBox.Error("Core.Equipment.EquipmentRepartition.ErrorSumRepartition", MessageBoxButton.OK);
                }
                // Cancelling exactly when violations exist means a valid total lets the year
                // change go through, while an invalid one keeps the user on the same year until
                // the percentages are corrected.
                e.CancelValue = e.BusinessResult.HasViolations();
            }

        }

        /// <summary>
        /// Recomputes the edited row first and the footer totals second, so the footer sums the
        /// updated row.
        /// </summary>
        private void PercentageProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<EquipmentRepartition, InputEquipment.EquipmentRepartitionView, decimal?> e)
        {
            ComputeRepartition(e.EntityView);
            ComputeRepartitionFooter();
            // Maintenance is not recomputed here; the flag only marks it as out of date so the
            // work can be done later.
            _needComputeMaintenance = true;
        }

        /// <summary>
        /// Deletion is applied through the maintenance service by entity id. An empty selection
        /// does nothing at all: no service call, refresh or edit end.
        /// </summary>
        private void EquipmentMaintenancesProperty_DeleteItems(object sender, DeleteItemsEventArgs<InputEquipment.EquipmentMaintenanceView> e)
        {
            // Keeps the deleted entities so they can still be passed to the stock update after the
            // view rows are gone.
            List<EquipmentMaintenance> _deletedItems = new List<EquipmentMaintenance>(e.DeleteItems.Select(item => item.Entity));
            if (_deletedItems.Count > 0)
            {
                BusinessResult businessResult = new BusinessResult();
                // The service result is merged into a fresh BusinessResult, so the success check
                // below reflects this deletion alone.
                businessResult.Merge(ServiceProviderHelper<IInputEquipmentMaintenanceService>.Instance.Delete(_deletedItems.Select(item => item.Id).ToList()));
                // Refresh and EndEdit run before the success check, so the maintenance list is
                // reloaded and editing ends even when the service reported failures.
                CurrentItems.CurrentItem.EquipmentMaintenances.Refresh();
                EndEdit();
                if (businessResult.IsSuccess)
                {
                    // Stock is updated with null as the first argument and the deleted
                    // maintenances as the second, within this module's object-provider context;
                    // the footer is then recomputed from the refreshed list.
                    Economic.Supply.UpdateStockUIHelper.UpdatedMaintenances(null, _deletedItems, ((IObjectProviderOwner)this).Context);
                    ComputeMaintenanceFooter();
                }
                else
                {
                    // On failure the stock and footer updates are skipped and the service's
                    // violations are raised to the caller instead.
                    ThrowBusinessResult(businessResult);
                }
            }
        }
    }
}
