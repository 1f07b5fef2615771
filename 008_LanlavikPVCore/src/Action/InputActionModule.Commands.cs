/*
 * Command handlers for an action-entry module: completing the selected actions, choosing a
 * supply's target through a single-choice lookup, and adding or removing plots on the current
 * action through a plot lookup or a plot-group lookup. The handlers are static and reach the
 * module through e.EntityView, reading its CurrentItems selection and current item. Completion
 * asks the host for confirmation by raising NeedRealizationDialogBox. Both plot commands stop when
 * any plot has an error-level violation. They then compare the plot ids before and after the
 * lookup and pass any difference to AddRemovePlotsToAction. UpdateSupportsOnProdFacts clears the
 * current action's dependent collections when its plot changes farm group or botanical species.
 */
#region Usings

using Lanlavik.Data;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
#endregion

namespace Lanlavik.PV.Core.Action
{
	public partial class InputActionModule : PVModule<Lanlavik.PV.Common.Action.Action, InputAction.ActionView>, ICropProvider
    {
        #region Events

        /// <inheriteddoc>
        /// <summary>
        /// Occurs when the module need show a dialog box.
        /// </summary>
        /// </inheriteddoc>
        public event EventHandler<DialogBoxEventArgs> NeedRealizationDialogBox;

        /// <summary>
        /// Raises NeedRealizationDialogBox synchronously and returns the Result that subscribers
        /// wrote into the event args. With no subscriber it returns Cancel, so the realize command
        /// below then completes nothing when an OnGoing action is selected.
        /// </summary>
        private MessageBoxResult OnNeedRealizationDialogBox(string resource, string[] parameters)
        {
            if (NeedRealizationDialogBox != null)
            {
                DialogBoxEventArgs e = new DialogBoxEventArgs();
                e.Resource = resource;
                e.Parameters = parameters;
                NeedRealizationDialogBox(this, e);
                // Result is read only after every subscriber has run, so a subscriber must set it
                // before returning.
                return e.Result;
            }
            return MessageBoxResult.Cancel;
        }
      #endregion

        #region Realize Command

