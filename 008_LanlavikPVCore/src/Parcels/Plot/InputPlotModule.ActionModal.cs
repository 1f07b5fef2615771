/*
 * Prepares and follows up the modal dialog that creates, updates or duplicates input actions from
 * the plot list, and handles loading and deleting the actions attached to a plot.
 * PrepareActionModal builds the dialog parameters and, in update mode, stores the selected action
 * id in _currentActionId. PostTreatementActionModal runs after the dialog closes. It reads the
 * plots the dialog touched, reloads their action data and reruns diagnosis. It then refreshes
 * costs and map themes and reselects the stored action. After an accepted dialog whose reload
 * passes its check, it opens a new duplicate modal with DuplicationCount raised by one. The
 * deletion handlers choose between removing the current plot from the selected actions and
 * deleting the actions outright, based on how many actions are selected and how many supports they
 * have.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.ActionModalHelper;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// The title is chosen by checking Create, Update and Duplicate in that order, so a later
        /// flag wins. For example, Update|Duplicate gets the duplicate title but still records the
        /// current action id.
        /// </summary>
        public ActionModalParameter PrepareActionModal(ActionModes actionMode, OperationKinds operationKinds, Common.Action.Action duplicatedAction)
        {
                string actionFormTitle = string.Empty;
                // Cleared on every call so that only update mode leaves an id for
                // PostTreatementActionModal to reselect afterwards.
                _currentActionId = null;

                if (actionMode.HasFlag(ActionModes.Create))
                {
                    actionFormTitle = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.CreateActionModalTitle");
                }

                if (actionMode.HasFlag(ActionModes.Update))
                {
                    // If there is no current plot, no action list or no selected action, the id
                    // stays null and no reselection happens after the dialog.
                    _currentActionId = CurrentItems.CurrentItem?.Actions?.CurrentItem?.Id;
                    actionFormTitle = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.UpdateActionModalTitle");
                }

                if (actionMode.HasFlag(ActionModes.Duplicate))
                {
                    actionFormTitle = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.DuplicateActionModalTitle");
                }

                // Passes the module's specification-diagnosis switch to the dialog and marks the
                // plot module as its origin.
                var diagnosisParameters = new DiagnosisParameters
                {
                    IsSpecificationDiagnosisActive = this.IsSpecificationDiagnosisActive,
                    Origin = ModuleOrigin.Plot
                };

                // Apart from the mode, title, operation kinds and duplicatedAction, every value
                // here is fixed: plot origin state, no default operation, no advice, and the
                // applied-products tab.
                return new ActionModalParameter
                {
                    ActionMode = actionMode,
                    State = CommonStates.OpenFromPlotState,
                    OperationKinds = operationKinds,
                    DefaultOperationId = null,
                    DefaultFilterSettings = PlotFilter.DefaultFilterSettings,
                    ActionFormTitle = actionFormTitle,
                    Advice = null,
                    ActionTabItem = ActionTabItem.AppliedProducts,
                    DuplicatedAction = duplicatedAction,
                    DiagnosisParameters = diagnosisParameters
                };
        }

        public void PostTreatementActionModal(ActionModes actionMode, InputActionModule inputActionModule,
            ActionModalHelper<InputPlotModule, Common.Parcels.Plot.Plot, PlotView> actionModalHelper, DialogResult dialogResult)
        {
            IsSpecificationWarningEverShown = false;
            // The set removes repeated plot ids and skips null entries. It is null when the input
            // module, its current item, entity or ActionPlots is missing, and that sends control
            // to the else branch, which only refreshes the amount kind.
            var modifiedPlotIds = inputActionModule?.CurrentItems?.CurrentItem?.Entity?.ActionPlots != null ?
                    new HashSet<Guid>(inputActionModule.CurrentItems.CurrentItem.Entity.ActionPlots.Where(item => item != null).Select(item => item.PlotId)) : null;

            if (modifiedPlotIds != null)
            {
                // The helper is optional; when it is null, the modified plot ids are not passed
                // on.
                if (_mileosUIHelper != null)
                {
                    _mileosUIHelper.AddPlotIds(modifiedPlotIds, CurrentHarvestYear);
                }

                // Only an accepted dialog reloads the modified plots' actions. When
                // CheckBusinessResult returns true, a duplicate modal opens right away, seeded
                // with the updating entity of the action just edited, and its DuplicationCount is
                // one more than that of the helper that drove this dialog.
                if (dialogResult == DialogResult.AcceptButton)
                {
                    var businessResult = new BusinessResult();
                    LoadActionData(modifiedPlotIds, businessResult, true);

                    if (CheckBusinessResult(businessResult))
                    {
                        var duplicateActionModalHelper = new DuplicateActionModalHelper<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>()
                        {
                            DuplicationCount = actionModalHelper.DuplicationCount + 1
                        };

                        ActionModalExecute(ActionModes.Duplicate, duplicateActionModalHelper, OperationKinds.None, inputActionModule.CurrentItems.CurrentItem.UpdatingEntity);
                    }
                }

                if (CurrentDiagnosis != DiagnosisKind.None)
                {
                    // When WorkableLand is among several flags, the diagnosis is narrowed to
                    // WorkableLand alone; otherwise the current kinds run as they are. For
                    // example, WorkableLand plus another flag runs only WorkableLand.
                    DiagnosisKind diagKindPerimeter = (CurrentDiagnosis.HasFlag(DiagnosisKind.WorkableLand)) ? DiagnosisKind.WorkableLand : CurrentDiagnosis;
                    RunDiagnosis(DiagnosisContext.Plot, diagKindPerimeter);
                }

                // inputActionModule is non-null here, because modifiedPlotIds could only be built
                // from it. Only the emptiness of ModifiedSupplyIds matters to the callee.
                ReloadModifiedSupplies(inputActionModule.ModifiedSupplyIds);
                Manager.SaveExecutedDefault(this);

                // The amount kind is synced first, then the action columns of plots that are not
                // being edited are cleared so they reload with current costs.
                RefreshAmountKind();
                ComputeActionCosts();

                // For workable-land diagnosis, when the dialog was not cancelled, the action data
                // is reloaded again, but only for modified plots that appear among the diagnosis
                // error entities.
                if (CurrentDiagnosis.HasFlag(DiagnosisKind.WorkableLand))
                {
                    if (dialogResult != DialogResult.Cancel)
                    {
                        if (_diagnosisBusinessResult != null)
                        {
                            // Each error entity's "Id" value is cast to Guid, so a value of
                            // another type throws here. The query is deferred and is evaluated
                            // again for every modified plot id tested in the filter below.
                            var errorPlotIds = _diagnosisBusinessResult.EntitiesRef.Select(er => (Guid)er.IdEntity["Id"]);
                            var businessResult = new BusinessResult();
                            LoadActionData(modifiedPlotIds.Where(pId => errorPlotIds.Contains(pId)), businessResult, true);
                            CheckBusinessResult(businessResult);
                        }
                    }

                }

                // Map aspects are refreshed only in map mode and for the three themes listed. The
                // list covers every plot in the current list that has a map object, skipping
                // Guid.Empty.
                if (IsMapMode)
                {
                    if (CurrentTheme?.Theme == Theme.Automatic ||
                                CurrentTheme?.Theme == Theme.Diagnosis ||
                                CurrentTheme?.Theme == Theme.DrothingPractice)
                    {
                        //Update theme for selected Plots
                        RefreshMapAspects(CurrentItems.Select(item => item.MapObjectId).Where(item => item != Guid.Empty).ToList());
                    }
                }
            }
            else
            {
                // No plot information came back from the dialog, so only the amount kind is
                // resynced; diagnosis, costs and map are left alone.
                RefreshAmountKind();
            }

            // Reselects the action remembered by PrepareActionModal in update mode. If that action
            // is no longer in the list, FirstOrDefault yields null and null is passed to
            // MoveCurrentTo.
            if (!_currentActionId.IsNullOrEmpty())
            {
                // sélect previous action
                if (CurrentItems?.CurrentItem?.Actions?.IsNotNullOrEmpty() == true)
                {
                    CurrentItems.CurrentItem.Actions.MoveCurrentTo(CurrentItems.CurrentItem.Actions.FirstOrDefault(item => item.Id.IsEqual(_currentActionId)));
                }
            }

            // The flag is reset both at the start and at the end, so it is false when this method
            // returns, whatever the reload and diagnosis steps set it to.
            IsSpecificationWarningEverShown = false;
        }

        private void RefreshAmountKind()
        {
            // AmountKind is assigned only when the user setting differs from it, so equal values
            // cause no assignment.
            if (SettingsManager.GetSettings<ActionSettings>().ActionUserSettings.AmountKindId != (int)AmountKind)
            {
                AmountKind = (AmountKind)SettingsManager.GetSettings<ActionSettings>().ActionUserSettings.AmountKindId;
            }
        }

        private void ComputeActionCosts()
        {
            // Prevent the problem of supply costs not updated after choosing theme : Work
            foreach (var item in CurrentItems)
            {
                // Plots being edited keep their actions. For the others, the null set here makes
                // ActionsProperty_LoadingValueOnVisible load their actions again when shown,
                // because it skips only when Actions is non-null.
                if (!item.IsEditing)
                {
                    item.SetValueWithoutEdit(PlotView.ActionsProperty, null);
                }
            }
        }

        private void ReloadModifiedSupplies(HashSet<Guid> supplyIdsToRefresh)
        {
            // A null or empty set returns without refreshing. Otherwise the whole action list of
            // the current plot is refreshed; the ids themselves are not used to filter.
            if (supplyIdsToRefresh == null || !supplyIdsToRefresh.Any())
            {
                return;
            }

            CurrentItems.CurrentItem.Actions.Refresh();
        }

        /// <summary>
        /// Loads a plot's actions the first time the column becomes visible. It does nothing when
        /// there is no current plot or when its actions are already loaded.
        /// </summary>
        private void ActionsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<PlotView> e)
        {
            var plot = CurrentItems.CurrentItem;
            if (plot == null || plot.Actions != null)
            {
                return;
            }

            if (!plot.IsAdding)
            {
                // The wait cursor is stopped in the finally block, so it is cleared even when
                // loading or a check throws.
                Hourglass.StartWait();

                try
                {
                    var businessResult = new BusinessResult();
                    LoadActionData(new HashSet<Guid> { CurrentItems.CurrentItem.Id }, businessResult, false);
                    CheckBusinessResult(businessResult);

                    // Loads lookup data at average level for every plot that shares an action with
                    // the current plot, ignoring the loading threshold.
                    var filter = new LookupPlotFilter
                    {
                        LoadingLevel = LoadingLevel.Average,
                        RespectThreshold = false,
                        IdsToLoad = new HashSet<Guid>(plot.Actions.SelectMany(item => item.ActionPlots).Select(item => item.PlotId))
                    };
                    // The returned entities are not used here; only the business result is
                    // checked.
                    LookupPlotDataProvider.GetEntities(filter, out businessResult);
                    CheckBusinessResult(businessResult);

                }
                finally
                {
                    Hourglass.StopWait();
                }
            }
            // 2 : la parcelle est en création
            else if (plot.IsAdding)
            {
                // An empty collection for a plot being created avoids any server call, and it also
                // makes the null check at the top skip later loads.
                plot.SetValueWithoutEdit(PlotView.ActionsProperty, new ActionCollection());
            }
        }

        private void ActionSummaryProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<ActionView> e)
        {
            // The summary is built only on first display. After InitActionSynthesis, the entity
            // gets a new ActionSummary unless businessResult holds violations, in which case they
            // are thrown.
            if (e.ParentView.ActionSummary == null)
            {
                Hourglass.StartWait();
                BusinessResult businessResult = new BusinessResult();

                InitActionSynthesis(e.ParentView);

                Hourglass.StopWait();

                if (!businessResult.HasViolations())
                {
                    e.ParentView.Entity.ActionSummary = new ActionSummary();
                }
                else
                {
                    ThrowBusinessResult(businessResult);
                }
            }
        }
        
        #region Action suppression

        private void ActionsProperty_PreviewDeleteItems(object sender, PreviewDeleteItemsEventArgs<ActionView> e)
        {
            // A failed save marks the event handled and stops the deletion.
            if (!Manager.SaveExecutedDefault(this))
            {
                e.Handled = true;
                return;
            }

            // The custom dialog appears when one selected action is shared by several supports
            // (for example SupportsCount 3) or when more than one action is selected. A single
            // action with one support goes to the default delete path in the else branch.
            if ((CurrentItems.CurrentItem.Actions.SelectedItems.Count == 1 && CurrentItems.CurrentItem.Actions.CurrentItem.SupportsCount > 1)
                || CurrentItems.CurrentItem.Actions.SelectedItems.Count > 1)
            {
                var removeSupportFromAction = new DialogButtonDescription
                {
                    Button = DialogHostFlags.AcceptButton,
                    Content = ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.DeletePlotFromAction"),
                    IsDefault = false,
                    WindowDialogResult = true
                };

                var cancelRemoveAction = new DialogButtonDescription
                {
                    Button = DialogHostFlags.ThirdButton,
                    Content = ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.CancelDeleteAction"),
                    IsDefault = true,
                    WindowDialogResult = true,
                    IsCancel = true
                };

                // The accept button (remove this plot from the actions) always comes first; each
                // branch then adds its own alternate button and the cancel button.
                var buttons = new DialogButtonDescriptionCollection { removeSupportFromAction };

                var result = DialogResult.None;

                if (CurrentItems.CurrentItem.Actions.SelectedItems.Count == 1 && CurrentItems.CurrentItem.Actions.CurrentItem.SupportsCount > 1)
                {
                    var removeAction = new DialogButtonDescription
                    {
                        Button = DialogHostFlags.AlternateButton,
                        Content = ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.DeleteAction"),
                        IsDefault = false,
                        WindowDialogResult = true
                    };

                    buttons.Add(removeAction);
                    buttons.Add(cancelRemoveAction);

                    // The confirmation text is formatted with the action's support count and the
                    // plot name. Cancel is the result when the dialog is dismissed.
                    result = DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.DeleteActionFromPlotConfirmation", CurrentItems.CurrentItem.Actions.CurrentItem.SupportsCount, CurrentItems.CurrentItem.PlotDescription.Name), buttons, DialogResult.Cancel);
                }
                // else if multiselection
                else if (CurrentItems.CurrentItem.Actions.SelectedItems.Count > 1)
                {
                    var removeAction = new DialogButtonDescription
                    {
                        Button = DialogHostFlags.AlternateButton,
                        Content = ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.DeleteActions"),
                        IsDefault = false,
                        WindowDialogResult = true
                    };

                    buttons.Add(removeAction);
                    buttons.Add(cancelRemoveAction);

                    result = DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.DeleteActionsFromPlotConfirmation", CurrentItems.CurrentItem.Actions.SelectedItems.Count, CurrentItems.CurrentItem.PlotDescription.Name), buttons, DialogResult.Cancel);
                }

                // Cancel, or any other result, matches no case and deletes nothing. e.Handled is
                // still set afterwards, so the default deletion never runs.
                switch (result)
                {
                    // Supprimer la parcelle de l'action
                    case DialogResult.AcceptButton:
                        // Removes only this plot's support from each selected action, as a
                        // treated-area deletion, so the actions remain on their other supports.
                        var supportIds = new List<Guid> { CurrentItems.CurrentItem.SupportId };
                        var actionIds = new List<Guid>(CurrentItems.CurrentItem.Actions.SelectedItems.Select(action => action.Id));
                        ServiceProviderHelper<IInputActionService>.Instance.DeleteActionSupports(supportIds, actionIds, DeleteKinds.TreatedArea, ActionStatuses.None, out BusinessResult businessResult);

                        if (CheckBusinessResult(businessResult))
                        {
                            // update action detail
                            ActionSupportUIHelper.UpdateActionDetailAfterSupportRemoved<PlotView>(e.DeleteItems, CurrentItems);
                            // Every plot linked to the deleted rows gets its cartographic info
                            // reloaded. Diagnosis is rerun only with full diagnosis-column rights
                            // and a technical or rules category.
                            var plotIds = new HashSet<Guid>(e.DeleteItems.SelectMany(item => item.ActionPlots).Select(item => item.PlotId));
                            ReloadProperties(plotIds, PlotInfoLevels.GetCartographicInfo);

                            if (DisplayDiagnosisColumn == RightType.All)
                            {
                                if (CurrentDiagnosisCategory == DiagnosisCategory.Technical || CurrentDiagnosisCategory == DiagnosisCategory.Rules)
                                {
                                    RunDiagnosis(DiagnosisContext.Plot, DiagnosisKind.None);
                                }
                            }
                        }

                        // The stock helper receives the action ids whether or not
                        // CheckBusinessResult succeeded.
                        UpdateStockUIHelper.UpdatedActions(actionIds, Context);
                        break;

                    // supprimer l'intervention \ Supprimer les interventions
                    case DialogResult.AlternateButton:
                        // Deletes the selected actions entirely for all their supports; the rows
                        // are removed from the display only when the check passes.
                        var deleteActionIds = CurrentItems.CurrentItem.Actions.SelectedItems.Select(item => item.Id).ToList();
                        ServiceProviderHelper<IInputActionService>.Instance.DeleteActions(deleteActionIds, ActionDeleteMode.All, out businessResult);

                        if (CheckBusinessResult(businessResult))
                        {
                            DeleteVisualActions(e.DeleteItems);
                        }

                        break;
                }

                e.Handled = true;
            }
            else
            {
                ((ListPropertyDescriptor<Common.Parcels.Plot.Plot, PlotView, Common.Action.Action, ActionView, ListView<ActionView>>)PlotView.ActionsProperty).DeleteRequestMessage += ActionsProperty_DeleteRequestMessage;
                // Before this, ActionsProperty_DeleteRequestMessage is attached so the
                // descriptor's confirmation text is empty. The delete manager's return value
                // decides e.Handled, and any violations are thrown.
                e.Handled = new PlotActionDeleteManager(e.DeleteItems).TryDeleteEntities(out BusinessResult businessResult);
                if (businessResult.HasViolations())
                {
                    ThrowBusinessResult(businessResult);
                }
            }
        }

        private void ActionsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<ActionView> e)
        {
            e.Message = string.Empty;
        }

        private void ActionsProperty_DeleteItems(object sender, DeleteItemsEventArgs<ActionView> e)
        {
            // Removes the deleted action rows from the display, as the alternate-button path does
            // after a successful deletion.
            DeleteVisualActions(e.DeleteItems);
        }
        #endregion
    }
}
