/*
 * Runs a wizard dialog that publishes a referential through one synchronization and reports the
 * outcome. Execute looks up the synchronization for the task's id, fills the form's module and
 * shows the form modally. The constructor subscribes to SyncManager and WizardManager events and
 * starts at the version step. Next from the version step saves the module, then either asks for
 * confirmation on a production address or moves to the progress step. Entering the progress step
 * creates a new logging manager and queues the run. The sync events then write log entries under
 * one parent entry, drive the progress bar, update the referential on success and pick the final
 * or report step.
 */
using System;
using Lanlavik.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Sync;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;



namespace Lanlavik.PV.Core.Referential
{
    #region Sous classes
    public class ReferentialPublicationVisualManager : SyncBusinessManagerBase
    {
        #region Fields

        /// <summary>
        /// Assigned only in Execute; the title properties, NextExecuted and the report command all
        /// read its TaskPV, so they rely on Execute having run first.
        /// </summary>
        private TaskPVInstance _taskPVInstance;
        private WizardManager _wizardManager;
        /// <summary>
        /// Created anew in NextExecuted for each run; every SyncManager handler writes to it, so
        /// those events must follow a run started from the wizard.
        /// </summary>
        private TaskPVLoggingManager _taskPVLoggingManager;
        /// <summary>
        /// Id of the title entry added when a synchronization starts; later entries of the run use
        /// it as their parent, and it is reset to Guid.Empty before each run.
        /// </summary>
        private Guid _parentLog;
        private ReferentialPublicationForm _referentialPublicationForm;
        private UIDelegateCommand _referentialPubicationReportCommand;
        /// <summary>
        /// First synchronization returned for the task id in Execute; stays null if the lookup
        /// returned null, and is null when the collection is empty.
        /// </summary>
        private Lanlavik.PV.Sync.Synchronization _synchronization;

        /// <summary>
        /// Handlers compare steps by the Id member of these ids, not by instance.
        /// </summary>
        public static readonly WizardStepId ReportStepId = new WizardStepId("ReportStepId");
        public static readonly WizardStepId ProgressStepId = new WizardStepId("ProgressStepId");
        public static readonly WizardStepId VersionStepId = new WizardStepId("VersionStepId");
        public static readonly WizardStepId FinalStepId = new WizardStepId("FinalStepId");
        public static readonly WizardStepId ConfirmStepId = new WizardStepId("ConfirmStepId");
        #endregion

        #region Properties

