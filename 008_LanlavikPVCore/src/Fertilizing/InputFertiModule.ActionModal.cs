/*
 * Supplies the fertilizing plot module's commands and action-modal hooks. It opens modal history
 * dialogs for the selected plot and builds the parameters that open the action input form. When
 * that form closes, it refreshes results, effluent stock and diagnosis, then saves. When the user
 * asks to duplicate again, post-treatment loads any missing plot actions and reopens the modal in
 * duplicate mode with a growing duplication count. AddSupportOnFertiAction extends an action to
 * further plots by copying a base plot's entry and scaling its supply quantities by surface, using
 * two surface-kind lookups. A handler on current-item changes reloads the working list and the
 * diagnosis for the newly selected plot.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.ActionModalHelper;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Fertilizing.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.TabItemControl;
using Lanlavik.PV.Core.Sync;
using Lanlavik.Windows;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections;
using System.Windows.Threading;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// The module used to open the Input Ferti form.
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region Commands

        #region ShowActionHistoryCommand

        /// <summary>
        /// Shows the action history
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        private void ShowActionHistoryCommand_Execute(object parameter)
        {
            // Nothing is shown unless there is a current row with a plot id. The parameter is cast
            // to IntakeKind below, so the command must be bound with an IntakeKind value or the
            // cast throws.
            if (CurrentItems.CurrentItem == null || CurrentItems.CurrentItem.FertiPlotDescription == null || CurrentItems.CurrentItem.FertiPlotDescription.PlotId.IsNullOrEmpty())
            {
                return;
            }

            // The dialog only offers a close button, and no dialog result is read afterwards.
            var buttonClose = new DialogButtonDescription();
            buttonClose.Button = DialogHostFlags.CloseButton;
            var actionModule = new ActionHistoryModule(CurrentItems.CurrentItem.FertiPlotDescription.PlotId, (IntakeKind)parameter);

            using (var form = new UIModalForm(actionModule,
                                              new ActionHistoryControl(DoseWithUnitHeader),
                                              ApplicationResources.Instance.GetString("Core.Fertilizing.Action.ActionHistoryForm.ActionHistoryForm"),
                                              false, buttonClose))
            {
                // Data is loaded before ShowDialog, which blocks until the user closes the form.
                // The using block then disposes the form.
                actionModule.LoadData();
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Returns the header for the dose
        /// </summary>
        private string DoseWithUnitHeader
        {
            get
            {
                // The header shows the symbol of the plot kind's surface unit.
                var surfaceUnitId = GetPlotKindSurfaceUnit().UnitId;

                // The looked-up unit is cached in _lookupPlotUnit. It is fetched again only when
                // nothing is cached or the surface unit id has changed, so repeated reads reuse
                // the cached entity.
                if (_lookupPlotUnit == null || _lookupPlotUnit.Id != surfaceUnitId)
                {
                    _lookupPlotUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(
                        surfaceUnitId);
                }

                // The unit symbol fills the placeholder of the localized dose header text.
                return ApplicationResources.Instance.GetString("Core.Fertilizing.Action.ActionHistoryForm.DoseWithUnit", _lookupPlotUnit.Symbol);
            }
        }

        #endregion

        #region ShowPlotHistoryCommand

        /// <summary>
        /// Command used to show plot history
        /// </summary>
        public DelegateCommand ShowPlotHistoryCommand
        {
            get
            {
                // The command is created lazily on first read and reused afterwards.
                if (_showPlotHistoryCommand == null)
                {
                    _showPlotHistoryCommand = new DelegateCommand("ShowPlotHistoryCommand", typeof(InputFertiModule), ShowPlotHistoryCommand_Execute);
                }
                return _showPlotHistoryCommand;
            }
        }

        /// <summary>
        /// Shows the plot history
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        private void ShowPlotHistoryCommand_Execute(object parameter)
        {
            // Null-conditional access lets the method return early when there is no current row,
            // no description or no plot id.
            var fertiPlotDescription = CurrentItems.CurrentItem?.FertiPlotDescription;

            if (fertiPlotDescription == null || fertiPlotDescription.PlotId.IsNullOrEmpty())
            {
                return;
            }

            var buttonClose = new DialogButtonDescription();
            buttonClose.Button = DialogHostFlags.CloseButton;
            // The history module receives the current plot id, the previous plot id and the
            // current harvest year.
            var historyModule = new PlotHistoryModule(fertiPlotDescription.PlotId, fertiPlotDescription.PreviousPlotId, CurrentHarvestYear);

            using (var form = new UIModalForm(historyModule,
                                              new PlotHistoryControl(),
                                              ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.PlotHistoryForm"),
                                              false, buttonClose))
            {
                historyModule.LoadData();
                // The form binds to the loaded item, so DataContext is set only after LoadData has
                // run.
                form.DataContext = historyModule.CurrentItem;
                form.ShowDialog();
            }
        }

        #endregion

        #endregion  
        #region IModalPVModule Members  

        /// <summary>
        /// Gets title to display on add treatment forms
        /// </summary>
        public override string TitleAddId
        {
            get
            {
                // Adding and modifying share one title key.
                return TitleModificationId;
            }
        }

        /// <summary>
        /// Gets title to display on modify/view treatment forms
        /// </summary>
        public override string TitleModificationId
        {
            get
            {
                return "Core.Fertilizing.InputFertiForm.Plot";
            }
        }

        /// <summary>
        /// Returns the filter used for collection loading
        /// </summary>
        public override FilterBase GetBusinessFilter()
        {
            // Returns the module's own ferti plot filter instance for collection loading.
            return FertiPlotFilter;
        }

        #endregion

        #region IActionModule Members

        /// <summary>
        /// Prepares the action modal
        /// </summary>
        /// <param name="actionMode">Kind of modal</param>
        /// <returns>The action modal parameter</returns>
        public ActionModalParameter PrepareActionModal(ActionModes actionMode, OperationKinds operationKinds, Common.Action.Action duplicatedAction)
        {
            // The title stays empty if actionMode carries none of the three flags tested below.
            string actionFormTitle = string.Empty;
            // The flags are tested in the order add, update, duplicate, and each match overwrites
            // the title. If several bits are set, the last matching test wins; for example,
            // AddAction | DuplicateAction gives the duplicate title.
            if ((actionMode & ActionModes.AddAction).Equals(ActionModes.AddAction))
            {
                actionFormTitle = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.CreateFertiActionModalTitle");
            }

            if ((actionMode & ActionModes.UpdateAction).Equals(ActionModes.UpdateAction))
            {
                // An advice whose IsClosed equals 1 gets the consultation title instead of the
                // update title.
                if (CurrentAdvice.IsClosed == 1)
                {
                    actionFormTitle = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ConsultationFertiActionModalTitle");
                }
                else
                {
                    actionFormTitle = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.UpdateFertiActionModalTitle");
                }
            }

            if ((actionMode & ActionModes.DuplicateAction).Equals(ActionModes.DuplicateAction))
            {
                actionFormTitle = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.DuplicateFertiActionModalTitle");
            }

            // Diagnosis in the action form inherits this module's specification-diagnosis switch
            // and is tagged with the fertilizing origin.
            DiagnosisParameters diagnosisParameters = new DiagnosisParameters() { IsSpecificationDiagnosisActive = IsSpecificationDiagnosisActive, Origin = ModuleOrigin.Fertilizing };

            // The default operation is the last operation id remembered by the module. The current
            // advice and the filter's default settings are passed through unchanged.
            return new ActionModalParameter()
            {
                ActionMode = actionMode,
                State = CommonStates.OpenFromFertiPlot,
                OperationKinds = operationKinds,
                DefaultOperationId = _lastActionOperationId,
                DefaultFilterSettings = FertiPlotFilter.DefaultFilterSettings,
                ActionFormTitle = actionFormTitle,
                Advice = CurrentAdvice,
                ActionTabItem = ActionTabItem.Fertilisation,
                DuplicatedAction = duplicatedAction,
                DiagnosisParameters = diagnosisParameters
            };
        }

        /// <summary>
        /// Manages the post treatment
        /// </summary>
        /// <param name="actionMode">Kind of modal</param>
        /// <param name="inputActionModule">Input action module</param>
        /// <param name="actionModalHelper">Action modal helper</param>
        /// <param name="dialogResult">Clic button user</param>
        public void PostTreatementActionModal(ActionModes actionMode, InputActionModule inputActionModule,
            ActionModalHelper<InputFertiModule, FertiPlot, FertiPlotView> actionModalHelper, DialogResult dialogResult)
        {
            // Nothing happens unless both this module and the input module have a current item.
            // When they do, results, stock, diagnosis and saving run for every dialogResult, which
            // is only passed on.
            if (inputActionModule != null)
            {
                if (CurrentItems?.CurrentItem != null && inputActionModule.CurrentItems.CurrentItem != null)
                {
                    // Holds the support ids of the action's plots, passed to UpdateResults. It
                    // remains null if no matching action is found on any row.
                    List<Guid> actionSupportIds = null;

                    // on prend en priorité celles de l'action en cours de création
                    var actionView = CurrentItems.CurrentItem.Actions?.CurrentItem;
                    if (!CurrentItems.CurrentItem.Actions.IsNullOrEmpty() && actionView != null)
                    {
                        actionSupportIds = actionView.ActionPlots.Select(item => item.SupportId).ToList();
                    }
                    // si no se cae en el caso de une action que existe deja en BD
                    else
                    {
                        // As a fallback, every row is scanned for an action with the same id as
                        // the edited action, and the plot support ids of the first match are
                        // taken.
                        foreach (var fertiPlot in (IEnumerable<FertiPlotView>)CurrentItems)
                        {
                            // dans le cas d'ajout sur plusieurs parcelles, il n'y a pas de current item
                            // l'action en cours est trouvée de manière arbitraire grâce à son identifiant
                            var action = fertiPlot.Actions
                                ?.FirstOrDefault(x => x.Id.IsEqual(inputActionModule.CurrentItems.CurrentItem.Id));

                            if (action != null)
                            {
                                actionSupportIds = action.ActionPlots.Select(x => x.SupportId).ToList();
                                break;
                            }
                        }
                    }

                    // Results and effluent stock are recomputed with the mode stored on the
                    // helper's parameter, not with the actionMode argument.
                    UpdateResults(inputActionModule, actionModalHelper.ActionModalParameter.ActionMode, dialogResult, actionSupportIds);

                    UpdateEffluentStock(inputActionModule, actionModalHelper.ActionModalParameter.ActionMode, dialogResult);

                    // YesToAll requests another duplicate. Plot rows the action touches get their
                    // actions loaded first. The modal then reopens in duplicate mode, seeded with
                    // the just-edited entity and a duplication count one higher, so 2 becomes 3.
                    if (dialogResult == DialogResult.YesToAll)
                    {
                        LoadUnloadedPlotActions(inputActionModule);                        

                        ActionModalExecute(ActionModes.DuplicateAction,
                            new DuplicateActionModalHelper<InputFertiModule, FertiPlot, FertiPlotView>
                            {
                                DuplicationCount = actionModalHelper.DuplicationCount + 1
                            },
                            inputActionModule.CurrentItems.CurrentItem.UpdatingEntity);
                    }

                    // Diagnosis and saving run after the duplicate branch.
                    RunCurrentDiagnosis();
                    // _saveAfterActionAdded is true only for the duration of SaveExecutedDefault.
                    _saveAfterActionAdded = true;
                    Manager.SaveExecutedDefault(this);
                    _saveAfterActionAdded = false;
                }
            }
        }

        /// <summary>
        /// Loads actions for the edited action's plots whose rows in this module have no Actions
        /// collection yet.
        /// </summary>
        private void LoadUnloadedPlotActions(InputActionModule inputActionModule)
        {
            var actionPlots = inputActionModule.CurrentItems?.CurrentItem?.ActionPlots
                    ?.Select(ap => ap.PlotId)
                    .ToHashSet();

            // Stops when the action has no plots or the module has no collection.
            if (actionPlots == null || !actionPlots.Any() || CurrentItems == null)
                return;

            // Intersect keeps only plot ids that are in the action and also belong to a row whose
            // Actions is still null. Ids of plots not listed in the module are ignored.
            var plotIds = actionPlots.Intersect(
                CurrentItems
                    .Where(f => f.Actions == null)
                    .Select(f => f.FertiPlotDescription.PlotId));

            if (!plotIds.Any())
                return;

            // The matching ids are copied into a HashSet for LoadActionData. Load errors collected
            // in br are reported through CheckBusinessResult.
            var br = new BusinessResult();
            HashSet<Guid> plotFilter = new HashSet<Guid>();
            foreach (Guid id in plotIds)
                plotFilter.Add(id);
            LoadActionData(plotFilter, br);

            base.CheckBusinessResult(br);
        }

        /// <summary>
        /// Adds to the action one ActionPlot for each plot in fertiPlots that it does not already
        /// support. Action and farm ids are copied from the plot entry whose SupportId is
        /// supportIdBase, and that base plot's supply quantities are scaled to each new plot's
        /// surface. Without a base entry, nothing is added.
        /// </summary>
        internal void AddSupportOnFertiAction(Common.Action.Action action, FertiPlotCollection fertiPlots, Guid supportIdBase, LookupOperation lookupOperation)
        {
            var actionPlotWithBase = action.ActionPlots?.Find(x => x.SupportId == supportIdBase);
            if (actionPlotWithBase == null)
            {
                return;
            }

            // Lists the support ids already present. Rows whose PlotSupportId is among them are
            // skipped, so existing plots are not added a second time.
            var plotSupportIds = new HashSet<Guid>(action.ActionPlots.Select(i => i.SupportId));
            foreach (FertiPlot fertiPlot in fertiPlots)
            {
                if (plotSupportIds.Contains(fertiPlot.FertiPlotDescription.PlotSupportId))
                {
                    continue;
                }

                LookupPlotSurfaceKind defaultLookupPlotSurfaceKind = GetDefaultLookupPlotSurfaceKind(fertiPlot.FertiPlotDescription.PlotId);
                // When a plot has no minimum-surface kind, or the lookup fails, the method
                // returns, and neither this plot nor any later plot gets a new entry.
                if (defaultLookupPlotSurfaceKind == null)
                {
                    return;
                }

                EntityKey plotsurfaceId;
                var lookupPlotSurfaceKindOperation = GetLookupPlotSurfaceKind(fertiPlot.FertiPlotDescription.PlotId, lookupOperation, out plotsurfaceId);

                // The worked surface defaults to the plot's own surface, and the kind ids default
                // to its minimum-surface kind. Surface.Value throws if the plot has no surface.
                decimal surface = fertiPlot.FertiPlotDescription.Surface.Value;
                Guid plotSurfaceKindId = defaultLookupPlotSurfaceKind.Id;
                Guid? speKindId = defaultLookupPlotSurfaceKind.Id;

                // An operation-specific surface kind with a nonzero surface replaces the surface
                // and both kind ids.
                if (lookupPlotSurfaceKindOperation != null && lookupPlotSurfaceKindOperation.Surface != decimal.Zero)
                {
                    surface = lookupPlotSurfaceKindOperation.Surface;
                    plotSurfaceKindId = lookupPlotSurfaceKindOperation.Id;
                    speKindId = lookupPlotSurfaceKindOperation.Id;
                }

                // New support and action-support ids are generated, and the zone kind is left
                // null.
                var newActionPlot = new ActionPlot
                {
                    SupportId = fertiPlot.FertiPlotDescription.PlotSupportId,
                    ActionSupportId = Guid.NewGuid(),
                    PlotId = fertiPlot.FertiPlotDescription.PlotId,
                    PlotSurfaceId = plotsurfaceId,
                    ActionId = actionPlotWithBase.ActionId,
                    FarmId = actionPlotWithBase.FarmId,
                    WorkedSurface = surface,
                    ZNTKindId = null,
                    SurfaceKindId = plotSurfaceKindId,
                    SPEKindId = speKindId
                };

                action.ActionPlots.Add(newActionPlot);

                // A supply gets a new per-plot entry only when it has an entry for the base
                // support.
                if (!action.ActionSupplies.IsNullOrEmpty())
                {
                    foreach (var actionSupply in action.ActionSupplies)
                    {
                        if (actionSupply != null)
                        {
                            // Finds the first supply with the same product id, which may be
                            // actionSupply itself. The base entry is read from that supply's list,
                            // while the new entry goes into actionSupply's list.
                            var actionSupplyTrouvee = action.ActionSupplies.Find(x => x.ProdFactId.IsEqual(actionSupply.ProdFactId));

                            if (actionSupplyTrouvee?.ActionSupportProdFacts != null)
                            {
                                var supplyBase = actionSupplyTrouvee.ActionSupportProdFacts.Find(x => x.ProdFactId.IsEqual(actionSupply.ProdFactId) && x.SupportId.IsEqual(supportIdBase));
                                if (supplyBase != null)
                                {
                                    // Quantity is scaled per unit of surface: a base of 120 over a
                                    // worked surface of 4 gives 30 per unit, so a new plot of 2.5
                                    // gets 75. The base plot's WorkedSurface must be nonzero,
                                    // since decimal division by zero throws.
                                    actionSupply.ActionSupportProdFacts.Add(new ActionSupportSupply
                                    {
                                        ActionSupportProdFactId = Guid.NewGuid(),
                                        SupportId = fertiPlot.FertiPlotDescription.PlotSupportId,
                                        ProdFactId = actionSupply.ProdFactId,
                                        Quantity = (supplyBase.Quantity / actionPlotWithBase.WorkedSurface) * surface,
                                        UnitId = supplyBase.UnitId
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the plot's MinSurface kind from the data provider. It returns null when the
        /// business result reports a failure or when no MinSurface row exists for the plot.
        /// </summary>
        private LookupPlotSurfaceKind GetDefaultLookupPlotSurfaceKind(Guid plotId)
        {
            LookupPlotSurfaceKindFilter lookupFilter = new LookupPlotSurfaceKindFilter();
            lookupFilter.PlotIds = new HashSet<Guid> { plotId };
            lookupFilter.LoadingLevel = LoadingLevel.SurfaceKindAndDefaultValue;
            lookupFilter.SurfaceKinds = SurfaceKinds.MinSurface;
            // The plot rule adjusts the filter from the module's plot settings before the query
            // runs.
            PlotRule.InitSurfaceKindFilterManagedProperty(
                lookupFilter,
                PlotSettings);

            var br = new BusinessResult();

            var lookups = LookupPlotSurfaceKindDataProvider.GetEntities(lookupFilter, out br);
            if (!CheckBusinessResult(br))
            {
                return null;
            }

            return lookups.FirstOrDefault(x => x.SurfaceKind == SurfaceKinds.MinSurface && x.PlotId == plotId);
        }

        /// <summary>
        /// Returns the surface kind the operation prescribes for the plot. It returns null when
        /// there is no operation, when the operation has no surface kind id, or when the provider
        /// finds nothing.
        /// </summary>
        private LookupPlotSurfaceKind GetLookupPlotSurfaceKind(Guid plotId, LookupOperation lookupOperation, out EntityKey plotsurfaceId)
        {
            plotsurfaceId = null;
            LookupPlotSurfaceKind lookupPlotSurfaceKindOperation = null;

            if (lookupOperation != null && !lookupOperation.SurfaceKindId.IsNullOrEmpty())
            {
                // The key combines the operation's surface kind id with the plot id. It is handed
                // back through plotsurfaceId even when the lookup returns null, and it stays null
                // only when the operation sets no surface kind.
                plotsurfaceId = EntityKey.Create(new LookupPlotSurfaceKind()
                {
                    Id = lookupOperation.SurfaceKindId,
                    PlotId = plotId
                });

                var lookUpOperation = this.LookupPlotSurfaceKindDataProvider.GetEntity(plotsurfaceId);
                if (lookUpOperation != null)
                {
                    lookupPlotSurfaceKindOperation = lookUpOperation;
                }
            }

            return lookupPlotSurfaceKindOperation;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Computes total surface selected
        /// </summary>
        internal void ComputeTotalSurfaceSelected()
        {
            // All five totals are reset to zero before summing.
            TotalPlotsSelected = 0;
            decimal value = 0;
            TotalSurfaceSelected = value;
            value = 0;
            TotalSPEManureSelected = value;
            value = 0;
            TotalSPELiquidManureSelected = value;
            value = 0;
            TotalSPEOtherSelected = value;
            // Only selected rows whose plot kind is not FarmPlot are counted and summed.
            foreach (var fertiPlotRow in CurrentItems?.SelectedItems)
            {
                if (fertiPlotRow.FertiPlotDescription?.PVPlotKind != PVPlotKinds.FarmPlot)
                {
                    TotalPlotsSelected = TotalPlotsSelected + 1;
                    TotalSurfaceSelected = TotalSurfaceSelected + (fertiPlotRow.FertiPlotDescription?.Surface ?? 0);
                    // The first, second and third entries of PlotSPESpreadingSurfaces feed the
                    // manure, liquid manure and other totals. A row without PlotSurfaces adds
                    // zero; otherwise its list must hold at least three entries.
                    TotalSPEManureSelected = TotalSPEManureSelected + (fertiPlotRow.PlotSurfaces?.PlotSPESpreadingSurfaces[0].SpreadingSurface ?? 0);
                    TotalSPELiquidManureSelected = TotalSPELiquidManureSelected + (fertiPlotRow.PlotSurfaces?.PlotSPESpreadingSurfaces[1].SpreadingSurface ?? 0);
                    TotalSPEOtherSelected = TotalSPEOtherSelected + (fertiPlotRow.PlotSurfaces?.PlotSPESpreadingSurfaces[2].SpreadingSurface ?? 0);
                }
            }
        }

        #endregion



        #region EventHandler  

        /// <summary>
        /// Fires when module collection context current item changes.
        /// </summary>
        private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<FertiPlotView> e)
        {
            var fertiBR = new BusinessResult();
            // The working ferti list is rebuilt on every change, even when the current item
            // becomes null, and its errors are reported before the null check.
            this.Initialize_CurrentFertiList(FertiListKinds.Working, null, true, fertiBR);
            CheckBusinessResult(fertiBR);

            if (e.NewCurrentItem == null)
            {
                return;
            }

            // Diagnosis results are re-checked only once the per-plot diagnostic dictionary
            // exists. Earlier results are cleared first so they do not mix with the new row's.
            if (_dicDiagnosticBRByFertiPlot != null)
            {
                base.ClearBusinessResult();
                CurrentItemCheckDiagnosisBR(e.NewCurrentItem, true);
            }

            // Records the new row's plot description entity and notifies bindings that
            // DataUsedInCurrentMethod may have changed.
            _methodDataIdentifier.CurrentFertiPlotDescription = e.NewCurrentItem.FertiPlotDescription.Entity;
            RaisePropertyChanged(nameof(DataUsedInCurrentMethod));
        }

        #endregion
    }
}
