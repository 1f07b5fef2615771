/*
 * Handles the fertilization module's commands for adding, updating, duplicating and splitting
 * actions on plots, editing a plot's previous-input fertilizers through a supply lookup, and
 * showing the P EMC information message. Update, duplicate and split share one can-execute check
 * on the current plot, and update and duplicate pass its current action entity to
 * ActionModalExecute along with a mode-specific helper. Splitting opens a modal form, then
 * refreshes the plots whose support the split action covered, recomputes their results and adjusts
 * effluent stock. The fertilizer lookup runs in a fixed order: PreShowSuppliesLookupCommand checks
 * the list and returns the current ids, the lookup is shown, and PostShowSuppliesLookupCommand
 * reconciles the list with what the user picked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.ActionModalHelper;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Action.Split;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module de saisie des fertilisations.
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, Parcels.Plot.IEnvironmentInfo, Lanlavik.PV.Core.Action.IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region Action commands

        #region AddActionCommand

        /// <summary>
        /// Add a new action
        /// </summary>
        private static void AddActionCommandProperty_Execute(Object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // The tab index is set before the check, so it changes whether the add modal opens or
            // the warning is shown.
            e.EntityView.CurrentTabControlIndex = 10;
            // Adding is blocked if any selected plot has a description whose UnknownMethodCause is
            // not None; selected plots without a description never block.
            if (!e.EntityView.CurrentItems.SelectedItems.Any(item => item.FertiPlotDescription is not null && item.FertiPlotDescription.UnknownMethodCause != UnknownMethodCause.None))
            {
                // No entity is passed because an add starts from scratch, unlike update and
                // duplicate.
                e.EntityView.ActionModalExecute(ActionModes.ADD, new AddActionModalHelper<InputFertiModule, FertiPlot, FertiPlotView>(), null);
            }
            else
            {
                // The warning is put in a fresh BusinessResult only so that CheckBusinessResult
                // can display it.
                BusinessResult currentProductionsResult = new BusinessResult();
                currentProductionsResult.AddWarning(BusinessErrorKinds.ApplicationBase, "Core.Fertilizing.Message.AddActionWarning");
                e.EntityView.CheckBusinessResult(currentProductionsResult);
            }
        }

        #endregion AddActionCommand

        #region UpdateActionCommand

        /// <inheritdoc cref="UpdateActionCommandProperty" />
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.Actions.SelectionState")]
        [DependOn("CurrentItems.CurrentItem.Actions.IsEmpty")]
        public ViewCommand UpdateActionCommand => GetValue(UpdateActionCommandProperty);

        /// <summary>
        /// Can update current action
        /// </summary>
        private static void UpdateActionCommandProperty_CanExecute(Object sender, ViewCommandCanExecuteEventArgs<InputFertiModule> e)
        {
            // Update, duplicate and split all use this same check, and the DependOn attributes
            // re-run it when the current plot, the action selection or the action list's emptiness
            // changes.
            e.CanExecute = ActionSupportUIHelper.CanUpdateOrDuplicateOrSplitAction(e.EntityView.CurrentItems.CurrentItem);
        }

        /// <summary>
        /// Open update action module
        /// </summary>
        private static void UpdateActionCommandProperty_Execute(Object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // Reads the current action of the current plot directly and depends on CanExecute
            // having passed for that plot.
            e.EntityView.ActionModalExecute(ActionModes.UPDATE, new UpdateActionModalHelper<InputFertiModule, FertiPlot, FertiPlotView>(), e.EntityView.CurrentItems.CurrentItem.Actions.CurrentItem.Entity);
        }

        #endregion UpdateActionCommand

        #region DuplicateActionCommand

        /// <inheritdoc cref="DuplicateActionCommandProperty" />
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.Actions.SelectionState")]
        [DependOn("CurrentItems.CurrentItem.Actions.IsEmpty")]
        public ViewCommand DuplicateActionCommand => GetValue(DuplicateActionCommandProperty);

        /// <summary>
        /// Can duplicate current action
        /// </summary>
        private static void DuplicateActionCommandProperty_CanExecute(Object sender, ViewCommandCanExecuteEventArgs<InputFertiModule> e)
        {
            e.CanExecute = ActionSupportUIHelper.CanUpdateOrDuplicateOrSplitAction(e.EntityView.CurrentItems.CurrentItem);
        }

        /// <summary>
        /// duplicate current action
        /// </summary>
        private static void DuplicateActionCommandProperty_Execute(Object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // DuplicationCount is set to 1, so the modal starts with a single copy of the current
            // action.
            e.EntityView.ActionModalExecute(ActionModes.DUPLICATE, new DuplicateActionModalHelper<InputFertiModule, FertiPlot, FertiPlotView> { DuplicationCount = 1 }, e.EntityView.CurrentItems.CurrentItem.Actions.CurrentItem.Entity);
        }

        #endregion DuplicateActionCommand

        #region SplitActionCommand

        /// <inheritdoc cref="SplitActionCommandProperty" />
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.Actions.SelectionState")]
        [DependOn("CurrentItems.CurrentItem.Actions.IsEmpty")]
        public ViewCommand SplitActionCommand => GetValue(SplitActionCommandProperty);

        /// <summary>
        /// Can split current action
        /// </summary>
        private static void SplitActionCommandProperty_CanExecute(Object sender, ViewCommandCanExecuteEventArgs<InputFertiModule> e)
        {
            e.CanExecute = ActionSupportUIHelper.CanUpdateOrDuplicateOrSplitAction(e.EntityView.CurrentItems.CurrentItem);
        }

        /// <summary>
        /// split current action
        /// </summary>
        private static void SplitActionCommandProperty_Execute(Object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            e.EntityView.SplitCurrentAction();
        }

        /// <summary>
        /// Runs the split dialog and then brings the plots and stocks in line with what it created.
        /// Nothing after the dialog runs unless the load succeeded and at least one new action came
        /// back.
        /// </summary>
        private void SplitCurrentAction()
        {
            using (SplitActionForm form = new SplitActionForm(CommonStates.OpenFromFertiPlot))
            {
                // The module's current advice is handed to the form before LoadData is called.
                form.Module.ActionModule.Advice = CurrentAdvice;
                BusinessResult result = form.LoadData(this.CurrentItems.CurrentItem.Actions.CurrentItem.Id, this.FertiPlotFilter.DefaultFilterSettings.Clone());
                this.CheckBusinessResult(result);

                // A failed load has already been shown by CheckBusinessResult, so the method only
                // returns without opening the dialog.
                if (!result.IsSuccess)
                {
                    return;
                }

                form.ShowDialog();
                // An empty NewActions list means no split was made, so no plot or stock is
                // touched.
                if (form.Module.NewActions.Count == 0)
                {
                    return;
                }

                // The supports of the original action's plots identify which rows of this module
                // the split affected.
                HashSet<Guid> affectedSupportIds = new HashSet<Guid>(form.Module.OriginalAction.ActionPlots.Select(item => item.SupportId));
                foreach (FertiPlotView item in this.CurrentItems)
                {
                    if (affectedSupportIds.Contains(item.SupportId))
                    {
                        // Each affected row's Actions value is set to null without opening an edit
                        // on the row.
                        item.SetValueWithoutEdit<FertiPlotView, Lanlavik.PV.Common.Action.Action, ActionView, ListView<ActionView>>(FertiPlotView.ActionsProperty, null);
                    }
                }

                // Only the entities of affected rows are collected, so the update and compute
                // steps below are limited to those plots.
                FertiPlotCollection fertiPlotCollection = new FertiPlotCollection(
                    this.CurrentItems.Where(item => affectedSupportIds.Contains(item.SupportId))
                        .Select(item => item.Entity));

                result = new BusinessResult();
                // Errors and warnings from updating the plot results are gathered in a new result
                // and shown right after.
                this.UpdateActionFertiPlotResult(fertiPlotCollection, result);
                this.CheckBusinessResult(result);

                this.UpdateMainFertiPlots(fertiPlotCollection);
                // Compute runs only if an affected plot uses a CAPSW method; a missing description
                // or N result passes a null method code to the rule.
                if (fertiPlotCollection.Exists(item => FertiMethodRule.IsCAPSWMethod(item.FertiPlotDescription?.FertiPlotNResult?.MethodCode)))
                {
                    this.Compute();
                }

                // Stock is adjusted in two passes by ProdFactId: the original action's quantities
                // are summed and passed as positive values, then the new actions' quantities are
                // passed negated. For example, a product of 30 split into 10 and 20 gives +30,
                // then -30, so its net change is zero.
                var supplyDic = form.Module.OriginalAction.ActionSupplies.SelectMany(item => item.ActionSupportProdFacts)
                .GroupBy(item => item.ProdFactId)
                .Select(g => Tuple.Create(g.Key, g.Sum(item => item.Quantity)));

                this.UpdateEffluentStock(supplyDic);

                supplyDic = form.Module.NewActions.SelectMany(item => item.ActionSupplies).SelectMany(item => item.ActionSupportProdFacts)
                .GroupBy(item => item.ProdFactId)
                .Select(g => Tuple.Create(g.Key, -g.Sum(item => item.Quantity)));
                this.UpdateEffluentStock(supplyDic);
            }
        }
        #endregion SplitActionCommand

        #endregion Action commands

        #region PreviousInput Commands

        #region Fertilizers

        /// <inheritdoc cref="ShowSuppliesLookupCommandProperty" />
        public ViewCommand ShowSuppliesLookupCommand => GetValue(ShowSuppliesLookupCommandProperty);

        /// <summary>
        /// Shows a lookup containing all the fertilizers that can be used
        /// </summary>
        private static void ShowSuppliesLookupCommandProperty_Execute(Object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // A null result means the list is missing or has an invalid row, so the lookup does
            // not open.
            var previousFertilizers = e.EntityView.PreShowSuppliesLookupCommand();
            if (previousFertilizers is null)
            {
                return;
            }

            // The lookup allows several selections and starts with the fertilizers already in the
            // list checked.
            LookupHelper helper = LookupHelper.CreateHelper(e.EntityView);
            helper.KindId = "LookupSupplyModal";

            helper.IsMultiSelection = true;
            helper.SelectedKeys = previousFertilizers;

            // The Initialize handler is attached only around Show and removed right after, so it
            // does not stay subscribed to this helper's events.
            LookupSupplyModule.LookupEvents[helper].Initialize += e.EntityView.InitializeLookupSupplyModal;
            helper.Show();
            LookupSupplyModule.LookupEvents[helper].Initialize -= e.EntityView.InitializeLookupSupplyModal;
            // SelectedKeys is cast to List<Guid> to compare the user's final selection with the
            // list as it was before the lookup.
            e.EntityView.PostShowSuppliesLookupCommand(previousFertilizers, (List<Guid>)helper.SelectedKeys);
        }

        /// <summary>
        /// Gets all the Fertilizers Currently in the PreviousInput
        /// </summary>
        /// <returns>The fertilizers in the PreviousInput</returns>
        internal List<Guid> PreShowSuppliesLookupCommand()
        {
            // Returns null when there is no current plot or it has no previous-input fertilizer
            // list.
            if (CurrentItems?.CurrentItem?.PreviousInputDescription.PreviousInputFertilizers is null)
            {
                return null;
            }

            // A single row with an ERROR-level violation stops the lookup from opening.
            foreach (PreviousInputFertilizerView item in this.CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers)
            {
                if (item.HasPropertiesViolation(BusinessViolationLevel.ERROR))
                {
                    return null;
                }
            }

            // La liste est en mode édit avec une nouvelle instance
            if (this.CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem is not null && this.CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem.IsAdding)
            {
                // Le fertilizant n'est pas sélectionné dans la liste, annulation de l'ajout
                if (this.CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem.FertilizerId.IsNullOrEmpty())
                {
                    this.CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem.CancelEdit();
                }
                else if (!this.CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem.Validate(CultureInfo.CurrentCulture))
                {
                    return null;
                }
            }

            // Rows with no fertilizer chosen are left out of the returned ids.
            return this.CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.Where(item => !item.FertilizerId.IsNullOrEmpty()).Select(item => item.FertilizerId).ToList();
        }

        /// <summary>
        /// Modifies the Fertilizer List based after getting results
        /// </summary>
        /// <param name="previousFertilizers">Previous List of Fertilizers</param>
        /// <param name="selectedKeys">SelectedKeys from the lookup</param>
        internal void PostShowSuppliesLookupCommand(List<Guid> previousFertilizers, List<Guid> selectedKeys)
        {
            // SequenceEqual also compares order, so a reordered but equal selection goes on
            // through the rest of the method, where it adds and removes nothing.
            if (previousFertilizers.SequenceEqual(selectedKeys))
            {
                return;
            }

            // The wait cursor covers only the adding of new rows.
            Hourglass.StartWait();
            // Each newly picked id gets its own row: Add makes the new row current and
            // FertilizerId is then set on it. With {A, B} before and {B, C} picked, C is added
            // here and A is removed below.
            foreach (var item in selectedKeys.Except(previousFertilizers))
            {
                this.CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.Add();
                this.CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem.FertilizerId = item;
            }

            // EndEdit is called only on the current row, which is the last one added when anything
            // was added.
            this.CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem.EndEdit();
            Hourglass.StopWait();

            // Suppression des fertilizants qui on été enlevé
            foreach (var item in this.CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.Where(item => !selectedKeys.Contains(item.FertilizerId)).ToList())
            {
                this.CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.Remove(item);
            }
        }

        #endregion Fertilizers

        #endregion PreviousInput Commands

        #region EMCInfo

        /// <inheritdoc cref="GetPEMCInfoCommandProperty" />
        public ViewCommand GetPEMCInfoCommand => GetValue(GetPEMCInfoCommandProperty);

        /// <summary>
        /// Shows the PEMC Info Message
        /// </summary>
        private static void GetPEMCInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // This "no EMC info" message stays unless every condition below holds.
            var message = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.NoEMCInfo");

            var item = e.EntityView.CurrentItems.CurrentItem;
            // The message is only computed when the plot has a P result and a P2O5 soil content, a
            // soil kind, a content unit and an analysis kind are all set.
            if (item is not null && item.FertiPlotDescription is not null && item.FertiPlotDescription.FertiPlotPResult is not null)
            {
                if (item.FertiPlotDescription.P2O5SoilContent.HasValue)
                {
                    if (item.FertiPlotDescription.SoilKindId.HasValue)
                    {
                        if (item.FertiPlotDescription.P2O5SoilContentUnitId.HasValue)
                        {
                            if (item.FertiPlotDescription.P2O5AnalysisKindId.HasValue)
                            {
                                message = PFertilizingRule.GetEMCInformationMessage(item.FertiPlotDescription.FertiPlotPResult.UpdatingEntity);
                            }
                        }
                    }
                }
            }

            // The information box is shown in every case, with either the computed message or the
            // default one.
            DialogBox.ShowInformation(message, MessageBoxButton.OK);
        }

        #endregion EMCInfo

        #region GetKEMCInfo

        /// <inheritdoc cref="GetKEMCInfoCommandProperty" />
        public ViewCommand GetKEMCInfoCommand => GetValue(GetKEMCInfoCommandProperty);

        #endregion GetKEMCInfo
    }
}