        /// <summary>
        /// Returns the pre-publication title when the task id equals PrePostSyncId and the
        /// publication title when it equals PostSyncId; an empty id or any other id gives an empty
        /// string.
        /// </summary>
        public string ReferentialPublicationFormTitle
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(this._taskPVInstance.TaskPV.Id))
                {
                    if (_taskPVInstance.TaskPV.Id == TaskPVRule.PrePostSyncId)
                    {
                        return ApplicationResources.Instance.GetString("Core.Referential.ReferentialPublicationForm.PrePublicationFormTitle");
                    }

                    if (_taskPVInstance.TaskPV.Id == TaskPVRule.PostSyncId)
                    {
                        return ApplicationResources.Instance.GetString("Core.Referential.ReferentialPublicationForm.PublicationFormTitle");
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Same choice as the form title, applied to the server information heading.
        /// </summary>
        public string ServerInfosTitle
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(this._taskPVInstance.TaskPV.Id))
                {
                    if (_taskPVInstance.TaskPV.Id == TaskPVRule.PrePostSyncId)
                    {
                        return ApplicationResources.Instance.GetString("Core.Referential.ReferentialPublicationForm.PrePublicationServerInfosTitle");
                    }

                    if (_taskPVInstance.TaskPV.Id == TaskPVRule.PostSyncId)
                    {
                        return ApplicationResources.Instance.GetString("Core.Referential.ReferentialPublicationForm.PublicationServerInfosTitle");
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards; executing it runs
        /// ReferentialPublicationReportCommandExecuted.
        /// </summary>
        public UIDelegateCommand ReferentialPublicationReportCommand
        {
            get
            {
#pragma warning disable CS0618
                if (this._referentialPubicationReportCommand == null)
                {
                    this._referentialPubicationReportCommand = new UIDelegateCommand("ReferentialPubicationReportCommand", typeof(ReferentialPublicationVisualManager), new Action<object>(this.ReferentialPublicationReportCommandExecuted));
                }
#pragma warning restore CS0618
                return this._referentialPubicationReportCommand;
            }
        }

        /// <summary>
        /// Created on first read with this manager passed in, so every handler that goes through
        /// this property shares one form.
        /// </summary>
        public ReferentialPublicationForm ReferentialPublicationForm
        {
            get
            {
                if (this._referentialPublicationForm == null)
                {
                    this._referentialPublicationForm = new ReferentialPublicationForm(this);
                }
                return this._referentialPublicationForm;
            }
        }

        /// <summary>
        /// Created on first read; the constructor reads it before subscribing, so the handlers
        /// attach to the instance that later drives the steps.
        /// </summary>
        public WizardManager WizardManager
        {
            get
            {
                if (this._wizardManager == null)
                {
                    this._wizardManager = new WizardManager();
                }
                return this._wizardManager;
            }
        }
        #endregion

        public ReferentialPublicationVisualManager()
        {
            // Resource key given to SyncManager for its unavailable-database error message.
            SyncManager.UnavailableDataBaseErrorMessageResource = "Core.Referential.Message.PublicationConnectionError";
            SyncManager.SynchronizationExecuting += SyncManager_SynchronizationExecuting;
            SyncManager.SynchronizationExecuted += SyncManager_SynchronizationExecuted;
            SyncManager.ErrorOccured += SyncManager_ErrorOccured;
            SyncManager.Sended += SyncManager_Sended;
            SyncManager.TaskExecuted += SyncManager_TaskExecuted;

            WizardManager.CanCancelExecute += WizardManager_CanCancelExecute;
            WizardManager.CancelExecuted += WizardManager_CancelExecuted;
            WizardManager.CanPreviousExecute += WizardManager_CanPreviousExecute;
            WizardManager.CanNextExecute += WizardManager_CanNextExecute;
            WizardManager.CanFinishExecute += WizardManager_CanFinishExecute;
            WizardManager.NextExecuted += WizardManager_NextExecuted;

            // The wizard opens on the version step; the Cancel and Next rules below allow both
            // commands there.
            this.WizardManager.GotoStep(VersionStepId);
        }

        /// <summary>
        /// Order of the closing entries of a run; the error handler counts upward from it. With two
        /// violations they take 1000000000 and 1000000001, and the failure message takes
        /// 1000000002.
        /// </summary>
        private int _lastLogOrder = 1000000000;

        public override void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult)
        {
            this._taskPVInstance = taskPVInstance;

            // The task id is the only filter; a null result leaves _synchronization unchanged.
            Lanlavik.PV.Sync.SynchronizationCollection synchronizations = this.SyncManager.GetSynchronizations(new List<Guid>() { this._taskPVInstance.TaskPV.Id }, businessResult);
            if (synchronizations != null)
            {
                _synchronization = synchronizations.FirstOrDefault();
            }

            // Checked after the assignment, so any violation from the lookup, or already in the
            // passed result, returns before the form is shown.
            if (businessResult.HasViolations())
            {
                return;
            }

            // True only for the Publication kind.
            this.ReferentialPublicationForm.Module.IsPublication = taskPVInstance.TaskPV.Kind == Common.TaskPVKind.Publication;

            this.ReferentialPublicationForm.Module.InitVersions();
            // Address and deployment come from the task kind; NextExecuted later tests this
            // address with IsProdAddress to decide whether the confirm step is needed.
            this.ReferentialPublicationForm.Module.CurrentItem.ServerAddress = Lanlavik.PV.Sync.SyncClientHelper.GetServerAddress(taskPVInstance.TaskPV.Kind);
            this.ReferentialPublicationForm.Module.CurrentItem.ServerDeployment = Lanlavik.PV.Sync.SyncClientHelper.GetConfigurationType(taskPVInstance.TaskPV.Kind).ToString();
            // Blocks until the form closes; the rest of the work happens in the wizard and sync
            // handlers while it is open.
            this.ReferentialPublicationForm.ShowDialog();
        }

        private void SyncManager_SynchronizationExecuting(object sender, Lanlavik.PV.Sync.SynchronizationExecutingEventArgs e)
        {
            this.ReferentialPublicationForm.Module.CurrentItem.BeginEdit();
            this.ReferentialPublicationForm.Module.CurrentItem.IsUpdateComplete = 0;
            this.ReferentialPublicationForm.Module.CurrentItem.UpdateDate = DateTime.Now;
            // Logged with order -1 and no parent, so this title is the root entry; its id becomes
            // the parent of the run's other entries.
            _parentLog = _taskPVLoggingManager.AddTaskPVBusinessLogging(ApplicationResources.Instance.GetString("Core.Referential.Message.PublicationReportTitle", this.ReferentialPublicationForm.Module.CurrentItem.UpdateDate), -1, Common.InfoLevelLog.Title, Guid.Empty);
        }

        /// <summary>
        /// Marks the item complete, then updates the referential on the server and, only if that
        /// succeeded, on the client.
        /// </summary>
        private void SyncManager_SynchronizationExecuted(object sender, Lanlavik.PV.Sync.SynchronizationExecutedEventArgs e)
        {
            this.ReferentialPublicationForm.Module.CurrentItem.BeginEdit();
            this.ReferentialPublicationForm.Module.CurrentItem.IsUpdateComplete = 1;
            this.ReferentialPublicationForm.Module.CurrentItem.UpdateDate = DateTime.Now;
            BusinessResult updateBR;
            // updateBR is reused below, so after the client call the checks reflect whichever
            // update ran last.
            e.SyncServerServiceProvider.GetService<IReferentialService>().UpdateReferential(this.ReferentialPublicationForm.Module.CurrentItem.UpdatingEntity, out updateBR);
            e.BusinessResult.Merge(updateBR);
            if (!updateBR.HasViolations())
            {
                e.SyncClientServiceProvider.GetService<IReferentialService>().UpdateReferential(this.ReferentialPublicationForm.Module.CurrentItem.UpdatingEntity, out updateBR);
                e.BusinessResult.Merge(updateBR);
            }

            if (!updateBR.HasViolations())
            {
                // The success entry is added only when the last update had no violations.
                _taskPVLoggingManager.AddTaskPVBusinessLogging(ApplicationResources.Instance.GetString("Core.Referential.Message.PublicationSucceeded"), _lastLogOrder, Common.InfoLevelLog.Error, _parentLog);
            }

            // Logs are saved whether or not the update failed; on failure the wizard moves to the
            // report step.
            _taskPVLoggingManager.SaveTaskPVBusinessLoggings();
            if (!updateBR.HasViolations())
            {
                this.WizardManager.GotoStep(ReferentialPublicationVisualManager.FinalStepId);
            }
            else
            {
                this.WizardManager.GotoStep(ReferentialPublicationVisualManager.ReportStepId);
            }
        }

        private void SyncManager_ErrorOccured(object sender, Lanlavik.PV.Sync.ErrorOccuredEventArgs e)
        {

            // Worked example: two violations use 1000000000 and 1000000001, the failure message
            // 1000000002, the sync log title 1000000003, and detail entries count on from
            // 1000000004.
            int errorOrder = _lastLogOrder;
            if (e.BusinessResult.HasViolations())
            {
                foreach (BusinessViolation item in e.BusinessResult.AllViolations())
                {
                    this._taskPVLoggingManager.AddTaskPVBusinessLogging(item.Message, errorOrder, Common.InfoLevelLog.Error, _parentLog);
                    errorOrder++;
                }
            }
            // Added whatever the violations, so every error run ends with one failure entry.
            this._taskPVLoggingManager.AddTaskPVBusinessLogging(ApplicationResources.Instance.GetString("Core.Referential.Message.PublicationFailed"), errorOrder, Common.InfoLevelLog.Error, _parentLog);

            if (SyncManager.SyncLogManager.HasErrorSyncLog)
            {
                string syncLastLogTitle = ApplicationResources.Instance.GetString("Sync.Synchro.LastStepSyncLogErrorTitle");
                _taskPVLoggingManager.AddTaskPVBusinessLogging(syncLastLogTitle, errorOrder + 1, Common.InfoLevelLog.Error, _parentLog);
                var logOrder = errorOrder + 2;
                foreach (Common.Sync.SyncLogMessage item in SyncManager.SyncLogManager.GetLastSyncLogDetailReport())
                {
                    // Each detail entry hangs under the parent log; its message and stack trace
                    // become its own children with orders 0 and 1, so the message comes first.
                    Guid logDetailId = _taskPVLoggingManager.AddTaskPVBusinessLogging(item.Title, logOrder, Common.InfoLevelLog.Error, _parentLog);
                    if (!string.IsNullOrEmpty(item.Message))
                    {
                        _taskPVLoggingManager.AddTaskPVBusinessLogging(item.Message, 0, Common.InfoLevelLog.Information, logDetailId);
                    }
                    if (!string.IsNullOrEmpty(item.StackTrace))
                    {
                        _taskPVLoggingManager.AddTaskPVBusinessLogging(item.StackTrace, 1, Common.InfoLevelLog.Information, logDetailId);
                    }
                    logOrder++;
                }
            }
            // Entries are saved and the wizard always goes to the report step, with or without
            // violations.
            this._taskPVLoggingManager.SaveTaskPVBusinessLoggings();


            this.WizardManager.GotoStep(ReferentialPublicationVisualManager.ReportStepId);
        }

        private void SyncManager_Sended(object sender, Lanlavik.PV.Sync.SendedEventArgs e)
        {
            // One entry per sent concept, giving its added, updated and deleted counts and ordered
            // by the task's own Order.
            var concept = EnumHelper.GetResourceString(e.Task.Concept);
            string Message = ApplicationResources.Instance.GetString("Core.Referential.Message.ConceptSynchronized", concept, e.SendElementsInfos.AddedEntitiesCount, e.SendElementsInfos.UpdatedEntitiesCount, e.SendElementsInfos.DeletedEntitiesCount);
            this._taskPVLoggingManager.AddTaskPVBusinessLogging(Message, e.Task.Order, Common.InfoLevelLog.Error, _parentLog);
        }

        private void ReferentialPublicationReportCommandExecuted(object parameter)
        {
            // Shows the report for this task only, printed with the user's "First Last" name
            // formatted in the invariant culture and page numbers displayed.
            BusinessResult printingBusinessResult = SyncUIHelper.ShowReport(new List<Guid>() { this._taskPVInstance.TaskPV.Id }, new Lanlavik.PV.Engine.Printing.UniqueFieldsParameters() { UserFullName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", PVContextManager.AuthenticatedUser.FirstName, PVContextManager.AuthenticatedUser.LastName), PageNumberDisplayed = 1 },
                Common.Printing.DocumentCodes.TaskPVPublicationReport, Common.Printing.ReportConceptKinds.TaskPVReport);
            Lanlavik.Windows.Data.UIBusinessResultHelper.ShowViolations(printingBusinessResult);
            // Returns focus to the form after the report and any violation messages.
            FocusHelper.DelayedFocus(this.ReferentialPublicationForm);
        }

        private void SyncManager_TaskExecuted(object sender, Lanlavik.PV.Sync.TaskExecutedEventArgs e)
        {
            // StatePercent from each executed task becomes the form's progress position.
            this.ReferentialPublicationForm.Position = e.StatePercent;
            // Mise à jour manuelle parce que la ProgressBar bind la BD au lieu du ViewModel
            this.ReferentialPublicationForm.xWizard.RefreshVisual();
        }


        /// <summary>
        /// Sortir le referentiel et passer a l'etape suivante.
        /// </summary>
        /// <param name="sender">objet sur lequel l'evenement s'est produit</param>
        /// <param name="e">les données de l'evenement</param>
        private void WizardManager_NextExecuted(object sender, EventArgs e)
        {
            // Nothing happens unless saving the module succeeds; on failure the wizard stays on
            // its current step.
            if (this.ReferentialPublicationForm.Module.Manager.SaveExecutedDefault(sender))
            {
                if (this.WizardManager.CurrentStep.Id.Id.Equals(ReferentialPublicationVisualManager.VersionStepId.Id))
                {
                    // On a production address the run does not start here: the wizard shows the
                    // confirm step and returns, and the next Next from there takes the else branch
                    // below.
                    if (ReferentialPublicationHelper.IsProdAddress(this.ReferentialPublicationForm.Module.CurrentItem.ServerAddress))
                    {
                        this.WizardManager.GotoStep(ReferentialPublicationVisualManager.ConfirmStepId);
                        return;
                    }
                    else
                    {
                        this.WizardManager.GotoStep(ReferentialPublicationVisualManager.ProgressStepId);
                    }
                }
                else
                {
                    this.WizardManager.GotoStep(ReferentialPublicationVisualManager.ProgressStepId);
                }

                // Each run gets a fresh parent id and logging manager, registered with a log for
                // this task instance.
                _parentLog = Guid.Empty;
                _taskPVLoggingManager = new TaskPVLoggingManager(null);
                _taskPVLoggingManager.AddTaskPVLog(this._taskPVInstance.Id);

                // ApplicationIdle priority runs the synchronization after the dispatcher's render
                // work, so the progress step can appear first.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Action(() =>
                {
                    // This result is never read here; the outcome reaches the wizard through the
                    // SyncManager events.
                    BusinessResult Result = new BusinessResult();
                    this.ExecuteReferentialPublication(_synchronization, Result);
                    // Makes WPF query the CanExecute handlers again, since the step has changed
                    // during the run.
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }));
            }
        }

        private void ExecuteReferentialPublication(Lanlavik.PV.Sync.Synchronization synchronization, BusinessResult businessResult)
        {
            // Requires a non-null result; the synchronization runs with an empty SyncFilter.
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            this.SyncManager.Execute(synchronization, new Common.BusinessFilter.SyncFilter(), businessResult);
        }

        /// <summary>
        /// Autoriser l'annulation aux étapes de version et de confirmation seulement
        /// </summary>
        private void WizardManager_CanCancelExecute(object sender, WizardCanExecuteEventArgs e)
        {
            if (this.WizardManager.CurrentStep?.Id?.Id.Equals(ReferentialPublicationVisualManager.VersionStepId.Id) == true
                || this.WizardManager.CurrentStep?.Id?.Id.Equals(ReferentialPublicationVisualManager.ConfirmStepId.Id) == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void WizardManager_CanFinishExecute(object sender, WizardCanExecuteEventArgs e)
        {
            // Finish is allowed only on the report and final steps, which are the steps the sync
            // handlers end on.
            if (this.WizardManager.CurrentStep?.Id?.Id.Equals(ReferentialPublicationVisualManager.ReportStepId.Id) == true
                 || this.WizardManager.CurrentStep?.Id?.Id.Equals(ReferentialPublicationVisualManager.FinalStepId.Id) == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void WizardManager_CanNextExecute(object sender, WizardCanExecuteEventArgs e)
        {
            // Next is always allowed on the version step, and on the confirm step only when
            // ConfirmMessage is exactly "PROD" (case-sensitive). The progress, report and final
            // steps never allow it.
            if (this.WizardManager.CurrentStep?.Id?.Id.Equals(ReferentialPublicationVisualManager.VersionStepId.Id) == true
                || (this.WizardManager.CurrentStep?.Id?.Id.Equals(ReferentialPublicationVisualManager.ConfirmStepId.Id) == true && this.ReferentialPublicationForm.ConfirmMessage == "PROD"))
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void WizardManager_CanPreviousExecute(object sender, WizardCanExecuteEventArgs e)
        {
            // Previous is allowed only on the confirm step.
            if (this.WizardManager.CurrentStep?.Id?.Id.Equals(ReferentialPublicationVisualManager.ConfirmStepId.Id) == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void WizardManager_CancelExecuted(object sender, WizardFinishEventArgs e)
        {
            // Any exception from closing is written to the trace and not rethrown.
            try
            {
                this.ReferentialPublicationForm.Close();
            }
            catch (Exception ex)
            {
                Trace.Write(ex);
            }
        }


    }
    #endregion

}
