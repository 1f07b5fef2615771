/*
 * Runs plot diagnoses for the plot module and shows their results in the grid, the input pane and
 * on the map. A diagnosis run clears earlier results for the affected plots and gathers plot ids
 * for the chosen context. It then asks the diagnosis service for them in blocks and stores the
 * merged business result in a module field before displaying it. The clearing helpers share those
 * result fields and the plots' Diagnosis values, where null means not diagnosed and an empty
 * Diagnosis means diagnosed without findings. Each run ends by recording the diagnosis kind as
 * current and sending a timing metric.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.PVEnvironment.Helper;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Engine.Diagnosis.Fertilizing;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    using InputPlot;

    public partial class InputPlotModule : PVModule<PV.Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// Command handler behind the diagnosis commands; it works only in the Text and Map display
        /// modes, and any other parameter shows the popupMsg resource text instead.
        /// </summary>
        private static void DiagnosisExecute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e, DiagnosisCategory diagnosisCategory, DiagnosisKind diagnosisKind, int tabControlIndex, string popupMsg, bool sortByDiagnosisColumn)
        {
            if (e.Parameter == Progiciel.Windows.Input.DisplayDataModesAvailables.Text || e.Parameter == Progiciel.Windows.Input.DisplayDataModesAvailables.Map)
            {
                // Pending edits are saved first, and the diagnosis runs only if the save reports
                // success.
                if (e.EntityView.Manager.SaveExecutedDefault(sender))
                {
                    e.EntityView.CurrentDiagnosisCategory = diagnosisCategory;
                    e.EntityView.InitGroupDataTotals();
                    // The sort flag is raised only for the RunDiagnosis call and is always reset
                    // to false afterwards, so later runs do not re-sort by the diagnosis column.
                    if (sortByDiagnosisColumn)
                    {
                        e.EntityView.SortByDiagnosisColumn = true;
                    }
                    e.EntityView.RunDiagnosis(DiagnosisContext.GridSearchResult, diagnosisKind);
                    e.EntityView.SortByDiagnosisColumn = false;
                    e.EntityView.CurrentTabControlIndex = tabControlIndex;
                    // Diagnosis labels are switched on only when the command was started from the
                    // map view.
                    if (e.Parameter == Progiciel.Windows.Input.DisplayDataModesAvailables.Map)
                    {
                        e.EntityView.SetLabelVisible(true);
                    }
                }
            }
            else
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString(popupMsg), System.Windows.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Sends each plot's current Diagnosis to the map sheet, keyed by its map object id. Plots
        /// with an empty MapObjectId have no map shape and are skipped, and nothing happens when
        /// MapEngine is null.
        /// </summary>
        void UpdateDiagMapLabels(IEnumerable<PlotView> plots)
        {
            if (MapEngine == null)
            {
                return;
            }
            PVMapEngine.UpdateDiagnosisLabels(MapCategorySheetView.SheetId, plots.Where(item => item.MapObjectId != Guid.Empty).Select(item => new KeyValuePair<Guid, Diagnosis>(item.MapObjectId,item.Diagnosis)));
        }

        /// <summary>
        /// Same path as UpdateDiagMapLabels, but pairs every map object with a null diagnosis so
        /// that its label is removed.
        /// </summary>
        void HideDiagMapLabels(IEnumerable<PlotView> plots)
        {
            if (MapEngine == null)
            {
                return;
            }
            PVMapEngine.UpdateDiagnosisLabels(MapCategorySheetView.SheetId, plots.Where(item => item.MapObjectId != Guid.Empty).Select(item => new KeyValuePair<Guid, Diagnosis>(item.MapObjectId, null)));
        }

        /// <summary>Runs the diagnosis the module shows (<see cref="CurrentDiagnosis"/>) in that context.</summary>
        public void RunDiagnosis(DiagnosisContext diagnosisContext)
        {
            RunDiagnosis(diagnosisContext, CurrentDiagnosis);
        }

        /// <summary>
        /// Main diagnosis entry point. The context decides which plots are diagnosed: the grid's
        /// plots or the input pane's current plot and its actions' plots. The kind flags decide
        /// which checks run, and isProdEnvironment is used only by the standard filter.
        /// </summary>
        public void RunDiagnosis(DiagnosisContext context, DiagnosisKind diagnoses, bool? isProdEnvironment = null)
        {
            // Becomes false only when a specification diagnosis asks for diagnostics to stay
            // inactive, and then the diagnosis columns are cleared instead of shown.
            var isActivateDiagnostics = true;

            DiagnosisFilter diagnosisFilter;
            var begin = DateTime.Now;
            // Returns before the wait status is shown and before any stored result is cleared.
            if (CurrentItems == null)
            {
                return;
            }
            Wait.ShowWaitStatus();
            ClearDiagnosis(context);
            // No explicit kind means running whatever is activated for the current category; the
            // lookup always uses the grid context, even from the input pane.
            if (diagnoses == DiagnosisKind.NoDiagnosis || diagnoses == 0)
            {
                diagnoses = new DiagnosisManager().GetActivatedDiagnoses(DiagnosisContext.GridSearchResult, CurrentDiagnosisCategory);
            }

            // This list is handed to the filter by reference and filled only further down, so the
            // filter sees the ids added by either context branch.
            var plotIds = new List<Guid>();
            // Either OAD fertilizing flag selects the fertilizing filter, which takes the action
            // status settings instead of a harvest year and an environment flag.
            if (diagnoses.HasFlag(DiagnosisKind.OADFertiDiagnosis) || diagnoses.HasFlag(DiagnosisKind.OADFertiDiagnosisWithWarning))
            {
                diagnosisFilter = new FertiDiagnosisFilter()
                {
                    PlotIds = plotIds,
                    ActionStatus = ActionFilterSettings.ActionStatuses,
                    IsLauchingFromPlotDiagnosticTest= IsLauchingFromPlotDiagnosticTest
                };
            }
            else
            {
                if (!isProdEnvironment.HasValue)
                {
                    isProdEnvironment = EnvironmentHelper.IsProdEnvironment;
                }

                diagnosisFilter = new DiagnosisFilter
                {
                    PlotIds = plotIds,
                    HarvestYearId = PlotFilter.DefaultFilterSettings.HarvestYearId,
                    IsProdEnvironment = isProdEnvironment,
                    IsLauchingFromPlotDiagnosticTest=IsLauchingFromPlotDiagnosticTest
                };
            }

            if (context == DiagnosisContext.GridSearchResult)
            {
                // With zero or one selected row the whole current list is diagnosed; with two or
                // more, only the selection.
                var items = CurrentItems.SelectedItems.Count <= 1 ? CurrentItems.AsEnumerable() : CurrentItems.SelectedItems;
                items = items.Where(item => !item.IsTrace && item.IsVisibleInMaster);

                if (CurrentDiagnosisCategory == DiagnosisCategory.Herbicide)
                {
                    items = items.Where(item => item.PlotCrop.PVPlotKind == PV.Common.Parcels.Plot.PVPlotKinds.AgriPlot);
                }
                else if (CurrentDiagnosisCategory == DiagnosisCategory.XoadErrorDiagnosis)
                {
                    // For this category the plot set is replaced entirely by _oadDiagPlots, so the
                    // trace and visibility filters above do not apply to it.
                    items = _oadDiagPlots;
                }

                plotIds.AddRange(items.Select(item => item.Id));

                // Exact equality: the specification path is taken only when it is the sole flag,
                // and a combination goes through the block service instead.
                if (diagnoses == DiagnosisKind.SpecificationDiagnosis)
                {
                    isActivateDiagnostics = RunSpecificationDiagnosis(items.ToList(), out _diagnosisBusinessResult);
                }
                else
                {
                    RunDiagnosisByBlock(context, diagnoses, diagnosisFilter, out _diagnosisBusinessResult);
                }

                if (CurrentDiagnosisCategory == DiagnosisCategory.FertiMineral ||
                    CurrentDiagnosisCategory == DiagnosisCategory.FertiOrganic || diagnoses.HasFlag(DiagnosisKind.FertiCeilingDiagnosis))
                {
                    // Plot ids are read from the "Id" key of each entity the result refers to. The
                    // sequence is lazy, so it is re-enumerated for each Contains check below.
                    var errorPlotIds = _diagnosisBusinessResult.EntitiesRef.Select(er => (Guid)er.IdEntity["Id"]);
                    var businessResult = new BusinessResult();
                    // Actions are loaded only for plots that reported a finding and whose actions
                    // are not loaded yet.
                    LoadActionData(new HashSet<Guid>(items.Where(p => p.Actions == null && errorPlotIds.Contains(p.Id)).Select(p => p.Id)), businessResult, true);
                    CheckBusinessResult(businessResult);
                }

                // Every diagnosed plot gets an empty Diagnosis, which marks it as diagnosed with
                // no findings, before the stored result is displayed further down.
                SetDiagnosisOk(items);
            }
            else if (context == DiagnosisContext.InputPane)
            {
                if (CurrentItems.Count > 0 && CurrentItems.CurrentItem != null)
                {
                    if (CurrentItems.CurrentItem.Actions != null)
                    {
                        // Plots of actions removed from the current plot are rediagnosed too,
                        // since removing an action can change their results; Contains keeps these
                        // ids unique.
                        foreach (var action in ((ListPropertyDescriptor<PV.Common.Parcels.Plot.Plot, PlotView, PV.Common.Action.Action, ActionView, ListView<ActionView>>)PlotView.ActionsProperty).GetRemovedItems(CurrentItems.CurrentItem.Actions))
                        {
                            foreach (var actionPlot in action.ActionPlots)
                            {
                                if (!plotIds.Contains(actionPlot.PlotId))
                                {
                                    plotIds.Add(actionPlot.PlotId);
                                }

                            }
                        }
                        if (CurrentItems.CurrentItem.Actions.CurrentItem != null && !CurrentItems.CurrentItem.Actions.CurrentItem.ActionPlots.IsNullOrEmpty())
                        {
                            var plots = CurrentItems.CurrentItem.Actions.CurrentItem.ActionPlots.Select(item => item.PlotId);
                            if (!plots.IsNullOrEmpty())
                            {
                                // The current action's plots are appended without a duplicate
                                // check, so an id can appear twice in the filter.
                                plotIds.AddRange(plots.ToList());
                            }
                        }
                    }

                    if (!plotIds.Contains(CurrentItems.CurrentItem.Id))
                    {
                        plotIds.Add(CurrentItems.CurrentItem.Id);
                    }

                    RunDiagnosisByBlock(context, diagnoses, diagnosisFilter, out _inputDiagnosisBusinessResult);
                }
            }

            if (isActivateDiagnostics)
            {
                DisplayDiagnosisBusinessResult(context, diagnoses, false);

                if (IsMapMode)
                {
                    // In map mode only the plots just diagnosed get new labels, looked up again by
                    // id.
                    UpdateDiagMapLabels(plotIds.Select(id => GetPlotView(id)));
                }
            }
            else
            {
                ClearDiagnosisColumn();
            }
            // This runs after ClearDiagnosisColumn as well, so CurrentDiagnosis holds the
            // requested kinds even when the column was cleared.
            CurrentDiagnosis = diagnoses;
            AddTraceDiagnosis(diagnoses, diagnosisFilter, begin);
        }

        /// <summary>
        /// Sends one timing metric per run, the seconds elapsed since begin, with the plot count,
        /// the kind flags and their categories. Nothing is sent for NoDiagnosis or an empty plot
        /// list.
        /// </summary>
        private static void AddTraceDiagnosis(DiagnosisKind diagnoses, DiagnosisFilter diagnosisFilter, DateTime begin)
        {
            if (diagnoses != DiagnosisKind.NoDiagnosis)
            {
                if (diagnosisFilter.PlotIds?.Count > 0)
                {
                    var diagCats = EnumHelperPV.MasterLongEnumValuesOf<DiagnosisCategory, DiagnosisKind>(diagnoses);
                    var metricProperties = new TraceMetricParameters();
                    metricProperties.SetProperty("Nombre_Parcelles", diagnosisFilter.PlotIds.Count.ToString());
                    metricProperties.SetProperty("Alertes", diagnoses.ToString());
                    metricProperties.SetProperty("Types_Alertes", String.Join(",", diagCats.ToArray()));
                    Trace.TrackMetric("Diag_Plot_UI", (DateTime.Now - begin).TotalSeconds, metricProperties);
                }
            }
        }

        /// <summary>
        /// Calls the diagnosis service in blocks of up to 50 plot ids and merges every block's
        /// result into businessResult. Example: 120 ids give calls for 50, 50 and 20 ids. The
        /// fourth range is empty, which ends the loop. Zero ids make no call and return an empty
        /// result.
        /// </summary>
        void RunDiagnosisByBlock(DiagnosisContext context, DiagnosisKind diagnoses, DiagnosisFilter diagnosisFilter, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            const int blockSize = 50;
            // Both the id list and the filter are deep-copied, so removing ids and swapping
            // PlotIds per block leaves the caller's filter and its id list unchanged.
            var listIds = diagnosisFilter.PlotIds.DeepCopy();
            var diagFilterClone = diagnosisFilter.DeepCopy();
            int countIds = listIds.Count >= blockSize ? blockSize : listIds.Count;
            // The HashSet collapses duplicate ids within a block, but RemoveRange still removes
            // the full countIds, so the loop moves on correctly.
            var plotIdToDiag = new HashSet<Guid>(listIds.GetRange(0, countIds));
            var waitMsg = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisInProgress");
            using (var wait = new Map.Spreading.Wait(listIds.Count, waitMsg, true))
            {
                while (plotIdToDiag.Count > 0)
                {
                    diagFilterClone.PlotIds = plotIdToDiag.ToList();
                    businessResult.Merge(this.InstanceOf<IDiagnosisManagerService>().PlotDiagnosis(context, diagnoses, diagFilterClone, UnitSettings));
                    wait.Position += plotIdToDiag.Count;
                    // When cancelled, the method returns with only the blocks finished so far
                    // merged in.
                    if (wait.CheckCancel())
                    {
                        return;
                    }
                    listIds.RemoveRange(0, countIds);
                    countIds = listIds.Count >= blockSize ? blockSize : listIds.Count;
                    plotIdToDiag = new HashSet<Guid>(listIds.GetRange(0, countIds));
                }
            }
        }

        /// <summary>
        /// Clears diagnosis values for the plots the coming run will touch: all diagnosed grid
        /// plots, or the input pane's current plot plus its removed and current actions' plots.
        /// Then it drops every stored result in either context.
        /// </summary>
        void ClearDiagnosis(DiagnosisContext context)
        {
            List<PlotView> plotsToClear = null;
            if (context == DiagnosisContext.GridSearchResult)
            {
                // A non-null Diagnosis, including an empty one from SetDiagnosisOk, marks a plot
                // as diagnosed and therefore to be cleared.
                plotsToClear = CurrentItems.Where(item => item.Diagnosis != null).ToList();
            }
            else if (context == DiagnosisContext.InputPane && !CurrentItems.IsNullOrEmpty() && CurrentItems.CurrentItem != null)
            {
                var actionPlotIds = new HashSet<Guid>();
                if (CurrentItems.CurrentItem.Actions != null)
                {
                    var removedActions = ((ListPropertyDescriptor<PV.Common.Parcels.Plot.Plot, PlotView, PV.Common.Action.Action, ActionView, ListView<ActionView>>)PlotView.ActionsProperty).GetRemovedItems(CurrentItems.CurrentItem.Actions);
                    actionPlotIds.UnionWith(removedActions.SelectMany(item => item.ActionPlots).Select(item => item.PlotId));
                    if (CurrentItems.CurrentItem.Actions.CurrentItem != null && !CurrentItems.CurrentItem.Actions.CurrentItem.ActionPlots.IsNullOrEmpty())
                    {
                        actionPlotIds.UnionWith(CurrentItems.CurrentItem.Actions.CurrentItem.ActionPlots.Select(item => item.PlotId));
                    }
                }

                plotsToClear = CurrentItems.Where(item => actionPlotIds.Contains(item.Id) || item.Id == CurrentItems.CurrentItem.Id).ToList();
            }

            if (plotsToClear != null)
            {
                ClearDiagnosis(plotsToClear);
            }

            IsSpecificationDiagnosisActive = false;
            SpecificationDiagnosisManagerResult = null;
            _diagnosisBusinessResult = null;
            _inputDiagnosisBusinessResult = null;
            _dicDiagnosticBRByPlot = null;
            _dicMileosBRByPlot = null;
            ClearBusinessResult();
        }

        /// <summary>
        /// Resets each plot to undiagnosed and clears its actions' warning levels. In map mode it
        /// then pushes the now null diagnoses, which removes the labels. The plots are enumerated
        /// twice, so callers pass materialised lists.
        /// </summary>
        void ClearDiagnosis(IEnumerable<PlotView> plots)
        {
            foreach (var plotView in plots)
            {
                plotView.Diagnosis = null;
                plotView.HasFertiCeilingWarning = false;

                if (plotView.Actions != null)
                {
                    foreach (ActionView actionView in plotView.Actions)
                    {
                        actionView.HasWarning = DiagnosisInfoLevel.None;
                    }
                }
            }

            if (IsMapMode)
            {
                UpdateDiagMapLabels(plots);
            }
        }

        /// <summary>
        /// Gives each plot an empty Diagnosis rather than null, so the plot counts as diagnosed
        /// with no findings and is cleared by the next grid run.
        /// </summary>
        static void SetDiagnosisOk(IEnumerable<PlotView> plots)
        {
            foreach (var plotView in plots)
            {
                plotView.Diagnosis = new Diagnosis(Enumerable.Empty<DiagnosisItem>());
                plotView.HasFertiCeilingWarning = false;

                if (plotView.Actions != null)
                {
                    foreach (ActionView actionView in plotView.Actions)
                    {
                        actionView.HasWarning = DiagnosisInfoLevel.None;
                    }
                }
            }
        }

        /// <summary>
        /// Hides every diagnosis column and the summary and resets the current diagnosis and
        /// category to none.
        /// </summary>
        void ClearDiagnosisColumn()
        {
            DisplayDiagnosisColumn = RightType.Undefined;
            DisplayActionDiagnosisColumn = RightType.Undefined;
            DisplaySpecificationDiagnosisColumn = RightType.Undefined;
            IsSpecificationDiagnosisActive = false;
            DiagSummary.Hide();
            // Plot values are cleared only when a map engine exists, and the labels are then
            // pushed a second time after ClearDiagnosis.
            if (PVMapEngine != null)
            {
                var plots = CurrentItems.Where(plot => plot.Diagnosis != null).ToList();
                ClearDiagnosis(plots);
                UpdateDiagMapLabels(plots);
            }

            // The business result is cleared here only when per-plot diagnostic results were
            // stored.
            if (_dicDiagnosticBRByPlot != null)
            {
                _dicDiagnosticBRByPlot = null;
                ClearBusinessResult();
            }

            CurrentDiagnosis = DiagnosisKind.NoDiagnosis;
            CurrentDiagnosisCategory = DiagnosisCategory.None;
            _isCurrentItemChange = false;
        }

        /// <summary>
        /// The four geometry and data error kinds become Error items and every other kind a
        /// Warning, keeping the violation's kind and message.
        /// </summary>
        private static DiagnosisItem MakeDiagnosisItem(BusinessViolation bv)
        {
            return new DiagnosisItem(bv.ErrorKind == BusinessErrorKindsPV.PACDiagnosis.PlotGeometryError
                || bv.ErrorKind == BusinessErrorKindsPV.PACDiagnosis.PlotDataError
                || bv.ErrorKind == BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError
                || bv.ErrorKind == BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError
                ? DiagnosisInfoLevel.Error
                : DiagnosisInfoLevel.Warning, bv.ErrorKind, bv.Message);
        }
    }
}
