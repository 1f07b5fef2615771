/*
 * Runs a user-triggered biomass update for fertilizing plots through a shared Spotifarm
 * orchestrator. Execute runs ValidateConfiguration, ValidateSelection and ConfirmAction in that
 * order; any of them can show its own dialog and stop the run. Only then does ExecuteProcessing
 * run under the hourglass, and DisplayResults reports the synthesis. The steps share state through
 * fields: the static orchestrator set by ValidateConfiguration, and the plot list that
 * ValidateSelection fills and ExecuteProcessing reads. Trace properties build up along the way and
 * are sent once per run.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map.Config.Sheet;
using static Lanlavik.PV.Common.ClientContextHelper;
using Lanlavik.PV.Common.Spotifarm.Biomass;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Spotifarm;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Resources;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Spotifarm.Biomass
{
    /// <summary>
    /// Class where processes linked to the command to calculate biomass and update plots in Spotifarm
    /// are encapsulated.
    /// </summary>
    internal class BiomassSpotifarmCommand
    {
        private readonly InputFertiModule _module;
        private readonly TraceEventParameters _traceParameters;
        private readonly int _domainId;
        private readonly MessageBuilder _messageBuilder;
        private readonly System.Func<string, string> _getResourceString;
        /// <summary>
        /// Pairs of plot id and plot description chosen for the run. The first entry supplies the
        /// farm and harvest year used by ExecuteProcessing.
        /// </summary>
        private List<(System.Guid, FertiPlotDescription)> _selectedPlotsIds = new List<(System.Guid, FertiPlotDescription)>();
        /// <summary>
        /// Static, so every command instance shares one orchestrator; the lock only guards its
        /// creation in GetOrCreateBiomassOrchestrator.
        /// </summary>
        private static readonly object _lockObject = new object();
        private static BiomassOrchestrator _biomassOrchestratorInstance;

        public BiomassSpotifarmCommand(int domainId, InputFertiModule module, ResourceHelper resourceHelper)
        {
            _module = module;
            _traceParameters = new TraceEventParameters();
            _getResourceString = resourceHelper.GetString;
            // One builder per command instance, fed by the same resource lookup used for plain
            // dialog texts.
            _messageBuilder = new MessageBuilder(_getResourceString);
            _domainId = domainId;
        }

        /// <summary>
        /// Launchs biomass calcul for current farm/harvest year in Spotifarm.
        /// </summary>
        public void Execute()
        {
            // Tracks whether the hourglass is running. If an exception comes between start and
            // stop, finally stops it. On the normal path the flag is reset after the stop, so
            // StopWait is not called twice.
            var isWaitStarted = false;

            try
            {
                // Each check shows its own dialog before returning false, so an early return needs
                // no message here.
                if (!ValidateConfiguration()) { return; }
                if (!ValidateSelection()) { return; }
                if (!ConfirmAction()) { return; }

                isWaitStarted = true;
                Hourglass.StartWait();
                var result = ExecuteProcessing();
                Hourglass.StopWait();
                isWaitStarted = false;

                // A failed result, or a success without a synthesis, shows the business errors
                // instead of the results.
                if (!result.IsSuccess || result.Value is null)
                {
                    DialogBox.Error(_messageBuilder.AddBusinesErrors(result.AllErrors()));
                    return;
                }                
                
                DisplayResults(result.Value);
            }
            catch (System.Exception ex)
            {
                // Any exception ends in the generic error dialog, including one thrown by a dialog
                // or module call. Its message and stack trace go into the trace parameters.
                HandleException(ex);
            }
            finally
            {
                if (isWaitStarted) { Hourglass.StopWait(); }
                // Sent on every exit, early validation returns included, with whatever properties
                // were set up to that point.
                Trace.TrackEvent("Spotifarm_Biomass", _traceParameters);
            };
        }

        /// <summary>
        /// Checks prerequisites to calcul biomass :
        /// - Module is configured.
        /// - Orchestrator is instanciable.
        /// </summary>
        /// <returns></returns>
        private bool ValidateConfiguration()
        {
            // Module state is saved first, before any check can end the command.
            _module.Save();
            // Refreshes the shared instance. Null afterwards means Spotifarm is not configured or
            // the connection failed.
            GetOrCreateBiomassOrchestrator(_module);
            if (_biomassOrchestratorInstance is null)
            {
                DialogBox.ShowMessage(_getResourceString("Core.Fertilizing.InputFertiForm.BiomassSpotifarmNotConfigured"), MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates selected collection of plots.
        /// Non selection implies that all plots have to be updated.
        /// </summary>
        /// <returns></returns>
        private bool ValidateSelection()
        {
            // The null-conditional gives null when SelectedItems is null, and null > 0 is false.
            // So both a null and an empty selection mean every current item.
            var isPartialSelection = _module.CurrentItems.SelectedItems?.Count > 0;

            // Capturing loaded crop plots
            _selectedPlotsIds = isPartialSelection ? _module.CurrentItems.SelectedItems.Select(fp => (fp.Id, fp.FertiPlotDescription.Entity)).ToList() :
                                                    _biomassOrchestratorInstance.GetAutoSelectionFromAllItems(_domainId, _module.CurrentItems.Select(fp => (fp.Id, fp.FertiPlotDescription.Entity)));
            // Also covers the case where the automatic selection from all items finds no eligible
            // plot.
            if (_selectedPlotsIds.Count == 0)
            {
                DialogBox.ShowMessage(_messageBuilder.AddGeneralMessage("Core.Fertilizing.InputFertiForm.BiomassSpotifarmNoPlotSelected"), MessageBoxButton.OK);
                return false;
            }

            // Applying validation rules to the chosen plot selection
            var selectionErrors = _biomassOrchestratorInstance.ValidateSelection(_domainId, _selectedPlotsIds);
            if (selectionErrors.Count > 0)
            {
                DialogBox.Error(_messageBuilder.AddValidationSelectionErrors(selectionErrors));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Request confirmation from the user to update data.
        /// </summary>
        /// <returns></returns>
        private bool ConfirmAction()
        {
            // Only OK continues; cancelling or closing the dialog returns false.
            return DialogBox.Confirm(_getResourceString("Core.Fertilizing.InputFertiForm.BiomassSpotifarmConfirmUpdate")) == MessageBoxResult.OK;
        }

        /// <summary>
        /// Launches traceability, biomass calculation and updates results in back-end and front-end integrations.
        /// </summary>
        /// <returns></returns>
        private BusinessResult<BiomassDataSynthesis> ExecuteProcessing()
        {
            // Index 0 is always present, because ValidateSelection rejected an empty list.
            var farmId = _selectedPlotsIds[0].Item2.FarmId;
            var harvestYearId = _selectedPlotsIds[0].Item2.HarvestYearId;
            // The farm group is not on the plot description, so it is looked up from the farm id.
            var farmGroupId = _module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(farmId).FarmGroupId;
            _traceParameters.SetProperty("FarmGroupId", farmGroupId.ToString());
            _traceParameters.SetProperty("farmId", farmId.ToString());
            _traceParameters.SetProperty("HarvestYearId", harvestYearId.ToString());
            _traceParameters.SetProperty("SelectedPlots", string.Join(",", _selectedPlotsIds.Count));

            var resultBiomassSynthesis = _biomassOrchestratorInstance.Execute(_domainId, farmGroupId, _selectedPlotsIds);
            // A failure is returned unchanged so Execute can show its business errors.
            if (!resultBiomassSynthesis.IsSuccess || resultBiomassSynthesis.Value is null) { return resultBiomassSynthesis; }

            var synthesis = resultBiomassSynthesis.Value;
            if (synthesis.PlotsToUpdate.Any())
            {
                // Fix pour éviter un DLU (gestion du déclenchement en deux temps)
                _module.RefreshData(null, new List<LookupSheet>(), true);
                // Keeps the reloaded module items whose Id matches a FertiPlotId in the synthesis.
                // For example, 3 plots to update among 10 current items gives a collection of at
                // most 3 entities.
                var plotsToUpdate = _module.CurrentItems
                                           .Where(fp => synthesis.PlotsToUpdate.Any(pu => pu.FertiPlotId == fp.Id))
                                           .Select(x => x.Entity)
                                           .ToList();
                // The synthesis result is passed along with the plots so CalcAndSave can apply the
                // biomass values.
                _module.CalcAndSave(true, new FertiPlotCollection(plotsToUpdate), resultBiomassSynthesis);
                // Refresh pour synchroniser le module avec les nouvelles valeurs
                _module.RefreshData(null, new List<LookupSheet>(), true);
                // After the second refresh the grid selection is reset to the first updated plot
                // only, which is also made the current item.
                var firstPlotUpdatedId = synthesis.PlotsToUpdate.First().FertiPlotId;

                var selectedItems = new HashSet<System.Guid> { firstPlotUpdatedId };
                _module.SetSelection(selectedItems, firstPlotUpdatedId, item => item.Id);
            }

            return resultBiomassSynthesis;
        }

        /// <summary>
        /// Formats and displays results to the end-user.
        /// </summary>
        /// <param name="synthesis"></param>
        private void DisplayResults(BiomassDataSynthesis synthesis)
        {
            // Result counts recorded for tracing before the dialog is shown.
            _traceParameters.SetProperty("plotsSent", synthesis.PlotsSent.ToString());
            _traceParameters.SetProperty("plotsUpdated", synthesis.PlotsToUpdate.Count().ToString());
            _traceParameters.SetProperty(nameof(synthesis.PlotsUpdatedWinterEntry), synthesis.PlotsUpdatedWinterEntry.ToString());
            _traceParameters.SetProperty(nameof(synthesis.PlotsUpdatedWinterExit), synthesis.PlotsUpdatedWinterExit.ToString());
            // Materialized once so the traced count and the error details use the same list.
            var errors = synthesis.PlotsWithErrors.ToList();
            _traceParameters.SetProperty("plotsWithErrors", errors.Count.ToString());

            // The chained builder is passed where a string is expected; the implicit conversion
            // calls Build, which trims a trailing newline.
            DialogBox.ShowMessage(_messageBuilder.AddPlotsSentMessage(synthesis.PlotsSent)
                                                 .AddUnchangedPlotsMessage(synthesis.UnchangedPlots.Count())
                                                 .AddWinterEntryUpdatesMessage(synthesis.PlotsUpdatedWinterEntry)
                                                 .AddWinterExitUpdatesMessage(synthesis.PlotsUpdatedWinterExit)
                                                 .AddEmptyLine()
                                                 .AddErrorsDetails(errors),
                                     MessageBoxButton.OK);
        }

        /// <summary>
        /// Records the exception in the trace and shows a generic error resource instead of the
        /// exception text.
        /// </summary>
        private void HandleException(System.Exception ex)
        {
            _traceParameters.SetProperty("exception", ex.Message);
            _traceParameters.SetProperty("stackTrace", ex.StackTrace);
            DialogBox.Error(_getResourceString("Core.Fertilizing.InputFertiForm.BiomassSpotifarmGolobalError"));
        }

        /// <summary>
        /// Instanciates orchestrator that manages credentials for both Lanlavik and Spotifarm servers and
        /// launch the calculation of biomass for plots selection.
        /// Returns the orchestrator in <see cref="_biomassOrchestratorInstance"/>, null if not ready.
        /// </summary>
        /// <param name="module"></param>
        private static void GetOrCreateBiomassOrchestrator(InputFertiModule module)
        {
            // Without configuration the cached orchestrator is dropped, so ValidateConfiguration
            // reports the module as not configured.
            if (!SpotifarmCommand.Manager.IsConfigured)
            {
                _biomassOrchestratorInstance = null;
                return;
            }

            // Fast path without locking: an existing instance with a live connection is reused
            // after its user and client are refreshed.
            if (_biomassOrchestratorInstance != null && SpotifarmCommand.Manager.IsConnected)
            {
                _biomassOrchestratorInstance.SetUserInfos(
                    ClientContext.AuthenticatedUser,
                    SpotifarmCommand.Manager.Client);
                return;
            }

            lock (_lockObject)
            {
                // Checked again under the lock, because another caller may have created the
                // instance between the first check and taking the lock.
                if (_biomassOrchestratorInstance != null && SpotifarmCommand.Manager.IsConnected)
                {
                    _biomassOrchestratorInstance.SetUserInfos(
                        ClientContext.AuthenticatedUser,
                        SpotifarmCommand.Manager.Client);
                    return;
                }

                // A failed connection leaves the field null, which the caller reports as not
                // configured.
                if (!SpotifarmCommand.Manager.Connect())
                {
                    _biomassOrchestratorInstance = null;
                    return;
                }

                // Built from the authenticated user, the connected client and the biomass service
                // resolved from the module.
                _biomassOrchestratorInstance = new BiomassOrchestrator(
                    ClientContext.AuthenticatedUser,
                    SpotifarmCommand.Manager.Client,
                    module.InstanceOf<IBiomassManagerService>());
            }
        }
    }
}
