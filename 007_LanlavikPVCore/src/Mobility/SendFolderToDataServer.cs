/*
 * Accepts a folder posted by a mobile device, queues a synchronisation task for it and returns the
 * queued task id in braced form. Run authenticates and checks the licence, then parses the device
 * version and folder id from the first workfile. It resolves the user and current third, checks
 * sync availability and confirms the folder is among those ReceiveFoldersFromServer returns before
 * asking the task manager to queue the task. A declined task produces a treatment report and a
 * trace event before a coded exception. An accepted one stores a device history entry holding the
 * serialised request. A SyncLog is filled in along the way and saved in the finally block whatever
 * the outcome.
 */
using System;

namespace Lanlavik.PV.Core.Mobility
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using Lanlavik.Data;
    using Lanlavik.Data.Task;
    using Lanlavik.Diagnostics;
    using Lanlavik.Diagnostics.Tracing;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Mobility;
    using Lanlavik.PV.Common.Mobility.Json;
    using Lanlavik.PV.Common.Mobility.SmartSync;
    using Lanlavik.PV.Common.Notification;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Task;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.PV.Common.UserDirectory;
    using Lanlavik.PV.Core.Sync;
    using Lanlavik.PV.Engine.Diagnosis;
    using static Lanlavik.Progiciel.Data.Connect;
    using Lanlavik.Progiciel.ServiceModel;
    using Lanlavik.ServiceModel;
    using Lanlavik.ServiceModel.Streaming;

