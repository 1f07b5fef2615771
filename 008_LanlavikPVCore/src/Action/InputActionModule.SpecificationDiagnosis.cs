/*
 * Uploads an action's pending documents, reacts after a save, runs the specification diagnosis for
 * the current action, gates the delete command and picks which diagnoses to run. SaveDocuments
 * uploads every document that has no platform id through one PfdClient. Each failure becomes a
 * warning in the shared BusinessResult and the document is removed from its action.
 * ComputeSpecificationDiagnosis decides whether LaunchSpecificationDiagnosis runs. That method
 * calls the diagnosis manager service and maps its answer onto the current ActionView and, through
 * ComputeSpecificationDiagnosisAlertKind, onto each plot view. Manager_AfterSaveExecuted reads the
 * last added and updated id lists, then clears all three lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action.CropCycleEnd;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Microsoft.Win32;

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule : PVModule<Common.Action.Action, InputAction.ActionView>, ICropProvider
    {
        #region Methods
        /// <summary>
        /// Returns clones of the documents uploaded successfully. Documents whose PlateformId is
        /// null or empty are uploaded; the others are skipped. A document that fails is reported in
        /// br and removed from action.ActionDocuments, so it is not in the returned list.
        /// </summary>
        private List<ActionDocument> SaveDocuments(IEnumerable<Common.Action.Action> actions, BusinessResult br)
        {
            var savedDocuments = new List<ActionDocument>();
            // Set by any failed upload, so the current item's document view is refreshed only when
            // a document was actually removed.
            bool Anyerror = false;
            using (var pfdClient = new Common.PfdClient())
            {
                // The client is given the client id, access token and user login once, before any
                // upload, and is disposed after every action has been processed.
                pfdClient.ClientId = ClientContext.Current.ClientId;
                pfdClient.AccessToken = Common.PVContextManager.ReadAccessToken(this);
                pfdClient.UserLogin = ClientContext.Current.AuthenticatedUser.Login;
                foreach (var action in actions)
                {
                    if (action.ActionDocuments != null)
                    {
                        // The filter is copied into a separate list because the catch blocks
                        // remove items from action.ActionDocuments; enumerating the lazy Where
                        // directly while removing would break the enumeration.
                        var actionDocumentsToAdd = action.ActionDocuments.Where(item => string.IsNullOrEmpty(item.PlateformId)).ToList();

                        // Walks the snapshot backwards, so with three pending documents at indices
                        // 0, 1 and 2 the uploads happen in the order 2, 1, 0, and savedDocuments
                        // follows that order.
                        for (int i = actionDocumentsToAdd.Count - 1; i >= 0; i--)
                        {
                            var document = actionDocumentsToAdd[i];
                            try
                            {
                                // The file stream stays open only for the upload call and is
                                // disposed as soon as the platform id comes back.
                                using (var fileStream = File.OpenRead(document.Path))
                                {
                                    // Writing the returned id onto the document means a later call
                                    // skips it, because the filter above only takes documents
                                    // whose id is empty.
                                    document.PlateformId = TaskAsyncHelper.RunAsync(() => pfdClient.SaveFileAsync(BuildPfdData(document), fileStream));
                                }
                                // The clone is taken after the id is assigned, so the returned
                                // copy carries the platform id.
                                savedDocuments.Add(document.Clone());
                            }
                            catch (AggregateException ex)
                            {
                                // An AggregateException can wrap several failures, so every inner
                                // message is joined one per line into the traced text.
                                var str = new StringBuilder();
                                foreach (var se in ex.InnerExceptions)
                                {
                                    str.AppendLine(se.Message);
                                }
                                ManageSaveDocumentException(br, document, "Core.Action.Message.DocumentFileNotUploadedException", str.ToString());
                                action.ActionDocuments.Remove(document);
                                Anyerror = true;
                            }
                            catch (FileNotFoundException fe)
                            {
                                // FileNotFoundException derives from IOException, so this clause
                                // has to come before the IOException one to get its own resource
                                // message.
                                ManageSaveDocumentException(br, document, "Core.Action.Message.DocumentFileNotFoundException", fe.Message);
                                action.ActionDocuments.Remove(document);
                                Anyerror = true;
                            }
                            catch (IOException io)
                            {
                                ManageSaveDocumentException(br, document, "Core.Action.Message.DocumentFileIOException", io.Message);
                                action.ActionDocuments.Remove(document);
                                Anyerror = true;
                            }
                            catch (HttpRequestException re)
                            {
                                // An HTTP failure reuses the same "not uploaded" resource as the
                                // aggregate case. Exceptions of any other type are not caught here
                                // and leave the loop.
                                ManageSaveDocumentException(br, document, "Core.Action.Message.DocumentFileNotUploadedException", re.Message);
                                action.ActionDocuments.Remove(document);
                                Anyerror = true;
                            }
                        }
                    }
                }
            }
            if (Anyerror)
            {
                // Refreshes the documents of the current item, whichever action in the list lost a
                // document.
                CurrentItems.CurrentItem.ActionDocuments.Refresh();
            }

            return savedDocuments;
        }

        /// <summary>
        /// The warning is attached to the document's Name property and takes the name as its
        /// argument; the raw exception text goes only into the trace event's Message property.
        /// </summary>
        private static void ManageSaveDocumentException(BusinessResult br, ActionDocument document, string resourceId, string message)
        {
            br.AddWarning(() => document.Name, BusinessErrorKindsPV.IO.WriteError, resourceId, document.Name);
            TraceEventParameters param = new TraceEventParameters();
            param.SetProperty("Message", message);
            Lanlavik.Diagnostics.Trace.TrackEvent("InputActionModule.SaveDocument.Exception", param);
        }

        /// <summary>
        /// When RunCropCycleEnd is set, opens the crop cycle end form for the first added id and
        /// then for the first updated id. Both forms can open after one save, and further ids in
        /// either list are ignored.
        /// </summary>
        private void Manager_AfterSaveExecuted(object sender, ExecutedEventArgs e)
        {
            if (RunCropCycleEnd)
            {
                if (_lastAddedIds != null &&
                    _lastAddedIds.Count > 0)
                {
                    // If the id is no longer among CurrentItems, the lookup yields null and no
                    // form opens for that list.
                    ActionView current = this.CurrentItems.FirstOrDefault(item => item.Id == _lastAddedIds[0]);
                    if (current != null)
                    {
                        CropCycleEndForm.Run(this, current.Entity);
                    }
                }
                if (_lastUpdatedIds != null &&
                    _lastUpdatedIds.Count > 0)
                {
                    ActionView current = this.CurrentItems.FirstOrDefault(item => item.Id == _lastUpdatedIds[0]);
                    if (current != null)
                    {
                        CropCycleEndForm.Run(this, current.Entity);
                    }
                }
            }

            // On supprime les parcelle qui sont déjà realisées
            CompleteRealized.RemovePlannedPlots();
            // on efface après l'enregistrement
            _lastAddedIds = null;
            _lastUpdatedIds = null;
            // The deleted ids are not read in this handler but are cleared with the others, so the
            // next save starts from empty lists.
            _lastDeletedIds = null;
        }

        /// <summary>
        /// Determines whether to launch diagnosis
        /// </summary>
        /// <returns>BusinessResult</returns>
        private BusinessResult ComputeSpecificationDiagnosis()
        {
            BusinessResult br = new BusinessResult();
            // When _isRefreshing is true neither branch below assigns Value, so whether the
            // diagnosis runs then rests on the initial Value of a new result.
            BusinessResult<bool> checkSpecificationAPI = new BusinessResult<bool>();

            // Si on change de selection, on ne rafraichit pas
            if (!_isRefreshing)
            {
                // reset information
                (CurrentItem as ActionView).SpecificationAlertKind = SpecificationAPIResult.NotAvailablePlot;

                // Check simulation mode or API server state
                if (DiagnosisParameters == null || !DiagnosisParameters.IsSpecificationDiagnosisActive)
                {
                    // With no parameters or an inactive diagnosis, the message alert decides
                    // whether to go on, and its messages are merged into the returned result.
                    checkSpecificationAPI = DisplaySpecificationDiagMessageAlert(CurrentItems.CurrentItem.Entity);
                    br.Merge(checkSpecificationAPI);
                }
                else
                {
                    // An active specification diagnosis skips the alert and launches directly.
                    checkSpecificationAPI.Value = true;
                }
            }
            if (checkSpecificationAPI.Value)
            {
                br.Merge(LaunchSpecificationDiagnosis());
            }
            else  // simulation mode (API doesn't work)
            {
                // The action and every one of its plot views are marked NotAvailablePlot when the
                // diagnosis is not launched.
                CurrentItems.CurrentItem.SpecificationAlertKind = SpecificationAPIResult.NotAvailablePlot;
                foreach (InputAction.ActionPlotView actionPlotView in CurrentItems.CurrentItem.ActionPlots)
                {
                    actionPlotView.SpecificationAlertKind = SpecificationAPIResult.NotAvailablePlot;
                }
            }
            return br;
        }

        /// <summary>
        /// Sends the distinct plot ids of the current action to the diagnosis service; plots A, A
        /// and B give the list [A, B], and null ActionPlots gives an empty list that is still sent.
        /// </summary>
        internal BusinessResult LaunchSpecificationDiagnosis()
        {
            BusinessResult br = new BusinessResult();
            List<Guid> list = new List<Guid>();
            if ((CurrentItem.Entity as Common.Action.Action).ActionPlots != null)
            {
                list.AddRange((CurrentItem.Entity as Common.Action.Action).ActionPlots.Select(item => item.PlotId).Distinct());
            }
            // NeedSave is set back to true only on a normal return at the end of this method.
            NeedSave = false; // Avoid to update computed data on the inputActionFormView

            // Specification diagnosis
            var chrono = Stopwatch.StartNew();

            DiagnosisDomainSettings diagnosisDomainSettings = SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings;

            // The service is asked for the Action origin with the domain settings read just above;
            // its messages are merged into br after the stopwatch stops.
            BusinessResult<SpecificationDiagnosisManagerResult> specificationDiagnosisManagerResult = this.InstanceOf<Engine.Diagnosis.IDiagnosisManagerService>().Specification(list, SpecificationDiagnosisOriginKinds.Action, diagnosisDomainSettings);

            chrono.Stop();
            br.Merge(specificationDiagnosisManagerResult);

            // tracking timing
            TraceMetricParameters param = new TraceMetricParameters();
            // The metric covers only the service call, in seconds, because the stopwatch was
            // stopped right after it.
            Lanlavik.Diagnostics.Trace.TrackMetric("PV_SpecificationActionDiagnosisAPIComputesTime", chrono.Elapsed.TotalSeconds, param);

            ActionView actionEntity = CurrentItem as ActionView;

            // On failure the action gets a warning and NotAvailable, while the plot views keep
            // their current alert kinds.
            if (!specificationDiagnosisManagerResult.IsSuccess)
            {
                br.AddWarning(() => actionEntity.ActionDescription.OperationId, BusinessErrorKindsPV.SpecificationDiagnosis.DiagnosisError, "Core.Action.Message.SpecificationDiagNotAvailable", null);
                (CurrentItem as ActionView).SpecificationAlertKind = SpecificationAPIResult.NotAvailable;
            }
            else
            {
                switch (specificationDiagnosisManagerResult.Value.APIResult)
                {
                    case SpecificationAPIResult.Ok:
                        // An API Ok is an alert only when some plot has a result whose code is
                        // known and whose Url is non-empty. For example, one such result sets Ok
                        // and adds the warning; none sets SpecificationOk.
                        if (specificationDiagnosisManagerResult.Value.PlotResults != null && specificationDiagnosisManagerResult.Value.PlotResults.Any(x => x.Value.Any(y => y.IsSpecificationCodeKnown && !string.IsNullOrEmpty(y.Url))))
                        {
                            (CurrentItem as ActionView).SpecificationAlertKind = SpecificationAPIResult.Ok;
                            br.AddWarning(() => actionEntity.ActionDescription.OperationId, BusinessErrorKindsPV.SpecificationDiagnosis.DiagnosisError, "Core.Action.Message.ActionSpecificationDiagnosisError", null);
                        }
                        else
                        {
                            (CurrentItem as ActionView).SpecificationAlertKind = SpecificationAPIResult.SpecificationOk;
                        }
                        break;
                    case SpecificationAPIResult.NotAvailablePlot:
                        (CurrentItem as ActionView).SpecificationAlertKind = SpecificationAPIResult.NotAvailablePlot;
                        break;
                    case SpecificationAPIResult.SpecificationOk:
                        (CurrentItem as ActionView).SpecificationAlertKind = SpecificationAPIResult.SpecificationOk;
                        break;
                    // Any other API value leaves the action's alert kind as it was, which is
                    // NotAvailablePlot when the reset above ran.
                    default:
                        break;
                }
                foreach (InputAction.ActionPlotView actionPlotView in (CurrentItem as InputAction.ActionView).ActionPlots)
                {
                    // An overall NotAvailablePlot marks every plot the same way and skips the
                    // per-plot results.
                    if (specificationDiagnosisManagerResult.Value.APIResult == SpecificationAPIResult.NotAvailablePlot)
                    {
                        actionPlotView.SpecificationAlertKind = SpecificationAPIResult.NotAvailablePlot;
                        continue;
                    }
                    ComputeSpecificationDiagnosisAlertKind(br, specificationDiagnosisManagerResult, actionEntity, actionPlotView);
                }
            }

            NeedSave = true;
            return br;
        }

        /// <summary>
        /// A plot found in PlotResults gets Ok plus an error violation when any of its results has
        /// a known code and a Url, otherwise SpecificationOk; its results are stored on the plot
        /// entity either way. A missing plot becomes NotAvailablePlot, and null PlotResults leaves
        /// the plot unchanged.
        /// </summary>
        private static void ComputeSpecificationDiagnosisAlertKind(BusinessResult br, BusinessResult<SpecificationDiagnosisManagerResult> result, ActionView actionEntity, InputAction.ActionPlotView actionPlotView)
        {
            if (result.Value.PlotResults != null)
            {

                if (result.Value.PlotResults.ContainsKey(actionPlotView.PlotId))
                {
                    if (result.Value.PlotResults[actionPlotView.PlotId].Any(apiResult => apiResult.IsSpecificationCodeKnown && !string.IsNullOrEmpty(apiResult.Url)))
                    {
                        actionPlotView.SpecificationAlertKind = SpecificationAPIResult.Ok;
                        // A minimal Action holding only the id and this plot entity is the key
                        // used to place the violation on ActionPlots, then this plot, then PlotId.
                        var action = new Common.Action.Action { Id = actionEntity.Id, ActionPlots = new ActionPlotCollection { actionPlotView.Entity } };
                        br.EntitiesRef[action].PropertiesRef["ActionPlots"].EntityChildRef[actionPlotView.Entity].PropertiesRef["PlotId"].Violations.Add(BusinessErrorKindsPV.SpecificationDiagnosis.DiagnosisError, BusinessViolationLevel.Error, "Core.Action.Message.SpecificationDiagErrorOnPlot");
                    }
                    else
                    {
                        actionPlotView.SpecificationAlertKind = SpecificationAPIResult.SpecificationOk;
                    }
                    actionPlotView.Entity.SpecificationDiagnosisResults = result.Value.PlotResults[actionPlotView.PlotId];
                }
                else
                {
                    actionPlotView.SpecificationAlertKind = SpecificationAPIResult.NotAvailablePlot;
                }
            }
        }

        void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            // Only the delete command is handled here; the completed-realized status string is
            // parsed with the invariant culture and compared with each selected item's status id.
            if (e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                if (CurrentItems.SelectedItems.FirstOrDefault(item =>
                       item.ActionDescription.ActionStatusId == Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.COMPLETED_REALIZED), CultureInfo.InvariantCulture)) != null)
                {
                    // One completed-realized item anywhere in the selection is enough to disable
                    // delete for the whole selection.
                    e.CanExecute = false; //Cannot delete a completed and realized action
                }
                else
                {
                    e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// Gets the diagnoses this module has to manage.
        /// </summary>
        /// <param name="addSupplyOnActionConsistencyCheck">if set to <c>true</c> [add supply on action consistency check].</param>
        /// <param name="isAllPostTreatment">if set to <c>true</c> [is all post treatment].</param>
        /// <returns></returns>
        private DiagnosisKind GetDiagnoses(bool addSupplyOnActionConsistencyCheck, bool isAllPostTreatment = false)
        {
            // Starts from the diagnoses activated for the Action context across all categories.
            DiagnosisKind diagnoses = DiagnosisManager.GetActivatedDiagnoses(DiagnosisContext.Action, DiagnosisCategory.All);

            // The XOR clears the flag only because the HasFlag check guarantees it is set; without
            // the check it would switch the flag on.
            if (diagnoses.HasFlag(DiagnosisKind.EffectiveDoseAndCoeff) && this.HasAfterIntakeDoseAndCoeffRight() == RightType.None)
            {
                // On retire la dose/coeffient après ingestion si pas de droits
                diagnoses ^= DiagnosisKind.EffectiveDoseAndCoeff;
            }

            // Vue Suivi des stocks
            if (ActionSettings.ActionDomainSettings.IsNegativeStockAlertActivated)
            {
                // The negative stock check is added whenever the domain setting enables it,
                // whatever the activated set already holds.
                diagnoses |= DiagnosisKind.NegativeCut;
            }
            // Vue Suivi des stocks
            if (addSupplyOnActionConsistencyCheck)
            {
                // The supply consistency check is added only on request.
                diagnoses |= DiagnosisKind.SupplyOnActionConsistencyCheck;
            }
            // Diagnostic en mode diagnostic global FP
            if (isAllPostTreatment)
            {
                // Global post-treatment keeps at most NegativeCut, including one added just above.
                // For example, EffectiveDoseAndCoeff with NegativeCut gives NegativeCut alone;
                // without NegativeCut the result is None, and a requested supply check is dropped
                // too.
                if (diagnoses.HasFlag(DiagnosisKind.NegativeCut))
                {
                    diagnoses = DiagnosisKind.NegativeCut;
                }
                else
                {
                    diagnoses = DiagnosisKind.None;
                }
            }
            return diagnoses;
        }

        #endregion Methods
    }
}
