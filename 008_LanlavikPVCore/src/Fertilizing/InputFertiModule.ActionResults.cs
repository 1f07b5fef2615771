/*
 * Handles the action side of the fertilization plot module: the action collection's delete and
 * lazy-load events, loading actions in batches, running the input action modal, and recomputing
 * plot results afterwards. Edits flow through one path: find the ferti plots whose supports are
 * touched, recalculate and save them, recalculate their main P or K plots, copy the results into
 * the matching views in CurrentItems, then rerun diagnosis. ActionModalExecute snapshots an action
 * into _actionBeforeUpdate before the modal opens, and UpdateResults records
 * _lastActionOperationId after a creation.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.ActionModalHelper;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module composable for fertiplots creation and update.
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo,
                                                                                IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region Manager

        /// <summary>
        /// Vetoes the manager's Append command only when its parameter is a meadow farming mode
        /// list holding exactly three entries.
        /// </summary>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            if (e.Command.Equals(UIModuleManager.AppendCommand) &&
                e.Parameter is ListView<MeadowFarmingModeView> &&
                (e.Parameter as ListView<MeadowFarmingModeView>).Count == 3)
            {
                e.CanExecute = false;
                return;
            }
            // Every other command, or Append with any other parameter, is allowed.
            e.CanExecute = true;
        }

        #endregion Manager

        #region ActionsProperty

        // On modifie le message de suppression de la collection associée dans le module détail
        private void ActionsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<ActionView> e)
            => e.Message = string.Empty;

        // Lorsque l'on supprime une liste d'intrant, il faut mettre à jour les listes d'intrant de l'ensemble des parcelles
        private void ActionsProperty_DeleteItems(object sender, DeleteItemsEventArgs<ActionView> e)
        {
            // The action details of the current items are updated from the deleted actions before
            // any result is recomputed.
            new ActionSupportUIHelper().UpdateActionDetail(e.DeleteItems, CurrentItems);

            // We need to update all intake actions of the deleted action supports
            var deletedActionSupportIds = e.DeleteItems
                .Where(item => item.ActionSupplies != null && item.ActionSupplies.Any())
                .SelectMany(item => item.ActionPlots)
                .Select(item => item.SupportId)
                .Distinct();

            // Only supports of deleted actions that had supplies are kept, so deleting an action
            // without supplies triggers no recalculation of plots.
            var fertiPlots = CurrentItems
                .Where(item => deletedActionSupportIds.Contains(item.SupportId))
                .Select(item => item.Entity);

            // The business result is filled by the recalculation but not checked here.
            BusinessResult businessResult = new BusinessResult();
            UpdateActionFertiPlotResult(fertiPlots, businessResult);
            // Main plots are recalculated after their dependent plots, unless a main plot is
            // itself among the affected plots.
            UpdateMainFertiPlots(new FertiPlotCollection(fertiPlots));

            // Update Effluent stock
            UpdateEffluentStock(e.DeleteItems
                .Where(item => item.ActionSupplies != null)
                .SelectMany(item => item.ActionSupplies)
                .Select(item => new Tuple<Guid, decimal>(item.ProdFactId, item.TotalActionQuantity)));

            // Diagnosis runs last so it sees the recalculated results.
            RunCurrentDiagnosis();
        }

        // On empeche la suppression dans un historique des intrants
        private void ActionsProperty_PreviewDeleteItems(object sender, PreviewDeleteItemsEventArgs<ActionView> e)
        {
            // When the manager's save returns false, the event is marked handled and no delete
            // manager is created.
            if (!Manager.SaveExecutedDefault(this))
            {
                e.Handled = true;
                return;
            }

            // Handled takes the return value of TryDeleteEntities, and the business result it
            // produces is checked either way.
            e.Handled = new FertiActionDeleteManager(e.DeleteItems).TryDeleteEntities(out BusinessResult businessResult);

            CheckBusinessResult(businessResult);
        }

        /// <summary>
        /// Loads the current item's actions lazily when the property becomes visible, and only when
        /// they were never loaded or are flagged for reload.
        /// </summary>
        private void ActionsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<FertiPlotView> e)
        {
            FertiPlotView item = CurrentItems.CurrentItem;
            if (item == null)
            {
                return;
            }
            if (item.Actions == null || item.ActionsReloadNeeded)
            {
                // The hourglass is stopped in the finally block, so the early returns below and
                // any exception still release it.
                Hourglass.StartWait();
                try
                {
                    LoadData(FertiPlotInfoLevels.PlotActions);
                    BusinessResult loadDataBusinessResult = GetCurrentBusinessResult();
                    // The reload flag is cleared only on a successful load, so a failed load is
                    // attempted again on the next display.
                    if (loadDataBusinessResult != null && loadDataBusinessResult.IsSuccess)
                    {
                        item.ActionsReloadNeeded = false;
                        // Each of these checks returns early when there are no actions, no action
                        // plots or no plot ids to look up.
                        if (EnumerableHelper.IsNullOrEmpty(item.Actions))
                        {
                            return;
                        }
                        IEnumerable<ActionPlotView> actionPlotViews = item.Actions.SelectMany(action => action.ActionPlots);
                        if (EnumerableHelper.IsNullOrEmpty(actionPlotViews))
                        {
                            return;
                        }
                        IEnumerable<Guid> plotIds = actionPlotViews.Select(actionPlot => actionPlot.PlotId);
                        if (EnumerableHelper.IsNullOrEmpty(plotIds))
                        {
                            return;
                        }
                        // The set removes duplicate plot ids, since several actions can share one
                        // plot.
                        HashSet<Guid> plotHashSet = new HashSet<Guid>(plotIds);
                        // Plots are requested at full level without the threshold; the returned
                        // entities are not kept here, only the business result is checked.
                        CheckBusinessResult(LookupPlotDataProvider.GetEntities(new LookupPlotFilter
                        {
                            LoadingLevel = LoadingLevel.Full,
                            RespectThreshold = false,
                            IdsToLoad = plotHashSet
                        }));
                    }
                }
                finally
                {
                    Hourglass.StopWait();
                }
            }
        }

        #endregion ActionsProperty

        #region IEnvironmentInfo

        /// <summary>
        /// Supplies the plot unit to callers that see the module as IEnvironmentInfo.
        /// </summary>
        public LookupUnit GetLookupPlotUnit()
        {
            return PlotUnit;
        }

        #endregion IEnvironmentInfo

        /// <summary>
        /// A farming mode counts as pastured by its looked-up Code, not by its id.
        /// </summary>
        private bool IsPasturedMeadowFarmingMode(Guid meadowFarmingModeId)
        {
            string code = LookupFertiListDataDataProvider.GetEntity(meadowFarmingModeId).Code;
            return PasturedMeadowFarmingModeCodes.Contains(code);
        }

        #region SynchroDelegate

        // Les modules d'action support ont besoin de déléguer leur raiseProperty au module parent
        public static void DelegateRaiseActionsProperty(IActionSupportInfo view)
        {
            // Action support modules pass their view here so the parent's Actions property is
            // raised on it as a FertiPlotView.
            FertiPlotView.ActionsProperty.RaiseProperty(view as FertiPlotView);
        }

        #endregion SynchroDelegate

        #region Methods

        /// <summary>
        /// Loads ferti plot actions in batches of at most 50 plot ids, removing each batch from
        /// plotIds, so the caller's set is empty on return.
        /// </summary>
        private void LoadActionData(HashSet<Guid> plotIds, BusinessResult businessResult)
        {
            Dictionary<Guid, ActionCollection> actionCollectionsForProperty = new Dictionary<Guid, ActionCollection>();

            // For example 120 ids give batches of 50, 50 and 20, after which the empty set ends
            // the loop.
            const int maxQuantityPerRequest = 50;
            HashSet<Guid> currentPlotIds = new HashSet<Guid>(plotIds.Take(maxQuantityPerRequest));
            while (currentPlotIds.Any())
            {
                FertiPlotFilter fertiPlotFilter = new FertiPlotFilter
                {
                    IsFertiPlotCreating = true,
                    DefaultFilterSettings = FertiPlotFilter.DefaultFilterSettings,
                    LoadingLevel = LoadingLevel.Full,
                    PlotIds = currentPlotIds,
                    FertiPlotInfoLevels = FertiPlotInfoLevels.PlotActions// Partie commune des FertiPlotView
                };
                // Each batch's result is merged into the caller's business result and also checked
                // at once.
                var fertiPlotCollectionResult = ServiceProviderHelper<IFertiService>.Instance.LoadFertiPlots(fertiPlotFilter);
                businessResult.Merge(fertiPlotCollectionResult);
                CheckBusinessResult(fertiPlotCollectionResult);
                foreach (var fertiPlot in fertiPlotCollectionResult.Value)
                {
                    if (fertiPlot != null)
                    {
                        // Dictionary.Add throws on a repeated key, so a plot id returned twice
                        // across batches fails here.
                        actionCollectionsForProperty.Add(fertiPlot.Id, fertiPlot.Actions);
                    }
                }
                // The dictionary is not reset between batches, so each call receives the entries
                // of all batches loaded so far.
                new ActionSupportUIHelper().LoadActionData<FertiPlot, FertiPlotView, InputFertiModule>
                    (actionCollectionsForProperty, DelegateRaiseActionsProperty, FertiPlotFilter.DefaultFilterSettings.HarvestYearId, PlotInfoLevels.PlotIdentification, this, businessResult);
                // Removing the batch from plotIds is what moves the loop forward; without it the
                // same 50 ids would load forever.
                plotIds.RemoveWhere(item => currentPlotIds.Contains(item));
                currentPlotIds = new HashSet<Guid>(plotIds.Take(maxQuantityPerRequest));
            }
            // When the diagnosis column is denied, warnings on the current item's actions are
            // reset to None before diagnosis reruns.
            if (DisplayActionDiagnosisColumn == RightType.Denied)
            {
                if (CurrentItems.CurrentItem.Diagnosis != null && CurrentItems.CurrentItem.Actions != null)
                {
                    foreach (ActionView action in CurrentItems.CurrentItem.Actions)
                    {
                        action.HasWarning = Engine.Diagnosis.DiagnosisInfoLevel.None;
                    }
                }
                RunCurrentDiagnosis();
            }
        }

        /// <summary>
        /// Runs the input action modal for one action and then applies the dialog's result back to
        /// this module.
        /// </summary>
        public DialogResult ActionModalExecute(ActionModes actionMode, ActionModalHelper<InputFertiModule, FertiPlot, FertiPlotView> actionModalHelper,
                                               Common.Action.Action duplicatedAction)
        {
            // The bitwise test also matches combined modes that include the Update flag.
            if ((actionMode & ActionModes.Update) == ActionModes.Update)
            {
                // A deep copy keeps the action's state before the modal edits it.
                _actionBeforeUpdate = duplicatedAction.DeepCopy();
            }
            // The modal parameter is built with no operation kind preset.
            actionModalHelper.ActionModalParameter = PrepareActionModal(actionMode, OperationKinds.None, duplicatedAction);

            DialogResult result;
            InputActionModule inputActionModule = actionModalHelper.Execute(this, out result);
            // Post-treatment receives both the modal's module and its dialog result.
            PostTreatementActionModal(actionMode, inputActionModule, actionModalHelper, result);
            return result;
        }

        /// <summary>
        /// Recomputes the ferti plots touched by a saved action, including plots whose supports are
        /// not in the current list.
        /// </summary>
        private void UpdateResults(InputActionModule inputActionModule, ActionModes actionMode,
                                   DialogResult dialogResult, List<Guid> originActionSupportIds)
        {
            // The wait status is shown before the null check, so it is shown even when there is no
            // current action.
            Wait.ShowWaitStatus();
            if (inputActionModule.CurrentItems?.CurrentItem == null)
            {
                return;
            }
            // Only an exact Create mode with a non-empty operation id records the last operation;
            // Create combined with other flags does not.
            if (actionMode == ActionModes.Create && inputActionModule.CurrentItems.CurrentItem.ActionDescription != null
                && !GuidHelper.IsNullOrEmpty(inputActionModule.CurrentItems.CurrentItem.ActionDescription.OperationId))
            {
                _lastActionOperationId = inputActionModule.CurrentItems.CurrentItem.ActionDescription.OperationId;
            }

            // Results are recomputed only for these two dialog results.
            if (dialogResult == DialogResult.ClickOk_UpdateResult || dialogResult == DialogResult.Duplication)
            {
                // Supports of the action's new plots are joined with the original ones, so moved
                // plots are recomputed too: new A, B and original B, C give A, B, C.
                List<Guid> actionSupportIds = inputActionModule.CurrentItems.CurrentItem.Entity.ActionPlots.Select(actionPlot => actionPlot.SupportId).ToList();
                if (originActionSupportIds != null)
                {
                    actionSupportIds.AddRange(originActionSupportIds);
                    actionSupportIds = actionSupportIds.Distinct().ToList();
                }
                FertiPlotCollection modifiedFertiPlots = new FertiPlotCollection(CurrentItems.Where(item =>
                                                             actionSupportIds.Contains(item.SupportId)).Select(
                                                             item => item.Entity));
                // Fewer plots than support ids means some supports are not in CurrentItems, and
                // those plots are fetched from the service.
                if (modifiedFertiPlots.Count() != actionSupportIds.Count) // C'est le cas d'un support qui n'est plus actif
                {
                    List<Guid> plotIds = inputActionModule.CurrentItems.CurrentItem.Entity.ActionPlots.Select(
                                                           actionPlot => actionPlot.PlotId).ToList();
                    // Only the action's current plot ids not already in CurrentItems are fetched;
                    // original support ids are not used for this lookup.
                    plotIds.RemoveAll(item => CurrentItems.Select(currentItem => currentItem.PlotId).Contains(item));
                    if (plotIds.Any())
                    {
                        var entities = new FertiPlotFilter
                        {
                            LoadingLevel = LoadingLevel.Full,
                            FertiPlotInfoLevels = FertiPlotInfoLevels.ActionDiagnosis | FertiPlotInfoLevels.Actions |
                                                  FertiPlotInfoLevels.Plot,
                            PlotIds = new HashSet<Guid>(plotIds)
                        };
                        FertiPlotCollection fertiPlots = ServiceProviderHelper<IFertiService>.Instance.GetFertiPlots(entities, out BusinessResult businessResult);
                        if (fertiPlots != null)
                        {
                            modifiedFertiPlots.AddRange(fertiPlots);
                        }
                    }
                }
                BusinessResult fertiPlotResultBusinessResult = new BusinessResult();
                // Fetched plots are recalculated too, but only those present in CurrentItems get
                // their view updated.
                UpdateActionFertiPlotResult(modifiedFertiPlots, fertiPlotResultBusinessResult);

                // Compute runs only when the current item's method code, which may be null through
                // the null-conditional chain, is a CAPSW method.
                if (FertiMethodRule.IsCAPSWMethod(CurrentItems.CurrentItem.FertiPlotDescription?.FertiPlotNResult?.MethodCode))
                {
                    Compute();
                }

                // Main plots are recalculated after their dependent plots.
                UpdateMainFertiPlots(modifiedFertiPlots);
            }
        }

        private void UpdateMainFertiPlots(FertiPlotCollection modifiedFertiPlots)
        {
            // Pour chaque effluent on met à jour la fertiplot principale. On vérifie avant que la fertiplot principale n'est pas déjà dans les collections
            IEnumerable<FertiPlot> fertiPlots = CurrentItems.Select(fp => fp.Entity);
            List<FertiPlot> mainFertiPlots = new List<FertiPlot>();
            foreach (FertiPlot modifiedFertiPlot in modifiedFertiPlots)
            {
                // A main plot that is already among the modified plots was recalculated with them
                // and is skipped here. One main plot shared by several modified plots is added
                // once.
                if (!modifiedFertiPlots.Exists(mfp => mfp.FertiPlotDescription.PlotId == modifiedFertiPlot.FertiPlotDescription.MainPlotId))
                {
                    // The main plot is looked up among the entities of CurrentItems by the plot
                    // kind and the main plot id.
                    FertiPlot mainFertiPlot = FertilizingRule.GetMainFertiPlotInPOrK(modifiedFertiPlot.FertiPlotDescription.PVPlotKind,
                                                                                     modifiedFertiPlot.FertiPlotDescription.MainPlotId, fertiPlots);
                    // Each main plot is kept once, compared by Id.
                    if (mainFertiPlot != null && !mainFertiPlots.Any(m => m.Id == mainFertiPlot.Id))
                    {
                        mainFertiPlots.Add(mainFertiPlot);
                    }
                }
            }

            BusinessResult businessResult = new BusinessResult();
            // Unlike the other callers, this method checks its own business result right away.
            UpdateActionFertiPlotResult(mainFertiPlots, businessResult);
            CheckBusinessResult(businessResult);
        }

        /// <summary>
        /// Recalculates and saves the given plots through CalcAndSave with true, then copies
        /// results into matching views only when no violations were raised.
        /// </summary>
        private void UpdateActionFertiPlotResult(IEnumerable<FertiPlot> fertiPlots, BusinessResult businessResult)
        {
            FertiPlotCollection calculatedFertiplots = CalcAndSave(true, new FertiPlotCollection(fertiPlots), businessResult);
            if (!businessResult.HasViolations())
            {
                foreach (FertiPlot fertiPlot in calculatedFertiplots)
                {
                    // Plots without a view in CurrentItems are still saved but get no view update.
                    FertiPlotView fertiPlotView = CurrentItems.FirstOrDefault(item => item.Id == fertiPlot.Id);
                    if (fertiPlotView != null)
                    {
                        UpdateFertiPlotResultViews(fertiPlot, fertiPlotView);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the organic and mineral intake counts from the entity's description to the view's
        /// description.
        /// </summary>
        internal static void UpdateActionsCount(FertiPlot fertiPlot, FertiPlotView fertiPlotView)
        {
            fertiPlotView.FertiPlotDescription.OrganicIntakeCount = fertiPlot.FertiPlotDescription.OrganicIntakeCount;
            fertiPlotView.FertiPlotDescription.MineralIntakeCount = fertiPlot.FertiPlotDescription.MineralIntakeCount;
        }
        #endregion Methods
    }
}
