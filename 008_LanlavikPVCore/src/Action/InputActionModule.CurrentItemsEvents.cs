/*
 * Event handlers for the action input module. They react to changes in the action list, to
 * settings notifications and to footer notifications that create related entities. The list events
 * keep the timeline, the diagnosis business results and the CompleteRealized footer command in
 * step with CurrentItems.CurrentItem. Footer notifiers go through the Test, Execute and
 * AfterExecute levels in turn. Test sets CanExecute, Execute presets the creation form, and
 * AfterExecute attaches the newly created entity id to the current action. The fields
 * _isAgronomistLookupOpening and _isProducerLookupOpening pick which branch the external third
 * handlers run, and _dicDiagnosisBrByAction keeps diagnosis results per action id.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows;
using ActionStatuses = Lanlavik.PV.Common.Action.ActionStatuses;
using InputActionView = Lanlavik.PV.Core.Action.InputAction.ActionView;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Module de saisie pour la liste des actions.
    /// </summary>
    public partial class InputActionModule : PVModule<Common.Action.Action, InputActionView>, ICropProvider
    {
        #region Events Methods

        /// <summary>
        /// Recomputes the fertilisation coefficients of the current action when its burying mode
        /// changes. The mode flags it passes are None unless the action has a configuration and at
        /// least one supply that can warn has a range whose coefficient is good. For example, two
        /// supplies where only one range reports a good coefficient still give
        /// AutomaticCoefficientCalc.
        /// </summary>
        private void BurryingModeIdProperty_Changed(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<ActionDescription, ActionDescriptionView, Guid?> e)
        {
            // Supplies whose ProdFactId is null or empty are left out, so the list holds only
            // supplies already tied to a prod fact.
            List<Guid> registeredProdFacts = CurrentItems.CurrentItem.ActionSupplies.Where(item => !GuidHelper.IsNullOrEmpty(item.ProdFactId)).Select(item => item.ProdFactId).ToList();

            ActionView currentAction = CurrentItems.CurrentItem;
            // Starts at None, and the flag is only ever OR-ed in, so one matching range or many
            // give the same result.
            ActionModes actionModes = ActionModes.None;
            // With no configuration, no supply is inspected and the refresh runs with
            // ActionModes.None.
            if (currentAction.GetCurrentConfiguration() != ConfigurationType.None)
            {
                foreach (ActionSupplyView supply in currentAction.ActionSupplies)
                {
                    // Supplies that cannot warn, or that have no range collection, add nothing to
                    // the modes.
                    if (supply.CanWarnAboutCoefficientCalc && supply.ActionSupportProdFacts != null)
                    {
                        foreach (ActionSupportSupplyView gamme in supply.ActionSupportProdFacts)
                        {
                            if (gamme.HasGoodCoefficient())
                            {
                                // The loop does not stop at the first match; later matches set the
                                // same flag again and change nothing.
                                actionModes |= ActionModes.AutomaticCoefficientCalc;
                            }
                        }
                    }
                }
            }
            currentAction.RefreshFertiCoefficients(actionModes, registeredProdFacts, null, true);
        }

        /// <summary>
        /// Définit la date de destruction pour les cultures antérieures associées à une culture dérobée.
        /// </summary>
        /// <param name="action">l'action.</param>
        private void SetPreviousUndersownPlotDestructionDate(ActionView action)
        {
            // Holds the user's answer for the whole loop, so the confirmation is asked until a Yes
            // or No is given, then reused for every later plot.
            MessageBoxResult messageBoxResult = MessageBoxResult.None;

            HashSet<Guid> mainParcelIds = new HashSet<Guid>();
            HashSet<Guid> plotIds = new HashSet<Guid>();
            // Only actions whose status id equals the numeric value of ActionStatuses.Done get any
            // work done; for any other status the method returns without changes.
            if (action.ActionDescription.ActionStatusId == Convert.ToInt32(ActionStatuses.Done.StringValueOf(), CultureInfo.InvariantCulture))
            {
                // The operation kind is read from the operation lookup by id and then turned into
                // the OperationKinds flags enum through its invariant string form.
                int operationKind = InstanceFor<Core.List.Operation.LookupOperationDataProvider>(Core.List.Operation.LookupOperationDataProvider.Description).GetEntity(action.ActionDescription.OperationId).OperationKindId;
                Common.List.Operation.OperationKinds currentOperationKind = EnumHelperPV.EnumValueOf<Common.List.Operation.OperationKinds>(operationKind.ToString(CultureInfo.InvariantCulture));
                // Distinct crop ids of the undersowing plots only. For example, crops A, A and B
                // give two ids, while A and A give one.
                HashSet<Guid> actionPlotCropIds = new HashSet<Guid>(action.ActionPlots.Where(plot => plot.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.Undersowing).Select(plot => plot.CropId));
                Guid? commandCropId = null;
                // A common crop exists only when every undersowing plot shares one crop. With zero
                // or several crops, commandCropId stays null, the loop below is skipped and
                // nothing is updated.
                if (actionPlotCropIds.Count == 1)
                {
                    commandCropId = actionPlotCropIds.First();
                }
                if (commandCropId.HasValue)
                {
                    foreach (ActionPlotView actionPlot in (action.ActionPlots))
                    {
                        // The plot lookup supplies the destruction date, sowing date and main plot
                        // id that the action plot does not carry.
                        LookupPlot lookupPlot = LookupPlotDataProviderDescription.GetEntity(actionPlot.PlotId);
                        // Plots that already have a destruction date are never touched again.
                        if (actionPlot.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.Undersowing && !lookupPlot.DestructionDate.HasValue)
                        {
                            // The sowing date must be strictly earlier than the action start; a
                            // sowing on the same date does not qualify.
                            if (lookupPlot.SowingDate != null && action.ActionDescription.StartingDate > lookupPlot.SowingDate)
                            {
                                // The kind is a flag set, so it is enough for any one of chopping,
                                // complete export or partial export to be present.
                                if (currentOperationKind.HasFlag(Common.List.Operation.OperationKinds.Chopping) || currentOperationKind.HasFlag(Common.List.Operation.OperationKinds.CompleteExport) || currentOperationKind.HasFlag(Common.List.Operation.OperationKinds.PartialExport))
                                {
                                    // Once the user has answered No, every remaining plot is
                                    // skipped without asking again.
                                    if (messageBoxResult != MessageBoxResult.No)
                                    {
                                        if (messageBoxResult != MessageBoxResult.Yes)
                                        {
                                            // The question is asked once for the batch. A Yes
                                            // applies to this plot and to all later eligible
                                            // plots.
                                            messageBoxResult = DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ConfirmSetPreviousUndersownPlotDestructionDate"), MessageBoxButton.YesNo);
                                            if (messageBoxResult != MessageBoxResult.Yes)
                                            {
                                                // Any answer other than Yes skips this plot. Only a
                                                // No stops further questions; any other result asks
                                                // again at the next eligible plot.
                                                continue;
                                            }
                                        }
                                        plotIds.Add(actionPlot.PlotId);
                                        // The HashSet removes duplicates, so several undersowing
                                        // plots on the same main plot lead to a single update of
                                        // that main plot.
                                        mainParcelIds.Add(lookupPlot.MainPlotId);
                                    }
                                }
                            }
                        }
                    }
                }

                // Nothing is sent to the service unless at least one plot was confirmed.
                if (mainParcelIds.Any())
                {
                    // The farm ids are taken from all plots of the action, not only the confirmed
                    // ones. The main plot ids gathered above are the ones updated.
                    var groupedPlotFilter = new Common.Parcels.Plot.GroupedPlotFilter()
                    {
                        FarmIds = new HashSet<Guid>(action.ActionPlots.Select(item => item.FarmId)),
                        SelectedIds = mainParcelIds,
                        InfoLevel = Common.Parcels.Plot.GroupedPlotInfoLevel.All,
                        AttachmentKind = Common.Parcels.Plot.AttachmentKind.AllOrNone,
                        CommonCropId = commandCropId
                    };
                    // The grouped plot carries the values to write: the common crop, a destruction
                    // date equal to the action start, and an empty yield history.
                    Common.Parcels.Plot.GroupedPlot groupedPlot = new Common.Parcels.Plot.GroupedPlot();
                    groupedPlot.YieldHistory = new Common.Parcels.Plot.PlotYieldHistory();
                    groupedPlot.CropId = groupedPlotFilter.CommonCropId;
                    groupedPlot.DestructionDate = action.ActionDescription.StartingDate;
                    // Chopping and partial export are tested first and give DestructionModeId 2. A
                    // kind that also holds complete export therefore still gets 2. Complete export
                    // alone gives 1.
                    if (currentOperationKind.HasFlag(Common.List.Operation.OperationKinds.Chopping) || currentOperationKind.HasFlag(Common.List.Operation.OperationKinds.PartialExport))
                    {
                        groupedPlot.DestructionModeId = 2;
                    }
                    else if (currentOperationKind.HasFlag(Common.List.Operation.OperationKinds.CompleteExport))
                    {
                        groupedPlot.DestructionModeId = 1;
                    }
                    // The update applies to the selected main plot ids at the filter's info level.
                    // Its business result is then shown through CheckBusinessResult.
                    ServiceProviderHelper<Core.Parcels.Plot.IInputPlotService>.Instance.UpdatePlotsWithGroupedPlot(groupedPlotFilter.SelectedIds, groupedPlot, groupedPlotFilter.InfoLevel, out BusinessResult businessResult);
                    CheckBusinessResult(businessResult);
                }
            }
        }

        #region CurrentItemsProperty

        /// <summary>
        /// Runs after actions are removed from the list. It reads e.DeleteItems[0], so it expects
        /// at least one deleted item.
        /// </summary>
        private void CurrentItemsProperty_DeleteItems(object sender, Windows.Data.PropertyDescription.DeleteItemsEventArgs<InputActionView> e)
        {
            // When the removed item was still being added, the open diagnosis is left as it is; it
            // is closed only for saved actions.
            if (!e.DeleteItems[0].IsAdding)
            {
                #region Ferme le diagnostic en cours si on est pas dans le cas d'un ajout

                CloseCurrentDiagnosis(false);

                #endregion Ferme le diagnostic en cours si on est pas dans le cas d'un ajout
            }
            // When the list becomes empty, the parcel tab is notified so it can react to having no
            // action.
            if (CurrentItems.Count == 0)
            {
                RaiseParcelTabItemEvent(new EventArgs());
            }
        }

        /// <summary>
        /// Before a new action enters the list, the running diagnosis is closed without saving. The
        /// footer's CompleteRealized part is then set up for an addition, and OnAddAction runs.
        /// </summary>
        private void CurrentItemsProperty_PreviewAddItem(object sender, Windows.Data.PropertyDescription.PreviewAddItemEventArgs<InputActionView> e)
        {
            #region Ferme le diagnostic en cours

            CloseCurrentDiagnosis(false);

            #endregion Ferme le diagnostic en cours

            #region Gestion des boutons de la footer

            CompleteRealized.BeginAddAction();
            OnAddAction();

            #endregion Gestion des boutons de la footer
        }

        /// <summary>
        /// Picks the confirmation text shown before deleting. A warning about invoiced harvest
        /// movements replaces the usual message when any selected action has one.
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, Windows.Data.PropertyDescription.DeleteRequestMessageEventArgs<InputActionView> e)
        {
            BusinessResult businessResult = new BusinessResult();

            // Harvest details are loaded for the current item, and their loading result is
            // collected into a local business result.
            LoadActionDetail(CurrentItems.CurrentItem, ActionInfoLevels.HarvestLoad, null, businessResult);
            // Walks harvests, then their support prod facts, then their harvest movements, and
            // keeps the invoiced ones. Each IsNotNullOrEmpty filter keeps a null collection from
            // reaching SelectMany.
            List<Common.Action.HarvestMovement> harvestMovements = e.DeleteItems
                .Where(item => item.Entity.ActionHarvests.IsNotNullOrEmpty())
                .SelectMany(item => item.Entity.ActionHarvests)
                .Where(item => item.ActionSupportProdFacts.IsNotNullOrEmpty())
                .SelectMany(item => item.ActionSupportProdFacts)
                .Where(item => item.HarvestMovements.IsNotNullOrEmpty())
                .SelectMany(item => item.HarvestMovements)
                .Where(item => item.IsInvoiced).ToList();
            // CheckBusinessResult is evaluated first, so the loading result is always reported.
            // The invoiced warning is used only when loading succeeded and at least one invoiced
            // movement was found.
            if (CheckBusinessResult(businessResult) && harvestMovements.IsNotNullOrEmpty())
            {
                e.Message = ApplicationResources.Instance.GetString("Core.Action.HarvestMovement.InputHarvestMovementControl.HarvestMovementsAreInvoiced");
            }
            else
            {
                // Otherwise the standard message comes from ActionDeleteManager.
                e.Message = new ActionDeleteManager(this).GetDeleteRequestMessage(false);
            }
        }

        /// <summary>
        /// Before the selection leaves an action, its business result is cleared unless it holds
        /// critical violations. Warnings are dropped while critical errors stay attached to the
        /// item.
        /// </summary>
        private void CurrentItemsProperty_PreviewCurrentItemChange(object sender, Windows.Data.PropertyDescription.PreviewCurrentItemChangeEventArgs<InputActionView> e)
        {
            if (CurrentItems != null && CurrentItems.CurrentItem != null)
            {
                Data.BusinessResult businessResult = CurrentItems.CurrentItem.GetCurrentBusinessResult();
                if (businessResult != null && !businessResult.HasViolations(BusinessViolationLevel.Critical))
                {
                    CurrentItems.CurrentItem.ClearBusinessResult();
                }
            }
        }

        /// <summary>
        /// Brings the module in line with the newly selected action: timeline position, diagnosis
        /// results, operation-dependent tabs and footer rights.
        /// </summary>
        private void CurrentItemsProperty_CurrentItemChange(object sender, Windows.Data.PropertyDescription.CurrentItemChangeEventArgs<InputActionView> e)
        {
            if (CurrentItems.CurrentItem != null)
            {
                // The timeline moves only when the action lies wholly outside it, with both ends
                // before the start or both after the end. An action that overlaps either edge
                // leaves the timeline where it is.
                if ((CurrentItems.CurrentItem.StartDate < TimeLineStartDate && CurrentItems.CurrentItem.EndDate < TimeLineStartDate)
                || (CurrentItems.CurrentItem.StartDate > TimeLineEndDate && CurrentItems.CurrentItem.EndDate > TimeLineEndDate))
                {
                    // Without a start date there is nothing to centre on, so the timeline stays
                    // put.
                    if (CurrentItems.CurrentItem.StartDate.HasValue)
                    {
                        this.TimeLineCentralDate = CurrentItems.CurrentItem.StartDate.Value;
                    }
                }

                // Called whether or not the timeline moved, so the selected action is always
                // marked on it.
                ActivateTimeLineCurrentItem();

                // The single diagnosis result is dropped only when the selection moved away from a
                // previous item, not on a first selection.
                if (_diagnosisBusinessResult != null && e.OldCurrentItem != null)
                {
                    _diagnosisBusinessResult = null;
                }

                e.NewCurrentItem.MemorizeIntakeDose();
                // The burying delay right depends on the selected action, so it is recomputed each
                // time the selection changes.
                SupplyBurryingOverrideRightType = GetBurryingModeDelayRightType();
                CurrentItems.CurrentItem.CollapseSupplies();
            }
            else
            {
                // With no selection, the timeline centres on today.
                this.TimeLineCentralDate = DateTime.Now.Date;
            }

            // While an edit is being cancelled, OldCurrentItem keeps its earlier value instead of
            // taking the item being reverted.
            if (!this.IsCancelingEdit)
            {
                this.OldCurrentItem = e.OldCurrentItem;
            }

            Common.List.Operation.LookupOperation oldLookupOperation = null;
            Common.List.Operation.LookupOperation currentLookupOperation = null;

            // Both operations are looked up so the harvest visibility of the old and new actions
            // can be compared.
            if (e.OldCurrentItem != null)
            {
                oldLookupOperation = LookupOperationDataProviderDescription.GetEntity(e.OldCurrentItem.ActionDescription.OperationId);
            }
            if (e.NewCurrentItem != null)
            {
                currentLookupOperation = LookupOperationDataProviderDescription.GetEntity(e.NewCurrentItem.ActionDescription.OperationId);
            }
            // The parcel tab is notified only when moving from an operation whose IsHarvestVisible
            // is 1 to one where it is 0. Any other pair of values, or a missing side, raises
            // nothing.
            if (oldLookupOperation != null && currentLookupOperation != null && oldLookupOperation.IsHarvestVisible == 1 && currentLookupOperation.IsHarvestVisible == 0)
            {
                RaiseParcelTabItemEvent(new EventArgs());
            }

            // The fertilisation ceiling cell right is recalculated for the new selection.
            CalcFertiCeilingCellRightType();

            #region Gestion du diagnostic en cours

            // Diagnosis results are stored per action id. Selecting an action with a non-empty id
            // clears the module result and shows that action's stored result again, if there is
            // one.
            if (_dicDiagnosisBrByAction != null)
            {
                if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem?.Id))
                {
                    ClearBusinessResult();
                    // When the id has no entry, TryGetValue leaves diagBr null and nothing is
                    // shown.
                    _dicDiagnosisBrByAction.TryGetValue(CurrentItems.CurrentItem.Id, out BusinessResult diagBr);
                    if (diagBr != null)
                    {
                        // Showing the result is queued on the current thread's dispatcher at
                        // Loaded priority. It therefore runs after work already queued at higher
                        // priorities, such as binding and rendering.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
                        {
                            CheckBusinessResult(diagBr);
                        }), DispatcherPriority.Loaded);
                    }
                }
            }

            #endregion Gestion du diagnostic en cours

            #region Gestion des permissions de la footer

            ((Windows.Input.ExtendedCommand)CompleteRealized.Command).Refresh();

            #endregion Gestion des permissions de la footer
        }

        /// <summary>
        /// Gère la mise à jour de la footer lors du changement d'éléments sélectionnés dans la liste.
        /// </summary>
        /// <param name="sender">Source de l'évènement.</param>
        /// <param name="e">Infos issues de l'évènement.</param>
        private void CurrentItems_SelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ((Windows.Input.ExtendedCommand)CompleteRealized.Command).Refresh();
        }

        #endregion CurrentItemsProperty

        #region InputActionModule

        /// <summary>
        /// Met à jour la footer lors d'un changement des éléments de la source courante.
        /// </summary>
        /// <param name="sender">Source de l'évènement.</param>
        /// <param name="e">Infos issues de l'évènement.</param>
        private void InputActionModule_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to EditState refresh the CompleteRealized command; every other property
            // name is ignored.
            if (e.PropertyName == nameof(EditState))
            {
                ((Windows.Input.ExtendedCommand)CompleteRealized.Command).Refresh();
            }
        }

        #endregion InputActionModule

        #region Notifier

        /// <summary>
        /// Gère la mise à jour des propriétés qui dépendent du paramètre allowDateInput lors d'un changement du paramètre.
        /// </summary>
        /// <param name="sender"> The sender.</param>
        /// <param name="e"> The <see cref="Lanlavik.PV.Core.Settings.ActionSettingsNotifierEventArgs"/> instance containing the event data.</param>
        private void Notified_ActionSettings(object sender, Settings.ActionSettingsNotifierEventArgs e)
        {
            // Property names are passed as strings, so renaming these properties requires updating
            // these literals.
            RaisePropertyChanged("ButtonDetailOverrideRightType");
            RaisePropertyChanged("EndingDateOverrideRightType");
        }

        /// <summary>
        /// Gère la mise à jour des propriétés qui dépendent du paramètre d'AllowKindInputForPlot lors d'un changement du paramètre.
        /// </summary>
        /// <param name="sender"> The sender.</param>
        /// <param name="e"> The <see cref="Lanlavik.PV.Core.Settings.PlotSettingsNotifierEventArgs"/> instance containing the event data.</param>
        private void Notified_PlotSettings(object sender, Settings.PlotSettingsNotifierEventArgs e)
        {
            // Only SurfaceKindOverrideRightType is raised, as a string literal that must match the
            // property name.
            RaisePropertyChanged("SurfaceKindOverrideRightType");
        }

        /// <summary>
        /// Sends each external third footer notification to the handler for its level. A null
        /// argument, or any level other than Test, Execute or AfterExecute, does nothing.
        /// </summary>
        private void InputActionModule_Notified(object sender, Lanlavik.PV.Core.Third.ExternalThird.ExternalThirdFooterNotifierEventArgs e)
        {
            if (e != null)
            {
                switch (e.NotifierLevel)
                {
                    case Common.FooterNotifierLevel.Test:
                        CanAddExternalThird(e);
                        break;

                    case Common.FooterNotifierLevel.Execute:
                        AddingExternalThird(e);
                        break;

                    case Common.FooterNotifierLevel.AfterExecute:
                        AddedExternalThird(e);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The write right on agronomists is required only while the agronomist lookup is the one
        /// opening. Any other case, the producer lookup included, is always allowed.
        /// </summary>
        private void CanAddExternalThird(Lanlavik.PV.Core.Third.ExternalThird.ExternalThirdFooterNotifierEventArgs e)
        {
            if (_isAgronomistLookupOpening)
            {
                e.CanExecute = AddAgronomistRightType == RightType.Write;
            }
            else
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Presets and locks the creation form according to which lookup opened it. When neither
        /// flag is set, the form is left untouched.
        /// </summary>
        private void AddingExternalThird(Lanlavik.PV.Core.Third.ExternalThird.ExternalThirdFooterNotifierEventArgs e)
        {
            if (_isAgronomistLookupOpening)
            {
                // The service-provider flag chooses between the provider kind and the client kind.
                // Only the chosen kind is set and locked.
                if (e.IsServiceProvider)
                {
                    e.ThirdKind.IsServiceProvider = true;
                    e.LockServiceProviderKind = true;
                }
                else
                {
                    e.ThirdKind.IsClient = true;
                    e.LockClientKind = true;
                }

                // The farm group always comes from the current action and cannot be changed in the
                // form.
                e.FarmGroupId = CurrentItems.CurrentItem.ActionDescription.FarmGroupId;
                e.LockFarmGroup = true;
            }
            else if (_isProducerLookupOpening)
            {
                // The producer form copies the farm group only when the action has a non-empty
                // one. The group is locked either way, so an action without one leaves it locked
                // empty.
                if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDescription.FarmGroupId))
                {
                    e.FarmGroupId = CurrentItems.CurrentItem.ActionDescription.FarmGroupId;
                }
                e.LockFarmGroup = true;
                e.ThirdKind.IsEffluentProducerReceiver = true;
                e.LockEffluentProducerReceiverKind = true;
            }
        }

        /// <summary>
        /// After creation, the new third is reloaded and attached to the current action, with the
        /// flags deciding where it goes.
        /// </summary>
        private void AddedExternalThird(Lanlavik.PV.Core.Third.ExternalThird.ExternalThirdFooterNotifierEventArgs e)
        {
            if (_isAgronomistLookupOpening)
            {
                // The third lookup is invalidated before the reload below that asks for the new id
                // as an agent.
                InstanceFor<Third.LookupThirdDataProvider>(Third.LookupThirdDataProvider.Description).Invalidate();

                BusinessResult businessResult;
                LookupThirdDataProviderDescription.GetEntities(new Common.Third.LookupThirdFilter() { IdsToLoad = new HashSet<Guid>() { e.AddedEntityId }, LoadingLevel = Common.LoadingLevel.Second, ThirdCategories = Common.Third.ThirdCategories.TechnicianSpecialist, ThirdKinds = Common.Third.ThirdKinds.Agent }, out businessResult);
                // A business result with violations is thrown here, so nothing is assigned when
                // the reload fails.
                ThrowBusinessResult(businessResult);

                if (e.IsServiceProvider)
                {
                    // The agronomist id is set inside a BeginEdit and EndEdit pair on the action
                    // description.
                    CurrentItems.CurrentItem.ActionDescription.BeginEdit();
                    CurrentItems.CurrentItem.ActionDescription.AgronomistThirdId = e.AddedEntityId;
                    CurrentItems.CurrentItem.ActionDescription.EndEdit();
                }
                else
                {
                    // For a non-provider third, only an edit on the current harvest is started,
                    // and only when the reload had no violations and a current harvest exists. No
                    // id is assigned and no EndEdit follows here.
                    if (!businessResult.HasViolations() && CurrentItems.CurrentItem.ActionHarvests != null && CurrentItems.CurrentItem.ActionHarvests.CurrentItem != null)
                    {
                        CurrentItems.CurrentItem.ActionHarvests.CurrentItem.BeginEdit();
                    }
                }
            }
            else if (_isProducerLookupOpening)
            {
                // The external third lookup is invalidated, then the new id is reloaded as a
                // producer through the third lookup.
                InstanceFor<Core.Third.ExternalThird.LookupExternalThirdDataProvider>(Core.Third.ExternalThird.LookupExternalThirdDataProvider.Description).Invalidate();

                BusinessResult businessResult;
                LookupThirdDataProviderDescription.GetEntities(new Common.Third.LookupThirdFilter() { IdsToLoad = new HashSet<Guid>() { e.AddedEntityId }, LoadingLevel = Common.LoadingLevel.Second, ThirdCategories = Common.Third.ThirdCategories.TechnicianSpecialist, ThirdKinds = Common.Third.ThirdKinds.Producer }, out businessResult);
                ThrowBusinessResult(businessResult);
                // The current supply is edited directly, so this branch expects both the action
                // and its current supply to be set.
                CurrentItems.CurrentItem.ActionSupplies.CurrentItem.BeginEdit();
                CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProducerId = e.AddedEntityId;
                CurrentItems.CurrentItem.ActionSupplies.CurrentItem.EndEdit();
            }
        }

        /// <summary>
        /// Clears both flags so later external third notifications take neither branch until one of
        /// them is set again.
        /// </summary>
        private void ResetIsExternalThirdLookupOpeningProperties()
        {
            _isAgronomistLookupOpening = false;
            _isProducerLookupOpening = false;
        }

        /// <summary>
        /// Test always allows the burying delay footer and Execute presets nothing. AfterExecute
        /// adds the created delay by id. A null argument or the None level is ignored.
        /// </summary>
        private void Notified_BurryingDelayFooter(object sender, BurryingDelayFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != Common.FooterNotifierLevel.None)
            {
                switch (e.NotifierLevel)
                {
                    case Common.FooterNotifierLevel.Test:
                        e.CanExecute = true;
                        break;

                    case Common.FooterNotifierLevel.Execute:
                        break;

                    case Common.FooterNotifierLevel.AfterExecute:
                        AddBurryingDelay(e.AddedEntityId);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern as the delay footer: always allowed, no preset, and the created burying
        /// mode id is passed to AddBurryingMode after execution.
        /// </summary>
        private void Notified_BurryingModeFooter(object sender, BurryingModeFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != Common.FooterNotifierLevel.None)
            {
                switch (e.NotifierLevel)
                {
                    case Common.FooterNotifierLevel.Test:
                        e.CanExecute = true;
                        break;

                    case Common.FooterNotifierLevel.Execute:
                        break;

                    case Common.FooterNotifierLevel.AfterExecute:
                        AddBurryingMode(e.AddedEntityId);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern for motivations: always allowed, no preset, and the created id is passed to
        /// AddMotivation after execution.
        /// </summary>
        private void Notified_MotivationFooter(object sender, MotivationFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != Common.FooterNotifierLevel.None)
            {
                switch (e.NotifierLevel)
                {
                    case Common.FooterNotifierLevel.Test:
                        e.CanExecute = true;
                        break;

                    case Common.FooterNotifierLevel.Execute:
                        break;

                    case Common.FooterNotifierLevel.AfterExecute:
                        AddMotivation(e.AddedEntityId);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Gère les liens avec l'opération des contrôles se trouvant dans la footer en cas d'action déja diagnostiquée. Si l'action n'a pas déja été diagnostiquée les contrôles de la footer seront activés dans tous les cas.
        /// </summary>
        /// <param name="sender">Source de l'évènement.</param>
        /// <param name="e">Informations relatives à l'évènement.</param>
        private void Notified_OperationFooter(object sender, OperationFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != Common.FooterNotifierLevel.None)
            {
                switch (e.NotifierLevel)
                {
                    case Common.FooterNotifierLevel.Test:
                        {
                            // An action already advised disables the operation footer; any other
                            // action enables it.
                            if (IsCurrentActionAdvised)
                            {
                                e.CanExecute = false;
                            }
                            else
                            {
                                e.CanExecute = true;
                            }

                            break;
                        }

                    case Common.FooterNotifierLevel.Execute:
                        {
                            // For an advised action, the operation kinds offered are limited to
                            // nitrogen and water. The support kind is set to mechanization in
                            // every case.
                            if (IsCurrentActionAdvised)
                            {
                                e.OperationKinds = Common.List.Operation.OperationKinds.Nitrogen | Common.List.Operation.OperationKinds.Water;
                            }
                            e.SupportKinds = Common.Action.Support.SupportKinds.Mechanization;

                            break;
                        }

                    case Common.FooterNotifierLevel.AfterExecute:
                        // The created operation id is handed to AddOperation once the footer has
                        // finished.
                        AddOperation(e.AddedEntityId);
                        break;

                    default:
                        break;
                }
            }
        }

        #endregion Notifier

        #endregion Events Methods
    }
}