        // This method will be called when the UI need to see if the 'RealizeActionCommand' is currently CanExecute or not
        private static void RealizeActionCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
            // Starts as false, so a missing selection, or one that holds only closed actions,
            // disables the command.
            e.CanExecute = false;
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.SelectedItems != null)
            {
                foreach (var actionView in e.EntityView.CurrentItems.SelectedItems)
                {
                    // Status ids are compared with the enum's string value converted to int, so
                    // that string must be numeric or Convert.ToInt32 throws. For example, one New
                    // action among Completed ones is enough to enable the command.
                    if (actionView.ActionDescription.ActionStatusId == Convert.ToInt32(ActionStatuses.New.StringValueOf(), CultureInfo.InvariantCulture)
                        || actionView.ActionDescription.ActionStatusId == Convert.ToInt32(ActionStatuses.OnGoing.StringValueOf(), CultureInfo.InvariantCulture))
                    {
                        e.CanExecute = true;
                        return;
                    }
                }
            }
        }

        // This method will be called when the UI need to to execute the 'RealizeActionCommand' object
        private static void RealizeActionCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            // Shared by every LoadActionDetail call in the loop below.
            BusinessResult result = new BusinessResult();

            try
            {
                // Pending edits are saved first; if that save does not succeed, no status is
                // changed.
                if (e.EntityView.Manager.SaveExecutedDefault(sender))
                {
                    bool displayConfirmMessageBox = false;
                    // Confirmation is needed only when at least one selected action is OnGoing; a
                    // selection of only New actions is completed without asking.
                    displayConfirmMessageBox = e.EntityView.CurrentItems.SelectedItems.FirstOrDefault(
                            item => item.ActionDescription.ActionStatusId == Convert.ToInt32(ActionStatuses.OnGoing.StringValueOf(), CultureInfo.InvariantCulture)) != null;

                    string confirmText = "Core.Action.InputActionForm.ConfirmActionRealization";
                    // The count passed to the message includes every selected item, even those the
                    // loop will skip because they are already closed.
                    string[] tmp = new string[] { e.EntityView.CurrentItems.SelectedItems.Count.ToString(CultureInfo.InvariantCulture) };
                    // Short-circuits, so the dialog is raised only when displayConfirmMessageBox
                    // is true; any answer other than OK skips the whole loop.
                    if ((displayConfirmMessageBox == false) ||
                        (e.EntityView.OnNeedRealizationDialogBox(confirmText, tmp) == MessageBoxResult.OK))
                    {
                        foreach (ActionView actionView in e.EntityView.CurrentItems.SelectedItems)
                        {
                            // On ne réalise que les actions encore ouvertes
                            if (actionView.ActionDescription.ActionStatusId == Convert.ToInt32(ActionStatuses.New.StringValueOf(), CultureInfo.InvariantCulture)
                                || actionView.ActionDescription.ActionStatusId == Convert.ToInt32(ActionStatuses.OnGoing.StringValueOf(), CultureInfo.InvariantCulture))
                            {
                                // Loads every detail level of the action before it enters edit
                                // mode and its status is set to Completed.
                                e.EntityView.LoadActionDetail(actionView, ActionInfoLevels.All, null, result);
                                actionView.ActionDescription.BeginEdit();
                                actionView.ActionDescription.ActionStatusId = Convert.ToInt32(ActionStatuses.Completed.StringValueOf(), CultureInfo.InvariantCulture);
                            }
                        }
                        // A second save persists the new statuses; Handled becomes true only when
                        // this save fails.
                        e.Handled = !e.EntityView.Manager.SaveExecutedDefault(sender);
                    }
                }
            }
            finally
            {
                // Runs even when a save fails or throws, so CheckStartingDate is always left true
                // after the command.
                e.EntityView.CheckStartingDate = true;
            }
        }

        #endregion

        #region ShowTargetLookup Command

        /// <inheriteddoc/>
        public ViewCommand ShowTargetLookupCommand
        {
            // Returns the command stored under ShowTargetLookupCommandProperty.
            get { return this.GetValue(ShowTargetLookupCommandProperty); }
        }

        /// <summary>
        /// Does nothing unless there is a current action with a current supply; the target is
        /// written only to that one supply.
        /// </summary>
        private static void ShowTargetLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            if (e.EntityView.CurrentItems != null
                          && e.EntityView.CurrentItems.CurrentItem != null)
            {
                if (e.EntityView.CurrentItems.CurrentItem.ActionSupplies != null
                    && e.EntityView.CurrentItems.CurrentItem.ActionSupplies.CurrentItem != null)
                {
                    // Creation of the lookup
                    LookupHelper lookupHelper = LookupHelper.CreateHelper(e.EntityView);
                    // Only one target can be chosen, so only SelectedKeys[0] is used afterwards.
                    lookupHelper.KindId = "LookupActionSupplyTargetModal";
                    lookupHelper.IsMultiSelection = false;
                    // Hooks the module's InputActionModule_Initialize to this helper's Initialize
                    // event before the lookup is shown.
                    LookupActionSupplyTargetModule.LookupEvents[lookupHelper].Initialize += e.EntityView.InputActionModule_Initialize;

                    // init current targetId
                    var ActionSupplyTargetId = e.EntityView.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupplyTargetId;
                    var targets = new List<EntityKey> { ActionSupplyTargetId };
                    // The list is always built, but it is used as the preselection only when the
                    // supply already has a target; otherwise the lookup opens with nothing
                    // selected.
                    if (ActionSupplyTargetId != null)
                    {
                        lookupHelper.SelectedKeys = targets;
                    }

                    // Show the lookup
                    lookupHelper.Show();

                    // Get the targetId selected and assign it to current Supply
                    if (lookupHelper.SelectedKeys != null && lookupHelper.SelectedKeys.Count > 0  && (lookupHelper.SelectedKeys != (System.Collections.IList)targets))
                    {
                        // The check above compares references: if the lookup still holds the same
                        // list instance that was passed in, nothing is assigned. The key is cast
                        // with as, so a non-EntityKey entry yields null.
                        EntityKey selectedTargetId = lookupHelper.SelectedKeys[0] as EntityKey;

                        // Need to call the BeginEdit() only if if we are NOT currently in edit mode.
                        if (!e.EntityView.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.IsEditing)
                            e.EntityView.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.BeginEdit();
                        // BeginEdit is called only when the supply is not already editing, so an
                        // edit that is in progress is not restarted.
                        e.EntityView.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupplyTargetId = selectedTargetId;
                    }
                }
            }
        }

        #endregion


        #region ShowPlotLookup Command

        /// <inheriteddoc/>
        public ViewCommand ShowPlotLookupCommand
        {
            get { return this.GetValue(ShowPlotLookupCommandProperty); }
        }

        /// <summary>
        /// Opens a multi-selection plot lookup preloaded with the action's current plots, and
        /// commits only a changed selection.
        /// </summary>
        private static void ShowPlotLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.ActionPlots != null)
            {
                // If there is any property violation, don't add/remove any plots and show the plot lookup.
                foreach (ActionPlotView actionPlot in e.EntityView.CurrentItems.CurrentItem.ActionPlots)
                {
                    // Any error-level violation on any plot silently cancels the whole command.
                    if (actionPlot.HasPropertiesViolation(BusinessViolationLevel.Error))
                        return;
                }

                // Cancel editing empty action plot and validate editing action plot.
                if (e.EntityView.CurrentItems.CurrentItem.ActionPlots.CurrentItem != null)
                {
                    // A current row without a PlotId is discarded with CancelEdit; a row with a
                    // plot that fails validation stops the command.
                    if (e.EntityView.CurrentItems.CurrentItem.ActionPlots.CurrentItem.PlotId.IsNullOrEmpty())
                        e.EntityView.CurrentItems.CurrentItem.ActionPlots.CurrentItem.CancelEdit();
                    else if (!e.EntityView.CurrentItems.CurrentItem.ActionPlots.CurrentItem.Validate(CultureInfo.CurrentCulture))
                    {
                        // Abord if the current plot has an error
                        return;
                    }
                }

                // Ids of plots that have a PlotId, in collection order. This list is both the
                // lookup's preselection and the baseline for spotting changes.
                var actionPlotsId =
                    e.EntityView.CurrentItems.CurrentItem.ActionPlots.Where(actionPlot => !actionPlot.PlotId.IsNullOrEmpty())
                        .Select(actionPlot => actionPlot.PlotId)
                        .ToList();

                // --  Load the lookup --

                // Creation of the helper
                LookupHelper lookupHelper = LookupHelper.CreateHelper(e.EntityView);
                lookupHelper.KindId = "PlotModalLookupKind";
                lookupHelper.IsMultiSelection = true;
                // The baseline list instance itself becomes the preselection.
                lookupHelper.SelectedKeys = actionPlotsId;
                // We need to inform the lookup th choose what filter is to be applied
                LookupPlotModule.LookupEvents[lookupHelper].Initialize += e.EntityView.InitializeLookupPlot_Selector;

                lookupHelper.Show();
                // Unhooked as soon as Show returns, so repeated runs do not pile up Initialize
                // handlers.
                LookupPlotModule.LookupEvents[lookupHelper].Initialize -= e.EntityView.InitializeLookupPlot_Selector;
                
                // If nothing was chosen or nothing changed, do not commit the changes to server
                if (lookupHelper.SelectedKeys == null || actionPlotsId.SequenceEqual((List<Guid>)lookupHelper.SelectedKeys))
                    return;

                // Reached only when the returned keys differ from the baseline element by element.
                // SequenceEqual depends on order, so [A,B] against [B,A] counts as a change. The
                // cast assumes the lookup returns a List<Guid>.
                AddRemovePlotsToAction(e, (List<Guid>)lookupHelper.SelectedKeys, actionPlotsId, true);
            }
        }

        #endregion

        

        #region ShowPlotModalLookup Command

        /// <inheriteddoc/>
        public ViewCommand ShowPlotsGroupLookupCommand
        {
            get { return this.GetValue(ShowPlotsGroupLookupCommandProperty); }
        }

        /// <summary>
        /// Group-based variant of the plot lookup: it applies the same checks, also records a
        /// timing trace event, and commits only a non-empty, changed plot list.
        /// </summary>
        private static void ShowPlotsGroupLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            // The null-conditional chain returns when there is no selection, no current action, or
            // no plot collection.
            if (e.EntityView.CurrentItems?.CurrentItem?.ActionPlots == null)
                return;

            // If there is any property violation, don't add/remove any plots and show the plot lookup.
            if (e.EntityView.CurrentItems.CurrentItem.ActionPlots.Any(actionPlot => actionPlot.HasPropertiesViolation(BusinessViolationLevel.Error)))
                return;
            
            // Same handling of the current row as the plot lookup: an empty row is cancelled, and
            // an invalid one stops the command.
            var currentActionPlot = e.EntityView.CurrentItems.CurrentItem.ActionPlots.CurrentItem;
            if (currentActionPlot != null)
            {
                if (currentActionPlot.PlotId.IsNullOrEmpty())
                    currentActionPlot.CancelEdit();
                else if (!currentActionPlot.Validate(CultureInfo.CurrentCulture))
                {
                    // Abord if the current plot has an error
                    return;
                }
            }

            // This timestamp and timestampClose bracket the lookup. They are traced in the
            // round-trip "O" format as UTC instants.
            var timestampOpen = DateTime.UtcNow;

            // Save plots to freeze them
            var selectedPlotIdsBeforeShow =
                e.EntityView.CurrentItems.CurrentItem.ActionPlots.Where(actionPlot => !actionPlot.PlotId.IsNullOrEmpty())
                             .Select(actionPlot => actionPlot.PlotId)
                             .ToList();

            // Its result plays the same role as the plot lookup's SelectedKeys: the full new plot
            // list, compared with the list taken before the lookup.
            var selectedPlotIdsAfterShow = InitializeAndRetrievePlotsFromGroups(e.EntityView);

            var timestampClose = DateTime.UtcNow;

            var traceParameters = new TraceEventParameters();
            traceParameters.SetProperty("OpenTimestamp", timestampOpen.ToString("O"));
            traceParameters.SetProperty("CloseTimestamp", timestampClose.ToString("O"));
            // The traced count is the size of the returned list, not the number of plots that were
            // added.
            traceParameters.SetProperty("PlotsAddedFromGroup", selectedPlotIdsAfterShow.Count.ToString());

            // Tracked every time the lookup returns, even when nothing is committed afterwards.
            Lanlavik.Diagnostics.Trace.TrackEvent("Lanlavik.PV.Core.Action.InputActionModule.ShowPlotsGroupLookupCommand", traceParameters);

            // An empty result returns at once, so this command cannot remove every plot from an
            // action.
            if (selectedPlotIdsAfterShow.Count == 0)
            {
                return;
            }
            
            // If nothing changed, do not commit the changes to server
            if (selectedPlotIdsBeforeShow.SequenceEqual(selectedPlotIdsAfterShow))
                return;

            // Same call as the plot lookup, except that the final argument is false instead of
            // true.
            AddRemovePlotsToAction(e, selectedPlotIdsAfterShow, selectedPlotIdsBeforeShow, false);
        }
        #endregion

        #region Utils

        /// <summary>
        /// Compares only the first removed plot with the first plot still on the current action. If
        /// either is missing, or both share farm group and species, nothing changes.
        /// </summary>
        private static void UpdateSupportsOnProdFacts(ViewCommandExecutedEventArgs<InputActionModule> e, List<ActionPlotView> deletedPlotViews)
        {
            // A null LookupPlot on either side also leaves the action unchanged.
            LookupPlot deletedPlot = deletedPlotViews.Any() ? e.EntityView.LookupPlotDataProviderDescription.GetEntity(deletedPlotViews[0].PlotId) : null;
            LookupPlot currentPlot = e.EntityView.CurrentItems.CurrentItem.ActionPlots.Any() ? e.EntityView.LookupPlotDataProviderDescription.GetEntity(e.EntityView.CurrentItems.CurrentItem.ActionPlots[0].PlotId) : null;

            // On récupère l'opération.
            if (deletedPlot != null && currentPlot != null && deletedPlot.FarmGroupId != currentPlot.FarmGroupId || (deletedPlot != null && currentPlot != null && deletedPlot.BotanicalSpeciesId != currentPlot.BotanicalSpeciesId))
            {
                // The operation is needed only for IsHarvestVisible, which decides whether
                // harvests are cleared too.
                var operation = e.EntityView.LookupOperationDataProviderDescription.GetEntity(e.EntityView.CurrentItems.CurrentItem.ActionDescription.OperationId);
                BusinessResult result = new BusinessResult();
                // A farm-group change takes precedence over a species change. It empties
                // equipments, thirds and supplies, and also harvests when the operation shows
                // harvests (IsHarvestVisible == 1).
                if (deletedPlot.FarmGroupId != currentPlot.FarmGroupId)
                {
                    // Each collection is first given a one-element collection through SetValues
                    // and then cleared, so it ends up empty.
                    e.EntityView.CurrentItems.CurrentItem.ActionEquipments.SetValues(new ActionEquipmentCollection(new List<ActionEquipment> { new ActionEquipment() }), false);
                    e.EntityView.CurrentItems.CurrentItem.ActionEquipments.Clear();

                    e.EntityView.CurrentItems.CurrentItem.ActionThirds.SetValues(new ActionThirdCollection(new List<ActionThird> { new ActionThird() }), false);
                    e.EntityView.CurrentItems.CurrentItem.ActionThirds.Clear();

                    e.EntityView.CurrentItems.CurrentItem.ActionSupplies.SetValues(new ActionSupplyCollection(new List<ActionSupply> { new ActionSupply() }), false);
                    e.EntityView.CurrentItems.CurrentItem.ActionSupplies.Clear();

                    if (operation != null && operation.IsHarvestVisible == 1)
                    {
                        e.EntityView.CurrentItems.CurrentItem.ActionHarvests.SetValues(new ActionHarvestCollection(new List<ActionHarvest> { new ActionHarvest() }), false);
                        e.EntityView.CurrentItems.CurrentItem.ActionHarvests.Clear();
                    }
                }

                else if (deletedPlot.BotanicalSpeciesId != currentPlot.BotanicalSpeciesId)
                {
                    // When only the species differs, the treatment detail level of the current
                    // action is reloaded and harvests are cleared under the same IsHarvestVisible
                    // rule.
                    e.EntityView.LoadActionDetail(e.EntityView.CurrentItems.CurrentItem, ActionInfoLevels.Treatments, null, result);

                    if (operation != null && operation.IsHarvestVisible == 1)
                    {
                        e.EntityView.CurrentItems.CurrentItem.ActionHarvests.SetValues(new ActionHarvestCollection(new List<ActionHarvest> { new ActionHarvest() }), false);
                        e.EntityView.CurrentItems.CurrentItem.ActionHarvests.Clear();
                    }
                }
            }
        }

        #endregion
    }
}