#pragma warning disable SA1649 // File name should match first type name

    /// <summary>
    /// Request to send a folder to the server of the data.
    /// </summary>
    public sealed class SendFolderToDataServer : MobileServiceBase<JsonFolderDataExchange, string>
    {
        /// <inheritdoc/>
        public override string Run(JsonFolderDataExchange param)
        {
            // The start time is taken first so the log and any treatment report cover the whole
            // request.
            var synchroStart = DateTime.Now;
            // The message starts as UnexpectedError and is overwritten only on recognised paths,
            // so an exception thrown before them is logged with this message.
            var resultMessage = SyncTaskResultKind.UnexpectedError.ToString();
            var syncLog = new SyncLog
            {
                SyncId = Guid.NewGuid(),
                ContextId = Guid.Empty,
                ThirdId = Guid.Empty,
                HostName = Environment.MachineName,
                SyncLogKind = SyncLogKind.Peripheral,
                StartingDate = synchroStart,
                Message = resultMessage,
            };

            try
            {
                this.AfterTokenAuthentication();
                CheckLicence();

                // Only the first workfile is read; if Workfiles is empty, this indexing throws and
                // the finally block still saves the log.
                var currentWorkfile = param.Workfiles[0];

                // A device version that cannot be parsed is rejected as invalid data; the parsed
                // value is not used further here.
                if (!VersionUtils.TryParse(currentWorkfile.DeviceAppVersion, out Version deviceAppVersion))
                {
                    throw new BadRequestException(SmartphoneErrorCode.InvalidDataSent);
                }

                // folderId is the farm group id derived from the workfile id, and it is later
                // matched against the folders the caller may see.
                Guid folderId = new SyncPCFormatRule().GetFarmGroupId(currentWorkfile.Id);
                // ContextId is optional, but when present it must be a valid Guid string or the
                // constructor throws.
                if (!string.IsNullOrEmpty(currentWorkfile.ContextId))
                {
                    syncLog.ContextId = new Guid(currentWorkfile.ContextId);
                }

                var user = new PVUserDirectoryService().GetUser(new Guid(ServiceContext.Current.UserId), out var result1);

                // On a failed user lookup, the domain and user ids go into the stack trace field
                // so the logged entry shows who was not found.
                if (!result1.IsSuccess)
                {
                    syncLog.Message = SyncTaskResultKind.UserNotFound.ToString();
                    syncLog.StackTrace = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", ServiceContext.Current.DomainId, ServiceContext.Current.UserId);
                    throw new BadRequestException(SmartphoneErrorCode.UserNotIdentified);
                }

                var globalResult = new BusinessResult();
                var businessResult = new BusinessResult();
                // The third lookup's result is merged into globalResult, which gathers the results
                // later passed to the report and history saves.
                Guid thirdId = PVContextService.GetCurrentThird(null, businessResult);

                globalResult.Merge(businessResult);

                syncLog.ThirdId = thirdId;

                if (!CheckSyncAvailability())
                {
                    syncLog.Message = SyncTaskResultKind.LicenseError.ToString();
                    return string.Empty;
                }

                // Recuperation de l'arbre client
                var folders = ReceiveFoldersFromServer.InternalReceiveFolderFromServer();
                // Ids are compared as Guid values, so the braced strings built by
                // ReceiveFoldersFromServer match whatever their letter case.
                if (folders == null || folders.Find(i => new Guid(i.Id) == folderId) == null)
                {
                    throw new BusinessResultException(SmartphoneErrorCode.FolderNotFound);
                }

                // tep is filled and tracked only when a task id comes back, inside
                // SaveSyncDeviceHistory.
                var tep = new TraceEventParameters();
                // The task id comes back in Value, and declineCause tells why a task was refused.
                // The decline is tested before the general success flag so that each known decline
                // yields its own error code.
                var result = new TaskPVManagerService().AddTaskInQueue(ThresholdConcept.Synchronisation, TaskPVKind.TreatmentTools, TaskPriority.High, folderId, out var declineCause);
                var taskQueueId = result.Value;
                globalResult.Merge(result);

                if (declineCause != SyncTaskDecline.NoDecline)
                {
                    // The report is saved before throwing so the refused attempt is still
                    // recorded, and it also sets syncLog.Message for the two known declines.
                    SaveTreatmentReport(ServiceContext.Current.DomainId, user.Login, synchroStart, syncLog, globalResult, declineCause);
                    // Only the two known declines map to error codes; any other decline gives an
                    // empty message.
                    var message = declineCause switch
                    {
                        SyncTaskDecline.TooMuchSyncLogTask => SmartphoneErrorCode.TooManySync,
                        SyncTaskDecline.DuplicateSyncLogTask => SmartphoneErrorCode.SyncExists,
                        _ => string.Empty,
                    };

                    throw new BusinessResultException(message);
                }
                else if (!result.IsSuccess)
                {
                    throw new BusinessResultException(string.Empty);
                }

                // The whole request, every workfile included, is serialised and kept in the device
                // history.
                var jsonOrigin = JSONHelper.SerializeToString(param);

                // The original-payload argument is null, so no second JSON copy is stored.
                taskQueueId = SaveSyncDeviceHistory(syncLog, jsonOrigin, null, currentWorkfile, folderId, globalResult, thirdId, tep, taskQueueId);

                // The "B" format gives the 38-character braced form of the id.
                return taskQueueId.ToString("B");
            }
            finally
            {
                // Runs on every exit, including the licence-error return and every exception, so
                // each request leaves one log attempt with a finishing time.
                syncLog.FinishingDate = DateTime.Now;
                SaveSyncLog(syncLog);
            }
        }

        /// <summary>
        /// Builds a completed treatment report for a refused task, saves it, and merges the save
        /// result into the caller's result. It then tracks a Canceled trace event that carries the
        /// decline name.
        /// </summary>
        private static void SaveTreatmentReport(int domainId, string login, DateTime treatmentReportStart, SyncLog syncLog, BusinessResult businessResult, SyncTaskDecline taskDecline)
        {
            var treatmentReport = BuildtreatmentReport(treatmentReportStart, syncLog, domainId, login, taskDecline);

            var parameters = new TreatmentReportParameters();
            // The list is created when the new parameters hold none, so the single report can be
            // added.
            if (parameters.TreatmentReports == null)
            {
                parameters.TreatmentReports = new List<Lanlavik.Progiciel.Data.Treatment.TreatmentReport>();
            }

            parameters.TreatmentReports.Add(treatmentReport);

            // The response is disposed once its result has been merged.
            using (var response = new TreatmentReportService().Save(parameters))
            {
                businessResult.Merge(response.Br);
            }

            // TraceEvent
            var traceEventParameters = new TraceEventParameters();
            traceEventParameters.SetProperty("Task.TaskState", "Canceled");
            traceEventParameters.SetProperty("Task.ErrorOrigin", taskDecline.ToString());
            Trace.TrackEvent("Task.Smartphone", traceEventParameters);
        }

        /// <summary>
        /// Acts only when the queue returned a non-empty id. It stores the device history and
        /// throws if that fails, then marks the log as in progress under the task id and tracks an
        /// Added trace event. With an empty id nothing is stored and that id is returned unchanged.
        /// </summary>
        private static Guid SaveSyncDeviceHistory(
            SyncLog syncLog,
            string jsonData,
            string originJsonData,
            JsonWorkFile jsonWorkFile,
            Guid folderId,
            BusinessResult businessResult,
            Guid thirdId,
            TraceEventParameters tep,
            Guid queueTaskId)
        {
            if (!queueTaskId.IsNullOrEmpty())
            {
                var br = SaveSyncDeviceHistory(jsonData, originJsonData, folderId, jsonWorkFile.DeviceName, jsonWorkFile.ContextId, thirdId, queueTaskId);
                businessResult.Merge(br);
                if (!br.IsSuccess)
                {
                    throw new BusinessResultException(string.Empty);
                }

                syncLog.Message = SyncTaskResultKind.SyncInProgress.ToString();
                // The log's SyncId is replaced by the task id so the log entry and the queued task
                // share one id.
                syncLog.SyncId = queueTaskId;

                // The added time is converted from UTC to the Romance Standard Time zone rather
                // than the server's local zone, then written with milliseconds under the invariant
                // culture.
                var dateInFrance = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Romance Standard Time"));

                tep.SetProperty("Task.TaskState", "Added");
                tep.SetProperty("Task.AddedTaskDate", dateInFrance.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                tep.SetProperty("Task.TaskQueueId", queueTaskId.ToString("B"));
                Trace.TrackEvent("Task.Smartphone", tep);
            }

            return queueTaskId;
        }

        /// <summary>
        /// Creates an Exchange history entry with a fresh id and the local current time, and adds
        /// the context id only when one is given. It returns the result reported by AddHistory.
        /// </summary>
        private static BusinessResult SaveSyncDeviceHistory(string jsonData, string originJsonData, Guid folderId, string deviceName, string contextId, Guid thirdId, Guid taskPVInstanceId)
        {
            var syncDeviceHistory = new SyncDeviceHistory
            {
                DeviceName = deviceName,
                FolderId = folderId,
                Id = Guid.NewGuid(),
                SyncDate = DateTime.Now,
                DeviceSyncKind = DeviceSyncKind.Exchange,
                ThirdId = thirdId,
            };

            if (!string.IsNullOrEmpty(contextId))
            {
                syncDeviceHistory.ContextId = new Guid(contextId);
            }

            SyncDeviceHistoryService.AddHistory(syncDeviceHistory, taskPVInstanceId, jsonData, originJsonData, out var br);

            return br;
        }

        /// <summary>
        /// Besides building the report, this sets syncLog.Message and the report comment for the
        /// two known declines, while any other decline leaves both untouched. Grouping is set to
        /// the TreatmentTools task type id only when that lookup succeeds with a non-empty id.
        /// </summary>
        private static Lanlavik.Progiciel.Data.Treatment.TreatmentReport BuildtreatmentReport(
            DateTime treatmentReportStart, SyncLog syncLog, int domainId, string login, SyncTaskDecline taskDecline)
        {
            var treatmentReport = new Lanlavik.Progiciel.Data.Treatment.TreatmentReport
            {
                Id = Guid.NewGuid(),
                DomainId = domainId,
                TreatmentType = new Lanlavik.Progiciel.Data.Treatment.TreatmentType { Id = Convert.ToInt16(EnumTreatmentType.TreatmentTools.StringValueOf(), CultureInfo.InvariantCulture) },
                TreatmentState = Progiciel.Data.Treatment.TreatmentState.Completed,
                StartDate = treatmentReportStart,
                EndDate = DateTime.Now,
                Title = FrameworkResources.Instance.GetStringByLanguage("TaskManager.TaskTreatmentReport.ReportTitle", CultureInfo.CurrentUICulture),
                ComputerName = Environment.MachineName,
                UserCode = login,
                VersionApplication = Assembly.GetExecutingAssembly().GetName().Version.ToString(3),
            };

            if (taskDecline == SyncTaskDecline.TooMuchSyncLogTask)
            {
                syncLog.Message = SyncTaskResultKind.TooMuchLogSynchronistaion.ToString();
                treatmentReport.Comment = ApplicationResources.Instance.GetString("Sync.Message.LaunchTaskPVUnauthorized").ToCharArray();
            }
            else if (taskDecline == SyncTaskDecline.DuplicateSyncLogTask)
            {
                syncLog.Message = SyncTaskResultKind.ExistingSynchronisation.ToString();
                treatmentReport.Comment = ApplicationResources.Instance.GetString("Sync.Message.LaunchTaskToolsUnauthorized").ToCharArray();
            }

            var brTaskPVType = TaskPVDalService.GetTaskId(TaskPVKind.TreatmentTools, true, null);
            Guid taskPVTypeId = brTaskPVType.Value;
            if (brTaskPVType.IsSuccess && !taskPVTypeId.IsNullOrEmpty())
            {
                treatmentReport.Grouping = taskPVTypeId.ToString();
            }

            return treatmentReport;
        }

        /// <summary>
        /// Saves the log only in a test configuration or when sync logging is activated, and only
        /// if the temp database right is granted. Any exception is traced at error level and
        /// swallowed, so saving the log cannot replace the request's own result or exception.
        /// </summary>
        private static void SaveSyncLog(SyncLog syncLog)
        {
            try
            {
                var syncManager = new SyncManagerService();

                var isLogSaving = Common.ContextHelper.IsCurrentConfigTest();
                if (!isLogSaving)
                {
                    var brAct = syncManager.IsSyncLogActivated();
                    isLogSaving = brAct.IsSuccess && brAct.Value;
                }

                if (isLogSaving && syncManager.AddTempDbRight().IsSuccess)
                {
                    syncManager.SaveLogs(new List<SyncLog> { syncLog });
                }
            }
            catch (System.Exception exceptionCatched)
            {
                Trace.Write(exceptionCatched, TraceLevel.Error, ExceptionUserImpact.None);
            }
        }

        /// <summary>
        /// A failed availability query counts as unavailable. When sync is unavailable, the method
        /// throws with code P011 instead of returning false.
        /// </summary>
        private static bool CheckSyncAvailability()
        {
            var syncAvailable = false;
            var syncManager = new SyncManagerService();
            var synchroAvailable = syncManager.IsSynchroAvailable(TaskPVKind.TreatmentTools);
            if (synchroAvailable.IsSuccess)
            {
                syncAvailable = synchroAvailable.Value;
            }

            if (!syncAvailable)
            {
                throw new BusinessResultException(SmartphoneErrorCode.P011);
            }

            return syncAvailable;
        }
    }
}
