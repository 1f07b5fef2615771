/*
 * Fills the parameter objects of the action form's lookups (equipment, third parties, burying
 * delay and mode, supply targets, supply batch numbers, service provider) from the action being
 * edited, and validates a change of the action's operation. Each initialize handler gets the
 * lookup's event args, picks a loading level from whether typed text or a selection change
 * triggered it, and copies ids from CurrentItems.CurrentItem so the lookup can preselect, exclude
 * or scope its entries. OperationIdPropertyChanging loads the current and proposed operations and
 * runs two checks. Both checks add their violations to the event's BusinessResult rather than
 * throwing.
 */
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.List;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    ///     Contient l'ensemble des
    ///     <see cref="InputAction">actions engrais, employés, matériels et mains d'oeuvre</see>
    /// </summary>
    public partial class InputActionModule : Lanlavik.PV.Core.UIEntityForm.PVModule<Lanlavik.PV.Common.Action.Action, Lanlavik.PV.Core.Action.InputAction.ActionView>, ICropProvider
    {
        #region Event handlers

        /// <summary>
        /// Sets up the equipment lookup. The company-name override right is Tous unless the user's
        /// right on function "29" is of type none, in which case it is Aucun.
        /// </summary>
        private void InitializeLookupEquipment(object sender,
                                               Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Lanlavik.PV.Common.Equipment.LookupEquipmentFilter> e)
        {
            if (!FunctionManagerClientHelper.IsRightTypeNone(Lanlavik.Windows.Rights.FunctionManager.Instance,
                                                             "29"))
            {
                e.Params.CompanyNameOverrideRightType = Lanlavik.Rights.RightType.Tous;
            }
            else
            {
                e.Params.CompanyNameOverrideRightType = Lanlavik.Rights.RightType.Aucun;
            }

            if (CurrentItems.CurrentItem != null)
            {
                // Restricts the equipment list to the farm group of the action being edited.
                e.Params.FarmGroupIds = new System.Collections.Generic.List<Guid> { CurrentItems.CurrentItem.ActionDescription.FarmGroupId };
            }

            // Typed text in the launcher becomes the filter value at LauncherWithTextBox level. A
            // change of selected item asks for LauncherRow instead. Any other trigger leaves the
            // loading level as the lookup set it.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.LauncherWithTextBox;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.SelectedItemChanged)
            {
                e.Params.LoadingLevel = LoadingLevel.LauncherRow;
            }

            // The three nested guards need a non-null equipment list, at least one row and a
            // current row. If any of them fails, EquipmentIds and CurrentEquipmentId stay unset.
            if (CurrentItems.CurrentItem?.ActionEquipments != null)
            {
                if (CurrentItems.CurrentItem.ActionEquipments.Any())
                {
                    if (CurrentItems.CurrentItem.ActionEquipments.CurrentItem != null)
                    {
                        // Collects the equipment already used on the other rows of the action,
                        // skipping empty ids and the row being edited. For example, rows A, B,
                        // empty and current C give [A, B]. Duplicates are kept because there is no
                        // Distinct.
                        var equipmentIds = CurrentItems.CurrentItem.ActionEquipments
                                                            .Where(item => item.ProdFactId != Guid.Empty && (item.ProdFactId != CurrentItems.CurrentItem.ActionEquipments.CurrentItem.ProdFactId))
                                                            .Select(item => item.ProdFactId)
                                                            .ToList();

                        e.Params.EquipmentIds = equipmentIds;

                        // The current row's equipment is only passed once that row actually has an
                        // id.
                        if (!CurrentItems.CurrentItem.ActionEquipments.CurrentItem.ProdFactId.IsNullOrEmpty())
                        {

                            e.Params.CurrentEquipmentId = CurrentItems.CurrentItem.ActionEquipments.CurrentItem.ProdFactId;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets up the third-party lookup, always restricted to the Client category with FarmerMode
        /// off.
        /// </summary>
        private void InitializeLookupThird(object sender,
                                           Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Lanlavik.PV.Common.Third.LookupThirdFilter> e)
        {
            e.Params.ThirdCategories = Lanlavik.PV.Common.Third.ThirdCategories.Client;
            e.Params.FarmerMode = false;

            if (CurrentItems.CurrentItem != null)
            {
                Lanlavik.PV.Core.Action.InputAction.ActionView currentAction = CurrentItems.CurrentItem;

                if (currentAction.ActionDescription != null)
                {
                    // The action's period and farm group are only copied when the action has a
                    // description.
                    e.Params.ActionStartingDate = currentAction.ActionDescription.StartingDate;
                    e.Params.ActionEndingDate = currentAction.ActionDescription.EndingDate;
                    e.Params.FarmGroupId = currentAction.ActionDescription.FarmGroupId;
                }

                // When the action has no third rows, AffectedThirds and CurrentThirdId keep
                // whatever values the lookup already had.
                if (currentAction.ActionThirds != null && currentAction.ActionThirds.Count > 0)
                {
                    // The filter also requires a current row. Without one, every item fails the
                    // test, so AffectedThirds becomes an empty list rather than staying unset.
                    // With rows X, Y and current Y, the result is [X].
                    var thirdIds = currentAction.ActionThirds
                                                .Where(item => (item.ProdFactId != Guid.Empty)
                                                               && (currentAction.ActionThirds.CurrentItem != null) && (item.ProdFactId != currentAction.ActionThirds.CurrentItem.ProdFactId))
                                                .Select(item => item.ProdFactId)
                                                .ToList();

                    e.Params.AffectedThirds = thirdIds;

                    if (currentAction.ActionThirds.CurrentItem != null)
                    {
                        e.Params.CurrentThirdId = currentAction.ActionThirds.CurrentItem.ProdFactId;
                    }
                }
            }

            // Uses the same loading-level choice as the equipment lookup: typed text gives
            // LauncherWithTextBox, a selection change gives LauncherRow.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.LauncherWithTextBox;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.SelectedItemChanged)
            {
                e.Params.LoadingLevel = LoadingLevel.LauncherRow;
            }
        }

        /// <summary>
        /// Sets up the burying-delay lookup. While the user types, user data and creation from the
        /// referential are offered only if the user has a creation or add-from-referential right on
        /// function "37"; otherwise only built-in entries are shown.
        /// </summary>
        private void InitializeLookupBurryingDelay(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Lanlavik.PV.Common.List.Burrying.LookupBurryingDelayFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.LauncherWithTextBox;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();

                if (Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "37") ||
                    Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(Lanlavik.Windows.Rights.FunctionManager.Instance, "37"))
                {
                    e.Params.DataKinds = DataKinds.All;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
                else
                {
                    e.Params.DataKinds = DataKinds.BuiltIn;
                    e.Params.CanCreateUserDataFromReferential = false;
                }
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.SelectedItemChanged)
            {
                // On a selection change, only built-in entries are loaded. SelectedKeys is rebuilt
                // from the action's burying delay, so it is an empty set when the action has none.
                e.Params.LoadingLevel = LoadingLevel.LauncherRow;
                e.Params.DataKinds = DataKinds.BuiltIn;
                e.Params.SelectedKeys = new HashSet<Guid>();

                if (!CurrentItems.CurrentItem.ActionDescription.BurryingDelayId.IsNullOrEmpty())
                {
                    e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.ActionDescription.BurryingDelayId.Value);
                }
            }
        }

        /// <summary>
        /// Works like the burying-delay handler, but uses the action's burying mode and the same
        /// function "37" rights.
        /// </summary>
        private void InitializeLookupBurryingMode(object sender,
                                                  Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Lanlavik.PV.Common.List.Burrying.LookupBurryingModeFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.LauncherWithTextBox;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();

                if (Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "37") ||
                    Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(Lanlavik.Windows.Rights.FunctionManager.Instance, "37"))
                {
                    e.Params.DataKinds = DataKinds.All;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
                else
                {
                    e.Params.DataKinds = DataKinds.BuiltIn;
                    e.Params.CanCreateUserDataFromReferential = false;
                }
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.SelectedItemChanged)
            {
                e.Params.LoadingLevel = LoadingLevel.LauncherRow;
                e.Params.DataKinds = DataKinds.BuiltIn;
                e.Params.SelectedKeys = new HashSet<Guid>();

                // A null or empty burying mode leaves SelectedKeys empty, so nothing is
                // preselected.
                if (!CurrentItems.CurrentItem.ActionDescription.BurryingModeId.IsNullOrEmpty())
                {
                    e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.ActionDescription.BurryingModeId.Value);
                }
            }
        }

        /// <summary>
        /// Opens the supply-target lookup in modal mode. It first applies the shared target setup,
        /// then adds the modal flag and the kind of the target already chosen on the current supply
        /// row.
        /// </summary>
        private void InputActionModule_Initialize(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Lanlavik.PV.Common.List.Target.LookupActionSupplyTargetFilter> e)
        {
            // Must run first, because it fills the bulk of the parameters that the lines below
            // complete.
            InitializeLookupActionSupplyTarget(sender, e);
            e.Params.IsOpenInModalMode = true;

            EntityKey supplyTargetId = null;
            // The null-conditional checks let this run with no action or no current supply row; in
            // that case no target is preselected.
            if (CurrentItems?.CurrentItem != null && CurrentItems.CurrentItem.ActionSupplies?.CurrentItem != null)
            {
                supplyTargetId = CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupplyTargetId;
            }

            if (supplyTargetId != null)
            {
                e.Params.SelectedKeys = new HashSet<EntityKey> { supplyTargetId };
            }

            if (supplyTargetId != null)
            {
                // The target entity is loaded only to read its TargetKindId. If it cannot be
                // found, CurrentTargetKindId stays unset.
                var actionSupplyTarget = LookupActionSupplyTargetDataProviderDescription.GetEntity(supplyTargetId);
                if (actionSupplyTarget != null)
                {
                    e.Params.CurrentTargetKindId = actionSupplyTarget.TargetKindId;
                }
            }
        }

        /// <summary>
        /// Shared setup of the supply-target lookup, used directly and through
        /// InputActionModule_Initialize. It always loads only built-in targets and takes the
        /// action's crops, supply product and start date into account.
        /// </summary>
        private void InitializeLookupActionSupplyTarget(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Lanlavik.PV.Common.List.Target.LookupActionSupplyTargetFilter> e)
        {
            e.Params.DataKinds = DataKinds.BuiltIn;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.LauncherWithTextBox;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.SelectedItemChanged)
            {
                e.Params.LoadingLevel = LoadingLevel.LauncherRow;
            }

            // Unapproved targets are shown only when the user setting equals exactly 1. A value of
            // 0 or any other value hides them.
            e.Params.DisplayUnapprovedTargets = (ActionSettings.ActionUserSettings.IsUnlicensedTargetShowed == 1);

            Guid prodFactId;
            // When a supply row raises the event, its own product is used. Otherwise the product
            // comes from the action's current supply row.
            if (sender is ActionSupplyView) // utile à l'ouverture pour affecter la bonne variété dans la lookup
            {
                prodFactId = (sender as ActionSupplyView).ProdFactId;
            }
            else // changements des supplies
            {
                prodFactId = CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId;
            }

            // Crops and PhytoId are passed together, and only when a product is known. With an
            // empty product id, both stay unset.
            if (!prodFactId.IsNullOrEmpty())
            {
                e.Params.CropIds = CurrentItems.CurrentItem.ActionCropHarvestIds;
                e.Params.PhytoId = prodFactId;
            }

            // The start date of the action is passed as the date against which targets are
            // evaluated.
            e.Params.ActionDate = CurrentItems.CurrentItem.ActionDescription.StartingDate;

            // Preselects the target already stored on the current supply row, if there is one.
            EntityKey supplyTargetId = null;
            if (CurrentItems?.CurrentItem != null && CurrentItems.CurrentItem.ActionSupplies?.CurrentItem != null)
            {
                supplyTargetId = CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupplyTargetId;
            }
            if (supplyTargetId != null)
            {
                e.Params.SelectedKeys = new HashSet<EntityKey> { supplyTargetId };
            }
        }

        /// <summary>
        /// Sets up the batch-number lookup of a supply. Only built-in data is loaded, and a single
        /// typed character is enough to trigger a filtered search.
        /// </summary>
        private void InitializeLookupActionSupplyBatchNumbers(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Lanlavik.PV.Common.List.SupplyBatchNumber.LookupSupplyBatchNumberFilter> e)
        {
            e.Params.DataKinds = DataKinds.BuiltIn;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.LauncherWithTextBox;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.FilterValueMinLength = 1;
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.SelectedItemChanged)
            {
                e.Params.LoadingLevel = LoadingLevel.LauncherRow;
            }

            // Uses the same choice of product as the target lookup: the sending supply row if
            // there is one, otherwise the current supply row. The product is passed as SupplyId
            // only when it is non-empty.
            Guid prodFactId;
            if (sender is ActionSupplyView) // utile à l'ouverture pour affecter la bonne variété dans la lookup
            {
                prodFactId = (sender as ActionSupplyView).ProdFactId;
            }
            else // changements des supplies
            {
                prodFactId = CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId;
            }
            if (!prodFactId.IsNullOrEmpty())
            {
                e.Params.SupplyId = prodFactId;
            }

            // Batch numbers are scoped to the farm group of the action.
            e.Params.FarmGroupId = CurrentItems.CurrentItem.ActionDescription.FarmGroupId;

            // Copies the current supply's batch ids into a new set, so duplicate ids collapse into
            // one selected key. A null id list leaves SelectedKeys untouched.
            if (CurrentItems?.CurrentItem != null && CurrentItems.CurrentItem.ActionSupplies?.CurrentItem != null && CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupplyBatchNumberIds != null)
            {
                e.Params.SelectedKeys = new HashSet<Guid>(CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupplyBatchNumberIds);
            }
        }

        /// <summary>
        /// Sets up the service-provider lookup used for the agronomist, scoped to the action's farm
        /// group.
        /// </summary>
        private void InitializeLookupAgronomistThirdId(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Lanlavik.PV.Common.Third.LookupServiceProviderFilter> e)
        {
            e.Params.FarmGroupId = CurrentItems.CurrentItem.ActionDescription.FarmGroupId;
            // A company is only passed when the sender is an action description view whose module
            // is an InputActionModule with a default filter. The company id is derived from that
            // filter.
            if (sender is ActionDescriptionView && (sender as ActionDescriptionView).Module is InputActionModule && (((sender as ActionDescriptionView).Module as InputActionModule)).DefaultFilter != null)
            {
                e.Params.CompanyId = DefaultFilterSettingsHelper.GetDefaultCompanyId((((sender as ActionDescriptionView).Module as InputActionModule)).DefaultFilter);
            }

            // The flags of the other external-third lookups are reset before the agronomist flag
            // is raised. Reversing the order would clear the flag that was just set.
            ResetIsExternalThirdLookupOpeningProperties();
            _isAgronomistLookupOpening = true;
        }

        /// <summary>
        /// Runs before the action's operation id changes. Both operations are loaded by id, and
        /// either may come back null; the checks handle the null cases.
        /// </summary>
        private void OperationIdPropertyChanging(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Action.ActionDescription, Lanlavik.PV.Core.Action.InputAction.ActionDescriptionView, Guid> e)
        {
            LookupOperation currentOperation = LookupOperationDataProviderDescription.GetEntity(e.CurrentValue);
            LookupOperation newOperation = LookupOperationDataProviderDescription.GetEntity(e.ProposedValue);

            // Vérification qu'il n'y a pas de PC avec des cultures différentes
            CheckAllPlotsHasSameBotanicalSpecies(e, currentOperation, newOperation);

            // Vérification que les PC soient toutes dans la même unité que les autres
            CheckPlotUnits(e, currentOperation, newOperation);
        }

        #endregion Event handlers

        #region Private Methods

        /// <summary>
        /// Loads the action's plots and the quantity units visible in applications, then merges the
        /// result of ActionRule.CheckUnitPlotOperation into the event's BusinessResult.
        /// </summary>
        private void CheckPlotUnits(Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Action.ActionDescription, Lanlavik.PV.Core.Action.InputAction.ActionDescriptionView, Guid> e,
                                    LookupOperation lookupCurrentOperation, LookupOperation lookupProposedOperation)
        {
            // If the description view is not attached to an action view, no unit check is made.
            var action = e.EntityView.GetActionView();
            if (action != null)
            {
                Lanlavik.Data.BusinessResult businessResult;

                // Starts as an empty list, so an action without plots still reaches the rule with
                // an empty plot collection instead of null.
                IEnumerable<LookupPlot> lookupPlots = new List<LookupPlot>();
                if (action.ActionPlots.Count > 0)
                {
                    // Plots are loaded by the ids used on the action, for the harvest year of the
                    // default filter only, together with their plot kind translation.
                    var plotFilter = new LookupPlotFilter
                    {
                        IdsToLoad = new HashSet<Guid>(action.ActionPlots.Select(item => item.PlotId)),
                        LoadingLevel = LoadingLevel.Launcher,
                        PlotInfoLevels = Lanlavik.PV.Common.Parcels.Plot.PlotInfoLevels.PlotKindTranslationDescription,
                        HarvestYearIds = new List<Guid>() { ActionFilter.DefaultFilterSettings.HarvestYearId }
                    };

                    lookupPlots = LookupPlotDataProviderDescription.GetEntities(plotFilter, out businessResult);
                    // Each data-provider call returns a business result that is checked before the
                    // loaded data is used.
                    CheckBusinessResult(businessResult);
                }

                var applUnitLookupFilter = new Lanlavik.PV.Common.List.Unit.LookupUnitFilter { UnitUsageKinds = Lanlavik.PV.Common.List.Unit.UnitUsageKinds.None, UnitVisibility = Lanlavik.PV.Common.List.Unit.UnitVisibilityKind.UnitVisibilityInApplications, UnitKinds = Lanlavik.PV.Common.List.Unit.UnitKinds.Quantity, LoadingLevel = LoadingLevel.LauncherRow };
                IEnumerable<LookupUnit> lookupUnits = LookupUnitDataProviderApplicationDescription.GetEntities(applUnitLookupFilter, out businessResult);
                CheckBusinessResult(businessResult);

                e.BusinessResult.Merge(ActionRule.CheckUnitPlotOperation(action.UpdatingEntity, action.IsAdding, lookupCurrentOperation, lookupProposedOperation, UnitSettings, lookupPlots, lookupUnits));
            }
        }

        private void CheckAllPlotsHasSameBotanicalSpecies(Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Action.ActionDescription, Lanlavik.PV.Core.Action.InputAction.ActionDescriptionView, Guid> e, LookupOperation lookupCurrentOperation, LookupOperation lookupProposedOperation)
        {
            // Only runs when a proposed operation exists and either there is no current operation
            // or the harvest-visible flag differs between them. Changing between two operations
            // with the same flag skips the check.
            if (lookupProposedOperation != null && (lookupCurrentOperation == null || lookupProposedOperation.IsHarvestVisible != lookupCurrentOperation.IsHarvestVisible))
            {
                // The species constraint applies only when the new operation has a harvest-visible
                // flag of 1.
                if (lookupProposedOperation.IsHarvestVisible == 1)
                {
                    int? speciesId = null;
                    // The first plot that loads sets the reference species. For example, plots of
                    // species 5, 5 and 7 raise the error at the third plot. Plots that cannot be
                    // loaded are skipped.
                    foreach (var actionPlot in CurrentItems.CurrentItem.ActionPlots)
                    {
                        LookupPlot plotPlot = LookupPlotDataProviderDescription.GetEntity(actionPlot.PlotId);
       
                        if (plotPlot != null)
                        {
                            if (speciesId == null)
                            {
                                speciesId = plotPlot.BotanicalSpeciesId;
                            }
                            else if (plotPlot.BotanicalSpeciesId != speciesId)
                            {
                                // Records a consistency error on OperationId. Stopping at the
                                // first mismatch means the error is added at most once per change.
                                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["OperationId"].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Consistency, Lanlavik.Data.BusinessViolationLevel.Error, "Core.Action.Message.OperationIdChangingError");
                                break;
                            }
                        }
                    }
                }
            }
        }

        #endregion Private Methods
    }
}
