/*
 * Backs a form that deletes supply batch numbers identified by a farm group, a supply and a code.
 * The constructor starts an edit on a new entity and hooks the farm-group and supply lookup
 * initialisers. It then preselects a farm group and subscribes to save and to farm-group changes.
 * Changing the farm group clears the cached supply lookup and the chosen supply, because the
 * supply lookup is filtered by the current farm group. Save does not store the entity. It checks
 * the three fields in order, asks for confirmation, calls the delete service and reports the
 * outcome.
 */
namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows;
    using Lanlavik.Data;
    using Lanlavik.Data.Query;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.SupplyBatchNumber;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.List.SupplyBatchNumber.DeleteSupplyBatchNumber;
    using Lanlavik.PV.Core.Supply;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Lookups;

    /// <summary>
    /// Module du formulaire de suppression des lots d'approvisionnement
    /// </summary>
    public class DeleteSupplyBatchNumberModule : UIItemModule<SupplyBatchNumber, SupplyBatchNumberView>
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public DeleteSupplyBatchNumberModule()
        {
            this.CurrentEntity = new SupplyBatchNumber();
            this.CurrentItem.BeginEdit();
            this.CurrentItem.Code = " ";
            this.CurrentItem.Code = string.Empty;
            // The lookup events are keyed by view property, so these handlers run whenever this
            // view's farm-group or supply lookup initialises.
            LookupFarmGroupModule.LookupEvents[SupplyBatchNumberView.FarmGroupIdProperty].Initialize += this.DeleteSupplyBatchNumberModule_Initialize_FarmGroup;
            LookupSupplyModule.LookupEvents[SupplyBatchNumberView.SupplyIdProperty].Initialize += this.DeleteSupplyBatchNumberModule_Initialize_Supply;
            // Runs after BeginEdit so the preselected farm group lands on the item being edited.
            // It also runs before the Changed handler is attached, so this first assignment does
            // not clear SupplyId.
            this.InitFarmGroups();
            this.Manager.SaveExecuted += this.Manager_SaveExecuted;
            SupplyBatchNumberView.FarmGroupIdProperty.Changed += this.FarmGroupIdProperty_Changed;
        }

        private void FarmGroupIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SupplyBatchNumber, SupplyBatchNumberView, System.Guid> e)
        {
            // Both the provider's data and all its cached queries are invalidated, so the next
            // supply lookup reloads with the new FarmGroupId. A supply picked under the old farm
            // group is cleared.
            this.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).Invalidate();
            this.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).InvalidateAllQueries();
            this.CurrentItem.SupplyId = System.Guid.Empty;
        }

        /// <summary>
        /// Initialisation des exploitations
        /// </summary>
        private void InitFarmGroups()
        {
            LookupFarmGroupFilter filter = new LookupFarmGroupFilter
            {
                LoadingLevel = LoadingLevel.None,
            };
            BusinessResult<System.Collections.Generic.IEnumerable<LookupFarmGroup>> result = this.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntities(filter);
            this.CheckBusinessResult(result);

            // The first farm group is preselected only when the call succeeded, the list is not
            // empty, and the farm-group right is not Creation. Otherwise the field stays empty and
            // the user must choose it.
            if (result.IsSuccess && result.Value.Any() && FarmGroupRightType != RightType.Creation)
            {
                this.CurrentItem.FarmGroupId = result.Value.First().Id;
            }
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            if (this.CurrentItem != null)
            {
                BusinessResult result = new BusinessResult();
                // The checks stop at the first failure: farm group, then supply, then code. Each
                // one adds a single Required error, shows it through CheckBusinessResult and sets
                // Success to false.
                if (this.CurrentItem.FarmGroupId.IsNullOrEmpty())
                {
                    result.AddError<System.Guid>(() => this.CurrentItem.FarmGroupId, BusinessErrorKindsPV.FieldRef.Required, "Core.List.SupplyBatchNumber.DeleteSupplyBatchNumberForm.FarmGroupError");
                    this.CheckBusinessResult(result);
                    e.Success = false;

                    return;
                }
                else if (this.CurrentItem.SupplyId.IsNullOrEmpty())
                {
                    result.AddError<System.Guid>(() => this.CurrentItem.SupplyId, BusinessErrorKindsPV.FieldRef.Required, "Core.List.SupplyBatchNumber.DeleteSupplyBatchNumberForm.SupplyError");
                    this.CheckBusinessResult(result);
                    e.Success = false;

                    return;
                }
                else if (string.IsNullOrEmpty(this.CurrentItem.Code))
                {
                    result.AddError<string>(() => this.CurrentItem.Code, BusinessErrorKindsPV.FieldRef.Required, "Core.List.SupplyBatchNumber.DeleteSupplyBatchNumberForm.CodeError");
                    this.CheckBusinessResult(result);
                    e.Success = false;

                    return;
                }
                else
                {
                    // The code is passed as the message argument; any answer but Yes cancels with
                    // Success false.
                    MessageBoxResult messageResult = DialogBox.ShowMessage("Core.List.SupplyBatchNumber.DeleteSupplyBatchNumberForm.Confirm", MessageBoxButton.YesNo, this.CurrentItem.Code);
                    if (messageResult != MessageBoxResult.Yes)
                    {
                        e.Success = false;

                        return;
                    }

                    var resultDelete = ServiceProviderHelper<IInputSupplyBatchNumberService>.Instance.Delete(this.CurrentItem.FarmGroupId, this.CurrentItem.SupplyId, this.CurrentItem.Code);
                    this.CheckBusinessResult(resultDelete);
                    // The delete counts as done only when the result succeeded and its value is
                    // true. A false value without violations still shows the error message.
                    if (resultDelete.IsSuccess && resultDelete.Value)
                    {
                        DialogBox.ShowInformation("Core.List.SupplyBatchNumber.DeleteSupplyBatchNumberForm.DeleteSuccess", this.CurrentItem.Code);
                    }
                    else
                    {
                        DialogBox.ShowInformation("Core.List.SupplyBatchNumber.DeleteSupplyBatchNumberForm.DeleteError", this.CurrentItem.Code);
                    }
                }
            }
        }

        private void DeleteSupplyBatchNumberModule_Initialize_FarmGroup(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.None;
            // Limits the farm-group lookup to the farm groups in the context's default filter
            // settings.
            e.Params.FarmGroupIds = PVContextManager.DefaultFilterSettings.FarmGroupIds;
        }

        private void DeleteSupplyBatchNumberModule_Initialize_Supply(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            e.Params.DataKinds = DataKinds.Actual;
            e.Params.SupplyCategories = Lanlavik.PV.Common.Supply.SupplyCategories.Default;

            // The supply lookup is limited to the farm group now selected, which is why a
            // farm-group change invalidates its cache.
            e.Params.FarmGroupId = this.CurrentItem.FarmGroupId;

            // When the user types a filter, results are paged and matched against the typed
            // criteria from the first character. When the editable lookup first loads without a
            // filter, it loads at level None without respecting the threshold.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Paging;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.FilterValueMinLength = 1;
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.EditableLookupLoaded)
                {
                    e.Params.LoadingLevel = LoadingLevel.None;
                    e.Params.RespectThreshold = false;
                }
            }
        }

        /// <summary>
        /// Retourne le type de droit associé à la MS de l'entité en cours.
        /// </summary>
        public static RightType FarmGroupRightType
        {
            get
            {
                // Solution customers get None, which lets InitFarmGroups preselect a farm group.
                // Otherwise the right comes from the farm-group display info for function "127".
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Solution)
                {
                    return RightType.None;
                }

                return FunctionManagerClientHelper.GetFarmGroupDisplayInfo(Lanlavik.Windows.Rights.FunctionManager.Instance, "127").FarmGroupRightType;
            }
        }
    }
}
