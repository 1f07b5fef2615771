/*
 * Saves the action module's pending changes when the save command runs. It stops early if nothing
 * needs saving or if the command's module has an unchanged current item. It then checks the thirds
 * named in harvest movements, and after that writes to the input action service in exactly one of
 * three ways: delete the pending deletions, add the current new action, or update the modified
 * actions. Afterwards it refreshes plot lookups, runs the specification diagnosis and uses the
 * merged business result to throw errors, show diagnosis warnings or notify listeners. The module
 * fields _addedActionIds, _oldSupplyIds, _oldHarvestIds and the _last*Ids lists carry state
 * between saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Reporting;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;


namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Base form for browsing and editing.
    /// </summary>
    public partial class InputActionModule : PVModule<Common.Action.Action, ActionView>, ICropProvider
    {

        #region Implementation

        /// <summary>
        /// Sets e.Success to false on its failure paths and to true only on the unchanged-item
        /// shortcut. Otherwise e.Success keeps its incoming value, and the cleanup near the end
        /// reads that value.
        /// </summary>
        private void Manager_SaveExecuted(System.Object sender, ExecutedEventArgs e)
        {

            // Filled by UpdateActions with pairs of view id before the save and id assigned by the
            // service; the views are re-keyed from these pairs below.
            Dictionary<Guid, Guid> advisedActionNewId;
            // Output of AddAction; it is written back to the new action's description only when
            // the add reports no violations.
            Int32 actionOrder;

            // When nothing needs saving the save is refused, not treated as done, so the caller
            // sees a failure.
            if (!NeedSave)
            {
                e.Success = false;

                return;
            }

            // && binds tighter than ||, so the test reads: no current item, OR (exactly one
            // selected item AND its id is in none of the deleted, added or modified sets).
            // Example: a module with a null current item succeeds whatever the selection is.
            if (e.Parameter is InputActionModule)
            {
                if ((((InputActionModule)e.Parameter).CurrentItem == null)
                   || (CurrentItems.SelectedItems.Count == 1)
                      && !DeletedEntities.Select(item => item.Id).Contains((((InputActionModule)e.Parameter).CurrentItem as ActionView).Id)
                      && !AddedEntities.Select(item => item.Id).Contains((((InputActionModule)e.Parameter).CurrentItem as ActionView).Id)
                      && !ModifiedEntities.Select(item => item.Id).Contains((((InputActionModule)e.Parameter).CurrentItem as ActionView).Id))
                {
                    e.Success = true;

                    return;
                }
            }

            // Stays as this empty instance when no delete, add or update branch runs, and is still
            // sent by the notifier further down.
            var notifierEvent = new ActionBusinessFilterNotifierEventArgs();
            var modifiedEntities = new ActionCollection();
            // Flags are OR-ed together from every changed view; None means no update call is made.
            var changedTypes = ActionInfoLevels.None;
            // Several calls below assign this through out parameters, so a later call replaces
            // earlier results unless Merge is used.
            var globalBusinessResult = new BusinessResult();
            // Gathers the results of saving documents and is checked only at the very end, after
            // every notification.
            var businessResultDiag = new BusinessResult();
            var harvesterThirds = new List<Guid>();
            // Walks harvests, then support production facts, then harvest movements, keeping only
            // movements with a third id; the same third can appear more than once.
            foreach (var harvest in CurrentEntities.Where(item => item.ActionHarvests.IsNotNullOrEmpty())
                .SelectMany(item => item.ActionHarvests).Where(item => item.ActionSupportProdFacts.IsNotNullOrEmpty())
                .SelectMany(item => item.ActionSupportProdFacts).Where(item => item.HarvestMovements.IsNotNullOrEmpty())
                .SelectMany(item => item.HarvestMovements).Where(item => item.ThirdId.HasValue))
            {
                harvesterThirds.Add(harvest.ThirdId.Value);
            };

            if (harvesterThirds.IsNotNullOrEmpty())
            {
                // The HashSet removes duplicate third ids before the lookup.
                LookupExternalThirdFilter filter = new LookupExternalThirdFilter { LoadingLevel = LoadingLevel.Light, IdsToLoad = new HashSet<Guid>(harvesterThirds) };
                LookupExternalThirdCollection thirds = ServiceProviderHelper<ILoadThirdService>.Instance.LoadExternalThirds(filter, null, out globalBusinessResult);
                // The rule check runs only when loading succeeded; either kind of failure stops
                // the save before anything is written.
                if(CheckBusinessResult(globalBusinessResult))
                {
                    globalBusinessResult = HarvestMovementRule.CheckThirdInHarvestMovement(thirds, harvesterThirds);
                }
                if(!CheckBusinessResult(globalBusinessResult))
                {
                    e.Success = false;
                    return;
                }
            }

            // A view in edit mode contributes its UpdatingEntity, a committed modified view
            // contributes its Entity, and an untouched view contributes nothing.
            foreach (ActionView View in CurrentItems)
            {
                Boolean changed = true;

                if (View.IsModified)
                {
                    modifiedEntities.Add(View.Entity);
                }
                else
                    if (View.IsModifying)
                {
                    modifiedEntities.Add(View.UpdatingEntity);
                }
                else
                {
                    changed = false;
                }

                if (changed == true)
                {
                    changedTypes = changedTypes | View.CalculateActionInfoLevel();
                }
            }

            // While the timeline refreshes, the save fails and every write and notification below
            // is skipped.
            if (IsTimeLineRefreshing)
            {
                e.Success = false;
            }
            else
            {
                // Captured before any write and sent only when the final result succeeds.
                ActionDataChangedNotifierEventArgs modifiedData = this.GetActionDataChangedEventArgs();

                // Deletions take precedence: when any exist, the current item is neither added nor
                // updated in this pass.
                if (DeletedEntities.Count > 0)
                {
                    // TryDeleteEntities below overwrites globalBusinessResult through its out
                    // parameter, so this merged result does not survive that call.
                    globalBusinessResult.Merge(AddPlotIdsToMileosUIHelper(this.DeletedEntities));
                    UpdateStockUIHelper.InitActionSupplies(DeletedEntities.ToList());
                    ActionDeleteManager deleter = new ActionDeleteManager(this as UIListModule<Common.Action.Action, ActionView>);

                    // Actions opened from the fertilisation plot screen are deleted without
                    // deleting their group.
                    if (States.IsActive(CommonStates.OpenFromFertiPlot))
                    {
                        deleter.DeleteMode = ActionDeleteMode.DoNotDeleteGroup;
                    }

                    deleter.TryDeleteEntities(out globalBusinessResult);
                    UpdateStockUIHelper.DeletedActions(DeletedEntities.ToList(), Context);
                    // The deleted ids are kept in _lastDeletedIds.
                    _lastDeletedIds = DeletedEntities.Select(item => item.Id).ToList();
                    notifierEvent = NotifyActionChanged(StateContextInfoLevel.ActionDeleted, null, ActionInfoLevels.All);
                    SearchLastInputActionDate();
                }
                else
                if (CurrentItems.CurrentItem != null)
                {
                    // Times the fertilisation compute, the weather update and the service call; a
                    // metric is recorded only by the add and update branches.
                    Stopwatch watch = Stopwatch.StartNew();
                    // Recomputes fertilisation for every listed view that asks for it, not only
                    // the current one.
                    foreach (ActionView view in CurrentItems)
                    {
                        if (view.GetFertiComputeNeeded())
                        {
                            view.UpdateFertiCompute();
                        }
                    }

                    globalBusinessResult.Merge(this.UpdateWeatherData(new List<ActionView>() {this.CurrentItems.CurrentItem}, false));

                    // _addedActionIds receives an id only after a successful add, so a current
                    // item that was already added skips this branch.
                    if (CurrentItems.CurrentItem.IsAdded && !this._addedActionIds.Contains(CurrentItems.CurrentItem.Id))
                    {
                        this._lastOperationId = CurrentItems.CurrentItem.Entity.ActionDescription.OperationId;
                        this._lastActionStatusId = CurrentItems.CurrentItem.Entity.ActionDescription.ActionStatusId;
                        // A later date replaces the remembered one when several items are listed;
                        // with one item, or nothing remembered, the new date always wins. Example:
                        // remembered day 10, three items, new date day 5 → neither branch runs and
                        // day 10 stays.
                        if (this._lastInputActionDate.HasValue && this.CurrentItems.Count != 1 && CurrentItems.CurrentItem.Entity.ActionDescription.StartingDate > this._lastInputActionDate)
                        {
                            this._lastInputActionDate = CurrentItems.CurrentItem.Entity.ActionDescription.StartingDate;
                        }
                        else if (!this._lastInputActionDate.HasValue || this.CurrentItems.Count == 1)
                        {
                            this._lastInputActionDate = CurrentItems.CurrentItem.Entity.ActionDescription.StartingDate;
                        }

                        // When diagnosis on adding is off, None is passed and no diagnosis kind is
                        // requested from the service.
                        DiagnosisKind diagnosisSelected = RunDiagnosisOnAdding ? GetDiagnoses(false, IsAllPostTreatment(CurrentItems.CurrentItem.Entity.Yield())) : DiagnosisKind.None;
                        // Documents are saved before the action itself; their results go to
                        // businessResultDiag, not the global result.
                        List<ActionDocument> newDocuments = this.SaveDocuments(new List<Common.Action.Action>{CurrentItems.CurrentItem.Entity}, businessResultDiag);
                        // The out result replaces the weather result merged above.
                        ServiceProviderHelper<IInputActionService>.Instance.AddAction(CurrentItems.CurrentItem.Entity, diagnosisSelected, out globalBusinessResult, out actionOrder);
                        if (globalBusinessResult.IsSuccess)
                        {
                            _addedActionIds.Add(CurrentItems.CurrentItem.Entity.Id);
                        }
                        // The stock update and the add notification run whatever the service
                        // returned.
                        UpdateStockUIHelper.AddedActions(new List<Common.Action.Action> { CurrentItems.CurrentItem.Entity }, Context);
                        notifierEvent = NotifyActionChanged(StateContextInfoLevel.EntityAdd, this.CurrentItems.CurrentItem.Entity, ActionInfoLevels.None);
                        this.SetPreviousUndersownPlotDestructionDate(CurrentItems.CurrentItem);
                        // The added-in-database flag and _lastAddedIds are set only when there is
                        // no violation at warning level.
                        if (!globalBusinessResult.HasViolations(BusinessViolationLevel.Warning))
                        {
                            IsActionAddedOrModifiedInBDD = true;
                            _lastAddedIds = CurrentItems.CurrentItem.Entity.Id.Yield().ToList();
                        }
                        // The returned order is written without starting an edit only when there
                        // are no violations at all.
                        if (!globalBusinessResult.HasViolations())
                        {
                            this.CurrentItems.CurrentItem.ActionDescription.SetValueWithoutEdit(ActionDescriptionView.ActionOrderProperty, actionOrder);
                            this.AddPlotIdsToMileosUIHelper(new List<ActionView>() { this.CurrentItems.CurrentItem });
                        }
                        watch.Stop();
                        TraceMetricParameters traceParameters = new TraceMetricParameters();
                        // Records how many new documents were saved and their summed size as
                        // properties of the metric.
                        traceParameters.SetProperty("NbNewDocuments", newDocuments.Count.ToString(CultureInfo.InvariantCulture));
                        traceParameters.SetProperty("SizeNewDocuments", newDocuments.Sum(item => item.Size).ToString(CultureInfo.InvariantCulture));
                        Lanlavik.Diagnostics.Trace.TrackMetric("InputActionModule.AddAction", watch.Elapsed.TotalSeconds, traceParameters);
                    }
                    else
                    if (CurrentItems.CurrentItem.IsModified || modifiedEntities.Count > 0)
                    {
                        if (changedTypes != ActionInfoLevels.None)
                        {
                            if (_isSupplyDiagnosisActive)
                            {
                                // Clears diagnoses on the modified actions before they are resent,
                                // which happens only when supply diagnosis is active.
                                ClearDiagnosisOnModifiedActions(modifiedEntities.Select(i => i.Id));
                            }
                            List<ActionDocument> newDocuments = this.SaveDocuments(modifiedEntities, businessResultDiag);
                            // Unlike the add path, GetDiagnoses gets true here; the out result
                            // replaces the global result.
                            ServiceProviderHelper<IInputActionService>.Instance.UpdateActions(
                                modifiedEntities, changedTypes, this.GetDiagnoses(true, this.IsAllPostTreatment(modifiedEntities)), out advisedActionNewId, out globalBusinessResult);
                            // Uses the supply and harvest ids remembered before the edit, so stock
                            // can release what was removed. Both lists are cleared at the end of
                            // a successful save.
                            UpdateStockUIHelper.UpdatedActions(_oldSupplyIds, _oldHarvestIds, modifiedEntities.ToList(), Context);
                            this.SetPreviousUndersownPlotDestructionDate(CurrentItems.CurrentItem);

                            // For each pair the service returns, the matching view takes the new
                            // id and is made visible, and its plots and supplies are pointed at
                            // that id. Plots change through their views without an edit; supplies
                            // change their entities directly.
                            if (advisedActionNewId.Count > 0 && CurrentItems != null)
                            {
                                foreach (KeyValuePair<Guid, Guid> advisedActionNewIdPair in advisedActionNewId)
                                {
                                    ActionView currentActionView = CurrentItems.FirstOrDefault(i => i.Id == advisedActionNewIdPair.Key);
                                    currentActionView.SetValueWithoutEdit(ActionView.IdProperty, advisedActionNewIdPair.Value);
                                    currentActionView.ActionDescription.SetValueWithoutEdit(ActionDescriptionView.IsVisibleProperty, (short?)1);
                                    if (currentActionView.ActionPlots != null && currentActionView.ActionPlots.Count > 0)
                                    {
                                        foreach (ActionPlotView plot in currentActionView.ActionPlots)
                                        {
                                            plot.SetValueWithoutEdit(ActionPlotView.ActionIdProperty, currentActionView.Id);
                                        }
                                    }
                                    if (currentActionView.ActionSupplies != null && currentActionView.ActionSupplies.Count > 0)
                                    {
                                        foreach (ActionSupplyView plot in currentActionView.ActionSupplies)
                                        {
                                            plot.Entity.ActionId = currentActionView.Id;
                                        }
                                    }
                                }
                            }
                            // Same rule as adding: _lastUpdatedIds is set only when no
                            // warning-level violation was returned.
                            if (!globalBusinessResult.HasViolations(BusinessViolationLevel.Warning))
                            {
                                IsActionAddedOrModifiedInBDD = true;
                                _lastUpdatedIds = modifiedEntities.Select(item => item.Id).ToList();
                            }

                            // Tells listeners which info levels changed, using the flags gathered
                            // from the views.
                            notifierEvent = NotifyActionChanged(StateContextInfoLevel.EntityChange, null, changedTypes);
                            SearchLastInputActionDate();

                            globalBusinessResult.Merge(this.AddPlotIdsToMileosUIHelper(modifiedEntities));
                            watch.Stop();
                            TraceMetricParameters traceParameters = new TraceMetricParameters();
                            traceParameters.SetProperty("NbNewDocuments", newDocuments.Count.ToString(CultureInfo.InvariantCulture));
                            traceParameters.SetProperty("SizeNewDocuments", newDocuments.Sum(item => item.Size).ToString(CultureInfo.InvariantCulture));
                            Lanlavik.Diagnostics.Trace.TrackMetric("InputActionModule.UpdateActions", watch.Elapsed.TotalSeconds, traceParameters);
                        }
                    }
                }

                // Any violation blocks moving to another item and stops the navigator from
                // appending.
                CanCurrentItemChange = !globalBusinessResult.HasViolations();
                if (!CanCurrentItemChange)
                {
                    AppendNavigator = false;
                }

                //Manage plots
                if (globalBusinessResult.IsSuccess && CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.IsAdvised)

                {
                    // With plots, the plot lookup cache is cleared and lookups are rebuilt for
                    // this one action, then its mode is reset. Without plots, the plot lookup
                    // provider is reloaded and its result merged.
                    if (CurrentItems.CurrentItem.ActionPlots != null)
                    {
                        InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).Clear();
                        ActionCollection coll = new ActionCollection();
                        coll.Add(CurrentItems.CurrentItem.Entity);
                        InitializeActionLookups(coll, globalBusinessResult);

                        CurrentItems.CurrentItem.ActionMode = ActionModes.None;
                    }
                    else
                    {
                        ReloadLookupPlotDataProvider(out BusinessResult ResultFromGetUpsetPlot);
                        globalBusinessResult.Merge(ResultFromGetUpsetPlot);
                    }

                    // Runs only after a successful save of a current item that is not advised.
                    CurrentItems.CurrentItem.MemorizeIntakeDose();
                    // Runs only when the action has a plot collection.
                    if (CurrentItems.CurrentItem.ActionPlots != null)
                    {
                        CalcFertiCeilingCellRightType(CurrentItems.CurrentItem.ActionPlots.Select(item => item.PlotId).ToList());
                    }
                }

                // The specification diagnosis is merged on every path that reaches here, including
                // the delete path.
                globalBusinessResult.Merge(ComputeSpecificationDiagnosis());
                if (globalBusinessResult.HasViolations())
                {
                    // On errors, the result is thrown and the save fails. On warnings of the
                    // listed kinds, the result is kept and shown. The specification kind counts
                    // only while its setting is checked, and the fertilisation kinds only while
                    // that setting equals 1. Other warnings leave e.Success as it was and item
                    // change blocked.
                    ActivateTimeLineCurrentItem();
                    //if the diagnosis has errors or warnings stop the treatment to keep the data in memory.
                    if (globalBusinessResult.AllErrors()?.Count > 0)
                    {
                        this.ThrowBusinessResult(globalBusinessResult);
                        e.Success = false;
                    }
                    else if (globalBusinessResult.AllWarnings()?.Count > 0 && (globalBusinessResult.AllViolations(BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.PhytoDiagnosis.ZNT)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.PhytoDiagnosis.ZNT_G)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumber)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.PhytoDiagnosis.Mixture)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.PhytoDiagnosis.AccumulatedActiveSubstances)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumberActiveSubstances)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.PhytoDiagnosis.ActiveSubstancesRestriction)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.PhytoDiagnosis.DAR)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.PhytoDiagnosis.ReentryDelay)?.Count > 0
                        || (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsSpecificationDiagnosticsChecked && globalBusinessResult.AllViolations(BusinessErrorKindsPV.SpecificationDiagnosis.DiagnosisError)?.Count > 0)
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.SupplyDiagnosis.NegativeSupplyStockWarning)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.SupplyDiagnosis.ActionSupplyWithoutDoseWarning)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.SupplyDiagnosis.ActionWithoutSupplyWarning)?.Count > 0
                        || globalBusinessResult.AllViolations(BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose)?.Count > 0
                        || (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsActionFertiDiagnosisActive == 1
                            && (!globalBusinessResult.AllViolations(BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning).IsNullOrEmpty()
                                   || !globalBusinessResult.AllViolations(BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarningWithCorrectedDose).IsNullOrEmpty()
                                   || globalBusinessResult.AllViolations(BusinessErrorKindsPV.FertiDiagnosis.FertiCeilingWarning)?.Count > 0
                                   || globalBusinessResult.AllViolations(BusinessErrorKindsPV.FertiDiagnosis.EfficiencyCoefficientWarning)?.Count > 0
                                   || (globalBusinessResult.AllViolations(BusinessErrorKindsPV.FertiDiagnosis.SpreadingDaysWarning)?.Count > 0)))
                        ))
                    {
                        if (_diagnosisBusinessResult == null)
                        {
                            _diagnosisBusinessResult = new BusinessResult();
                        }
                        // After this assignment _diagnosisBusinessResult is the same object as
                        // globalBusinessResult.
                        _diagnosisBusinessResult = globalBusinessResult;
                        // Warnings are shown, and item change allowed again, only when at most one
                        // item is selected.
                        if (CurrentItems.SelectedItems != null && CurrentItems.SelectedItems.Count <= 1)
                        {
                            DisplayDiagnosisBusinessResult(true, _diagnosisBusinessResult);
                            CanCurrentItemChange = true;
                        }
                    }
                }
                else
                {
                    // Runs only when the merged result has no violations.
                    InstanceFor<UINotifier<ActionBusinessFilterNotifierEventArgs>>(ActionBusinessFilterNotifierDescriptions.ActionBusinessFilterNotifierDescription).Notify(notifierEvent);
                }

                if (globalBusinessResult.IsSuccess)
                {
                    // Sends the change data captured before the writes, so listeners see which
                    // actions this save touched.
                    this.InstanceFor<UINotifier<ActionDataChangedNotifierEventArgs>>(ActionDataChangedNotifierDescriptions.ActionDataNotifierChangedDescription)
                        .Notify(modifiedData);
                }

                // When the right for function "150" is Segmentation, every supply lookup query is
                // invalidated.
                if (globalBusinessResult.IsSuccess && FunctionManager.Instance.GetFunction("150")?.RightType == RightType.Segmentation)
                {
                    LookupSupplyDataProviderDescription.InvalidateAllQueries();
                }

                if (_isSupplyDiagnosisActive)
                {
                    UpdateDiagSummary(CurrentDiagnosisCategory);
                }

                // The old supply and harvest ids feed UpdatedActions, so they are dropped only
                // when the save did not fail; after a failure they are still there for the next
                // attempt.
                if (e.Success)
                {
                    _oldSupplyIds.Clear();
                    _oldHarvestIds.Clear();
                }

                // Document-save problems are reported last, after every notification has been
                // sent.
                this.CheckBusinessResult(businessResultDiag);
            }

            // Reached by every path except the early returns, which leave the flag unchanged.
            _isRefreshing = false;
        }

        #endregion

    }
}
