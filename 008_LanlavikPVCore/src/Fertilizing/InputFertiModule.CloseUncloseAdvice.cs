/*
 * Reacts to edits of the three previous-dose fields, gives new meadow farming modes a fresh id,
 * and backs the grouped split, biomass and close/unclose advice commands of the fertilization
 * module. The close/unclose command reads its parameter as a string and hands off to one of three
 * helpers for closing the current advice, closing the previous campaign's advice, or reopening the
 * current one. Each helper receives the metric name, stopwatch and trace parameters by reference
 * and fills them in only once the user has confirmed. The dispatcher then reports the merged
 * result and records the timing metric only if a name was set.
 */
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Spotifarm.Biomass;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Fertilizing {
    /// <summary>
    /// Fertilization module
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, InputFerti.FertiPlotView>, Lanlavik.PV.Core.Parcels.Plot.IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView> {

        /// <summary>
        /// A non-null, nonzero previous dose clears the violations on the penultimate and
        /// antepenultimate doses of the same row. A null or zero value leaves them in place. In
        /// every case the change is then passed on to PreviousInputFertilizerProperty_Changed.
        /// </summary>
        private void PreviousDoseProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<PreviousInputFertilizer, PreviousInputFertilizerView, decimal?> e) {
            if (e.CurrentValue.HasValue) {
                if (e.CurrentValue.Value != decimal.Zero) {
                    PreviousInputFertilizerView.PenultimateDoseProperty.ClearViolations(e.EntityView);
                    PreviousInputFertilizerView.AntePenultimateDoseProperty.ClearViolations(e.EntityView);
                }
            }
            PreviousInputFertilizerProperty_Changed(sender, e);
        }

        /// <summary>
        /// Same rule as the previous handler, centred on the penultimate dose: a nonzero value
        /// clears the violations on the other two dose fields before the shared handler runs.
        /// </summary>
        private void PenultimateDoseProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<PreviousInputFertilizer, PreviousInputFertilizerView, decimal?> e) {
            if (e.CurrentValue.HasValue) {
                if (e.CurrentValue.Value != decimal.Zero) {
                    PreviousInputFertilizerView.PreviousDoseProperty.ClearViolations(e.EntityView);
                    PreviousInputFertilizerView.AntePenultimateDoseProperty.ClearViolations(e.EntityView);
                }
            }
            PreviousInputFertilizerProperty_Changed(sender, e);
        }

        /// <summary>
        /// Clears the other two dose fields' violations on a nonzero value. Unlike the two handlers
        /// above, it does not call PreviousInputFertilizerProperty_Changed afterwards.
        /// </summary>
        private void AntePenultimateDoseProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<PreviousInputFertilizer, PreviousInputFertilizerView, decimal?> e) {
            if (e.CurrentValue.HasValue) {
                if (e.CurrentValue.Value != decimal.Zero) {
                    PreviousInputFertilizerView.PreviousDoseProperty.ClearViolations(e.EntityView);
                    PreviousInputFertilizerView.PenultimateDoseProperty.ClearViolations(e.EntityView);
                }
            }
        }

        /// <summary>
        /// Every meadow farming mode created through this instance gets a newly generated Guid as
        /// its identifier.
        /// </summary>
        private void MeadowFarmingModeViewInstance_SetDefaultValues(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<MeadowFarmingMode, MeadowFarmingModeView> e) {
            e.NewEntity.MeadowFarmingModeId = Guid.NewGuid();
        }

        #region GroupedInputSplitCommand

        [DependOn(nameof(AdviceRightType))]
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.IsAdded")]
        [DependOn("IsMapMode")]
        [DependOn("CurrentAdvice.IsClosed")]
        public ViewCommand GroupedInputSplitCommand { get { return this.GetValue(GroupedInputSplitCommandProperty); } }

        private static void GroupedInputSplitCommandProperty_CanExecute(object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandCanExecuteEventArgs<InputFertiModule> e) {
            // Enum values are compared as unsigned numbers, so any grouped-input right above
            // NoAccess enables the command. A read-only right therefore enables it, but Execute
            // then does nothing.
            e.CanExecute = (uint)e.EntityView.GroupedInputRightType > (uint)RightType.NoAccess;
        }

        private static void GroupedInputSplitCommandProperty_Execute(object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputFertiModule> e) {
            // Only a ReadAndWrite right goes on; any lower right returns silently without a
            // message.
            if (e.EntityView.GroupedInputRightType != RightType.ReadAndWrite) {
                return;
            }
            // Reuses the plain grouped input command's execute handler with the same arguments.
            GroupedInputCommandProperty_Execute(sender, e);
        }

        #endregion // GroupedInputSplitCommand


        #region BiomassSpotifarmCommand

        [DependOn("CurrentItems.IsEmpty")]
        public ViewCommand BiomassSpotifarmCommand { get { return this.GetValue(BiomassSpotifarmCommandProperty); } }

        private static void BiomassSpotifarmCommandProperty_CanExecute(object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandCanExecuteEventArgs<InputFertiModule> e) {
            // Enabled as soon as the module has at least one current item.
            e.CanExecute = e.EntityView.CurrentItems.Any();
        }

        private static void BiomassSpotifarmCommandProperty_Execute(object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputFertiModule> e) {
            // Builds the command from the client's current domain id, this module and the shared
            // resources, then runs it at once.
            var spotifarmCmd = new BiomassSpotifarmCommand(ClientContext.Current.DomainId, e.EntityView, ApplicationResources.Instance);
            spotifarmCmd.Execute();
        }

        #endregion // BiomassSpotifarmCommand

        #region CloseUncloseAdviceCommand

        [DependOn("CurrentItems.IsEmpty")]
        public ViewCommand CloseUncloseAdviceCommand { get { return this.GetValue(CloseUncloseAdviceCommandProperty); } }

        private static void CloseUncloseAdviceCommandProperty_CanExecute(object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandCanExecuteEventArgs<InputFertiModule> e) {
            // A null CurrentAdvice makes the comparison false. Only an advice with IsClosed equal
            // to 1 is always enabled, so it can be reopened even when the list is empty. Otherwise
            // the command needs at least one current item.
            if (e.EntityView.CurrentAdvice?.IsClosed == 1) {
                e.CanExecute = true;
            }
            else {
                e.CanExecute = e.EntityView.CurrentItems.Any();
            }
        }

        private static void CloseUncloseAdviceCommandProperty_Execute(object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputFertiModule> e) {
            var sw = new Stopwatch();
            var nameOfMetric = string.Empty;
            TraceMetricParameters tep = null;
            var result = new BusinessResult();

            // The parameter is matched against the string form of each CloseAdviceParameter value.
            // A parameter matching none of them leaves the result empty and the metric name unset.
            if (e.Parameter.ToString() == EnumHelperPV.StringValueOf(CloseAdviceParameter.CloseAdvice)) {
                result.Merge(ExecuteCloseAdvice(e, ref nameOfMetric, ref sw, ref tep));
            } else if (e.Parameter.ToString() == EnumHelperPV.StringValueOf(CloseAdviceParameter.ClosePreviousAdvice)) {
                result.Merge(ExecuteClosePreviousAdvice(e, ref nameOfMetric, ref sw, ref tep));
            } else if (e.Parameter.ToString() == EnumHelperPV.StringValueOf(CloseAdviceParameter.UncloseAdvice)) {
                result.Merge(ExecuteUncloseAdvice(e, ref nameOfMetric, ref sw, ref tep));
            }

            // Runs even when no helper was called or the user cancelled; in those cases it
            // receives an empty result.
            e.EntityView.CheckBusinessResult(result);

            // The helpers set the name only after confirmation, so cancelled or unmatched actions
            // are neither stopped nor tracked.
            if (!string.IsNullOrEmpty(nameOfMetric)) {
                sw.Stop();
                Lanlavik.Diagnostics.Trace.TrackMetric(nameOfMetric, sw.Elapsed.TotalSeconds, tep);
            }
        }

        /// <summary>
        /// Returns an empty result when there is no current advice or the user does not confirm.
        /// Otherwise it reopens the advice with CloseAdvice(..., false) and regenerates the plots'
        /// actions by block. It then refreshes the rows, decides on the validation warning, and
        /// rebuilds the advice dependencies and map objects.
        /// </summary>
        private static BusinessResult ExecuteUncloseAdvice(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputFertiModule> e, ref string traceMetricName, ref Stopwatch chrono, ref TraceMetricParameters tep) {
            var result = new BusinessResult();
            var entityView = e.EntityView;
            if (entityView.CurrentAdvice == null) {
                return result;
            }

            if (Lanlavik.Windows.DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Fertilizing.%Activity%.Message.UnclosingAdviceMessage", entityView.CurrentHarvestYear.YearId.ToString(CultureInfo.InvariantCulture))) != MessageBoxResult.OK) {
                return result;
            }
            traceMetricName = "Fumure_Decloturer_PPF";
            chrono.Start();
            Wait.ShowWaitStatus();

            // Loads the plots' light action data before the advice is reopened.
            entityView.LoadData(FertiPlotInfoLevels.ActionsLight);

            result.Merge(entityView.CloseAdvice(entityView.CurrentAdvice, false));

            if (!result.IsSuccess) {
                // A failed reopen stops here, before any action update. The caller still reports
                // the failure and records the metric, because the name was already set.
                return result;
            }

            var businessResult = FertilizingManager.UpdateFertiPlotActionByBlock(new FertiPlotCollection(entityView.CurrentEntities));
            result.Merge(businessResult);

            if (!result.IsSuccess) {
                return result;
            }
            if (result.IsSuccess) {
                // A null or empty list from the block update leaves the rows as they are.
                if (!businessResult.Value.IsNullOrEmpty()) {
                    foreach (var fertiPlot in businessResult.Value) {
                        // Returned plots are matched to rows by Id. A plot with no matching row is
                        // skipped for clearing but is still part of the LoadFrom below.
                        var fertiPlotView = entityView.CurrentItems.FirstOrDefault(x => x.Id.IsEqual(fertiPlot.Id));
                        if (fertiPlotView != null) {
                            // Sets the row's Actions to null through SetValueWithoutEdit before
                            // LoadFrom refreshes the entities from the returned plots.
                            fertiPlotView.SetValueWithoutEdit<FertiPlotView, Common.Action.Action, Lanlavik.PV.Core.Action.InputAction.ActionView, ListView<Lanlavik.PV.Core.Action.InputAction.ActionView>>(FertiPlotView.ActionsProperty, null);
                        }
                    }
                    entityView.CurrentEntities.LoadFrom(businessResult.Value);
                }
            }
            // The warning depends on the advice's IsFarmstarValidated flag, read while items
            // remain. If the list is empty, CurrentAdvice is set to null instead and no warning is
            // shown.
            var displayWarning = false;
            if (entityView.CurrentItems.Any()) {
                displayWarning = entityView.CurrentAdvice.IsFarmstarValidated;
            } else {
                entityView.CurrentAdvice = null;
            }

            entityView.InitializeAdviceDependencies();
            entityView.InitDicMapObjectView();
            // Built after the steps above, so a cleared advice yields the "Pas de conseil"
            // property instead of farm and campaign ids.
            tep = CreateCloseUncloseTrace(entityView.CurrentAdvice, entityView.CurrentItems?.Count);

            if (displayWarning) {
                Lanlavik.Windows.DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.UncloseFarmstarValidatedAdviceWarning"));
            }

            return result;
        }

        /// <summary>
        /// Closes _previousAdvice after the user confirms. The message shows the year before the
        /// current one (YearId minus one). The trace carries no plot count.
        /// </summary>
        private static BusinessResult ExecuteClosePreviousAdvice(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputFertiModule> e, ref string traceMetricName, ref Stopwatch chrono, ref TraceMetricParameters tep) {
            var result = new BusinessResult();
            var entityView = e.EntityView;
            if (Lanlavik.Windows.DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Fertilizing.%Activity%.Message.ClosingAdviceMessage", (e.EntityView.CurrentHarvestYear.YearId - 1).ToString(CultureInfo.InvariantCulture))) == MessageBoxResult.OK) {
                traceMetricName = "Fumure_Cloturer_PPF_Precedent";
                chrono.Start();
                try {
                    // The hourglass is stopped in finally, so it ends even if CloseAdvice throws.
                    Common.Hourglass.StartWait();
                    result.Merge(entityView.CloseAdvice(entityView._previousAdvice, true));
                    tep = CreateCloseUncloseTrace(entityView._previousAdvice);
                } finally {
                    Common.Hourglass.StopWait();
                }
            }
            return result;
        }

        private static BusinessResult ExecuteCloseAdvice(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputFertiModule> e, ref string traceMetricName, ref Stopwatch chrono, ref TraceMetricParameters tep) {
            var result = new BusinessResult();
            var entityView = e.EntityView;
            // Nothing happens, and an empty result is returned, unless SaveExecutedDefault on the
            // module manager returns true.
            if (((Lanlavik.Windows.Data.UIModuleManager)e.EntityView.Manager).SaveExecutedDefault(entityView)) {
                var diagResult = new BusinessResult();
                // The closing diagnosis runs only when the domain setting equals YesNoCode.Yes.
                // Otherwise diagResult stays an empty result with no violations.
                if (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsClosedFertiDiagnosisActive == (int)YesNoCode.Yes) {
                    diagResult = RunDiagFerti(e);
                }
                var askCloseAdvice = true;
                // With violations, a Yes/No box opens. Yes shows the diagnosis and cancels the
                // closing. Any other answer closes the advice with no further confirmation.
                if (diagResult.HasViolations()) {
                    if (Lanlavik.Windows.DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Fertilizing.Message.UnclosingDiagErrorMessage"), MessageBoxButton.YesNo, MessageBoxResult.Yes) == MessageBoxResult.Yes) {
                        askCloseAdvice = false;
                        e.EntityView.DisplayDiagnosisBusinessResult(diagResult, DiagnosisLaunchSource.Automatic, DiagnosisKind.None);
                    }
                } else {
                    // With no violations, closing needs the usual OK confirmation.
                    askCloseAdvice = Lanlavik.Windows.DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Fertilizing.%Activity%.Message.ClosingAdviceMessage", entityView.CurrentHarvestYear.YearId.ToString(CultureInfo.InvariantCulture))) == MessageBoxResult.OK;
                }
                if (askCloseAdvice) {
                    traceMetricName = "Fumure_Cloturer_PPF";
                    chrono.Start();
                    try {
                        Common.Hourglass.StartWait();
                        result.Merge(entityView.CloseAdvice(e.EntityView.CurrentAdvice, true));
                        // Read after CloseAdvice has run, and formatted with the current culture's
                        // short date pattern ("{0:d}").
                        entityView.AdviceClosingDateLabel = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.AdviceClosingDateLabel", string.Format(CultureInfo.CurrentCulture, "{0:d}", entityView.CurrentAdvice.ClosingDate));
                        entityView.EndEdit();
                        // RunDiagFerti leaves CurrentDiagnosis set on the module. The diagnosis
                        // column is cleared only if a diagnosis kind is active and the closing
                        // succeeded.
                        if (entityView.CurrentDiagnosis != DiagnosisKind.None && result.IsSuccess) {
                            entityView.ClearDiagnosisColumn();
                        }
                        tep = CreateCloseUncloseTrace(entityView.CurrentAdvice, entityView.CurrentItems?.Count);
                    } finally {
                        Common.Hourglass.StopWait();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Guids are written in "B" format, that is hyphenated with braces. A missing third,
        /// campaign or advice gets a fixed text in place of the id. Without an advice, only the
        /// "Conseil" entry is written, not the farm or campaign. The plot count is added only when
        /// the caller passes one.
        /// </summary>
        private static TraceMetricParameters CreateCloseUncloseTrace(Lanlavik.PV.Common.Advice.Advice advice, int? plotCount = null) {
            var tep = new TraceMetricParameters();
            var thirdId = PVContextManager.GetUserInfoFunction()?.ThirdId;
            if (thirdId.HasValue) {
                tep.SetProperty("Tiers", thirdId.Value.ToString("B"));
            } else {
                tep.SetProperty("Tiers", "Pas de tiers");    // On ne doit jamais tomber dans ce cas.
            }
            if (advice != null) {
                tep.SetProperty("Exploitation", advice.FarmId.ToString("B"));
                if (advice.HarvestYearId.HasValue) {
                    tep.SetProperty("Campagne", advice.HarvestYearId.Value.ToString("B"));
                } else {
                    tep.SetProperty("Campagne", "Pas de campagne"); // On ne doit jamais tomber dans ce cas.
                }
            } else {
                tep.SetProperty("Conseil", "Pas de conseil"); // On ne doit jamais tomber dans ce cas.
            }
            if (plotCount.HasValue) {
                tep.SetProperty("NombreParcellesFumure", plotCount.Value.ToString(CultureInfo.InvariantCulture));
            }
            return tep;
        }

        /// <summary>
        /// Configures the module's diagnosis state and runs the diagnosis without the visual
        /// display, behind a modeless, indeterminate wait dialog. The sort flag, diagnosis kind,
        /// category and validation kind stay set on the module after it returns. ExecuteCloseAdvice
        /// and the diagnosis display then rely on them.
        /// </summary>
        private static BusinessResult RunDiagFerti(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputFertiModule> e) {
            BusinessResult diagResult;

            try {
                Lanlavik.Wait.EnableWaitStatus();

                var msgWaitDiag = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.DiagFertiWaitMessage");
                var waitService = new WaitService { IsIndeterminated = true };
                // The dialog goes to 100: it jumps to 40 once the diagnosis kinds are set and to
                // 100 when the diagnosis returns.
                waitService.Start(WaitDialogMode.Modeless, WaitOptions.None, 100, msgWaitDiag, msgWaitDiag);
                e.EntityView.SortByDiagnosisColumn = true;
                e.EntityView.CurrentDiagnosis = FertiDiagnosisKind;
                // The export flag is OR-ed into the kind only when function "212" exists and
                // grants more than NoAccess, and the export settings' IsFarmstar equals Yes.
                if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("212") != null && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("212").RightType != RightType.NoAccess) {
                    if (SettingsManager.GetSettings<ExchangeExportSettings>().IsFarmstar == (int)YesNoCode.Yes) {
                        e.EntityView.CurrentDiagnosis |= DiagnosisKind.ExportEgaFarmstar;
                    }
                }
                waitService.ProgressTo(40);
                e.EntityView.CurrentDiagnosisCategory = DiagnosisCategory.BalanceSheets;
                e.EntityView.CurrentOADValidateFertilizingKind = OADValidateFertilizingKind.ValidateWithOAD;
                diagResult = e.EntityView.RunDiagnosisNotVisual(e.EntityView.CurrentDiagnosis);
                waitService.ProgressTo(100);
                waitService.Stop();
            } finally {
                // Wait status is switched off in finally, so it is reset even when the diagnosis
                // throws.
                Lanlavik.Wait.DisableWaitStatus();
            }
            return diagResult;
        }

        #endregion // CloseUncloseAdviceCommand

        /// <summary>
        /// Returns the command stored under ReinitializeCurrentAdviceCommandProperty through
        /// GetValue, like the other command properties.
        /// </summary>
        public ViewCommand ReinitializeCurrentAdviceCommand { get { return this.GetValue(ReinitializeCurrentAdviceCommandProperty); } }
    }
}
