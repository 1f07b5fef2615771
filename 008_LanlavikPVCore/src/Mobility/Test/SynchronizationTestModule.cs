/*
 * Lists the configured synchronizations as test items, builds an editable parameter document for
 * each one, and runs the selected one with live progress and logs. LoadData fetches
 * synchronizations from IInputSyncService and keeps one entry per code. For each entry,
 * FixParameters picks a JSON or XML template by kind and then replaces the shared @@ placeholders.
 * Execute picks a SyncBusinessManagerBase by kind; the SmartSync and PCF exchange kinds first
 * queue a server task through InitSmartSync or InitBellatro360Sync, using the item's possibly
 * edited Parameters text. Handlers stay attached to the manager's SyncManager for one run only;
 * they keep just the selected tasks, drive the _wait dialog and fill the current item's logs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.MobileDevice;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Mobility.MobileDevice;
using Lanlavik.PV.Core.Referential;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Sync.Test;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.Windows.Data;
namespace Lanlavik.PV.Core.Mobility.Test
{
    /// <summary>
    /// List module whose items wrap SynchroTest entities; the current item is the one that Execute
    /// runs and that every event handler writes logs into.
    /// </summary>
    public class SynchronizationTestModule : UIListModule<SynchroTest, SynchronizationTest.SynchroTestView>
    {
        /// <summary>
        /// JSON template for DataSmartSync parameters. Each @@ token is replaced in FixParameters;
        /// every other value stays exactly as written, including the fixed ids and versions.
        /// </summary>
        private const string SmartSyncParametersPattern = "{\r\n\"Workfiles\": [\r\n{\r\n\"Id\": \"PV_{@@FOLDERID}\",\r\n\"Name\": \"@@FOLDERNAME\",\r\n\"SurfaceUnitId\": \"{66eaf66b-f095-40b8-a9ad-d8cefabe60fc}\",\r\n\"SurfaceUnitName\": \"ha\",\r\n\"CountryCode\": \"@@COUNTRY\",\r\n\"PcAppCode\": \"PV\",\r\n\"PcAppName\": \"Geofolia 2016\",\r\n\"PcAppVersion\": \"@@PCVERSION\",\r\n\"PbfVersion\": \"3.20.0\",\r\n\"PbfDate\": \"2016-01-12T12:05:43\",\r\n\"ContextId\": \"{@@CONTEXTID}\",\r\n\"DeviceName\": \"wv\",\r\n\"DeviceAppVersion\": \"2.99.012\",\r\n\"ProjectionSystemId\": \"@@PROJECTIONSYSTEMID\"\r\n}\r\n],\r\n\"LastSyncServerVersions\": [\r\n@@LASTVERSIONS\r\n]\r\n}";
        private const string Bellatro360SyncParametersPattern = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Folder PcVersion = \"@@PCVERSION\" PcYearVersion = \"@@PCYEARVERSION\" Id = \"@@FOLDERID\" Name = \"@@FOLDERNAME\" IdCountry = \"@@COUNTRY\" IdSurfaceUnit = \"{66eaf66b-f095-40b8-a9ad-d8cefabe60fc}\" OriginId = \"\" ContextId = \"{@@CONTEXTID}\" >      \r\n    <Rights>\r\n        <Right Id = \"MultiFarm\" Value = \"1\" />                                    \r\n        <Right Id = \"ActionInput\" Value = \"1\" />                    \r\n        <Right Id = \"PlotDisplay\" Value = \"1\" />\r\n        <Right Id = \"PlotInput\" Value = \"1\" />\r\n        <Right Id = \"SoilAnalysisDisplay\" Value = \"1\" />\r\n        <Right Id = \"SoilAnalysisInput\" Value = \"1\" />\r\n        <Right Id = \"SupplyDisplay\" Value = \"1\" />   \r\n        <Right Id = \"EquipmentDisplay\" Value = \"1\" />            \r\n        <Right Id = \"FarmLaborDisplay\" Value = \"1\" />                                         \r\n    </Rights>\r\n    <LastSyncServerVersions>\r\n        @@LASTVERSIONS\r\n    </LastSyncServerVersions>\r\n</Folder> ";
        /// <summary>
        /// Progress dialog for the running synchronization; it is created in
        /// SyncManagerSynchronizationExecuting, so the sending, receiving and task handlers depend
        /// on that event having fired first.
        /// </summary>
        private Wait _wait;
        /// <summary>
        /// Full list returned by LoadSynchronizations, kept so the filter in LoadData can look for
        /// other entries that share a code.
        /// </summary>
        private SynchronizationCollection _synchros;

        /// <summary>
        /// Hides the JSON parameter area unless the current item is a SmartSync synchronization;
        /// the DependOn attribute ties the value to the current position.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType JsonRight
        {
            get
            {
                // A missing current item also hides the area, so there is no null access on
                // Synchro.
                return ((this.CurrentItems?.CurrentItem == null || this.CurrentItems.CurrentItem.Synchro.Kind != TaskPVKind.DataSmartSync) ? RightType.UndefinedHidden : RightType.AllowedVisibleFullAccess);
            }
        }

        /// <summary>
        /// Same rule as JsonRight, but for the PCF data exchange kind.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType PCFormatRight
        {
            get
            {
                return ((this.CurrentItems?.CurrentItem == null || this.CurrentItems.CurrentItem.Synchro.Kind != TaskPVKind.DataPCFDataExchange) ? RightType.UndefinedHidden : RightType.AllowedVisibleFullAccess);
            }
        }

        /// <summary>
        /// Only InitSmartSync reads this flag: when set, the task is queued and the run stops
        /// without executing the sync locally.
        /// </summary>
        public bool IsOnlyAddTaskQueue { get; set; }

        /// <summary>
        /// Arguments are {0} the concept and {1}, {2}, {3} the added, updated and deleted counts;
        /// for concept C with counts 3, 1, 0 the text begins with "3 C envoyés pour ajout".
        /// </summary>
        private readonly string _sendStringFormat = "{1} {0} envoyés pour ajout ; {2} {0} envoyés pour modification ; {3} {0} envoyés pour suppression ";
        private readonly string _receiveStringFormat = "{1} {0} reçus pour ajout ; {2} {0} reçus pour modification ; {3} {0} reçus pour suppression ";
        private readonly string _sendConflictedStringFormat = "{1} {0} envoyés pour ajout suite conflits ; {2} {0} envoyés pour modification suite conflits ; {3} {0} envoyés pour suppression suite conflits ";
        private readonly string _receiveConflictedStringFormat = "{1} {0} reçus pour ajout suite conflits ; {2} {0} reçus pour modification suite conflits ; {3} {0} reçus pour suppression suite conflits ";

        /// <summary>
        /// Runs once before first use of the type and registers the resource assembly for this
        /// module, which must happen before any ApplicationResources lookups here.
        /// </summary>
        static SynchronizationTestModule()
        {
            ApplicationResources.Instance.RegisterAssembly("PV.Dev.UI.dll", "Lanlavik.PV.Dev.Synchro");
        }

        /// <summary>
        /// Rebuilds the whole item list from the service, throws through ThrowBusinessResult on a
        /// failed load, and then selects the SmartSync item if one exists.
        /// </summary>
        public void LoadData()
        {
            List<SynchroTest> synchroTests = new List<SynchroTest>();
            BusinessResult br;
            _synchros = ServiceProviderHelper<IInputSyncService>.Instance.LoadSynchronizations(null, out br);
            if (!br.IsSuccess)
            {
                ThrowBusinessResult(br);
            }
            foreach (Synchronization synchronization in _synchros)
            {
                // Keeps entries whose sync domain differs from their referential domain, and keeps
                // same-domain entries only when no entry with the same Code has differing domains.
                // Example: for code X with A (same domains) and B (different domains), only B is
                // listed.
                if (synchronization.SyncDomainId == synchronization.ReferentialDomainId && !_synchros.Any((Synchronization item) => item.Code == synchronization.Code && item.SyncDomainId != item.ReferentialDomainId) || synchronization.SyncDomainId != synchronization.ReferentialDomainId)
                {
                    // The login fallback and the parameter text are applied to the DeepCopy
                    // result, not to the entry held in _synchros.
                    Synchronization clone = CloneableManager.DeepCopy(synchronization);
                    if (string.IsNullOrEmpty(clone.Login))
                    {
                        // An empty login falls back to the authenticated user.
                        clone.Login = PVContextManager.AuthenticatedUser.Login;
                    }
                    // FixParameters calls First on the default farm group ids, which throws
                    // InvalidOperationException when that list is empty, so LoadData fails for
                    // every kind in that case.
                    string parameters = FixParameters(clone);
                    // Tasks are shown by Order, and tasks with equal Order by DataKind in
                    // descending order.
                    synchroTests.Add(new SynchroTest
                    {
                        Id = clone.Id,
                        Synchro = clone,
                        Tasks = clone.Tasks.OrderBy((SyncTask item) => item.Order).ThenByDescending((SyncTask item) => item.DataKind).ToList(),
                        BusinessLogs = new List<string>(),
                        ErrorLogs = new List<string>(),
                        WarningLogs = new List<string>(),
                        Parameters = parameters,
                        DeploymentKind = SyncClientHelper.GetDeploymentKind(clone.Kind).GetValueOrDefault(),
                        ServerAddress = SyncClientHelper.GetServerAddress(clone.Kind)
                    });
                }
            }
            // Loading replaces the displayed entities; MoveToSmartSync must run afterwards,
            // because it searches the freshly loaded items.
            base.CurrentEntities.LoadFrom(synchroTests);
            MoveToSmartSync();
        }

        /// <summary>
        /// Leaves the current position unchanged when no SmartSync item is present.
        /// </summary>
        private void MoveToSmartSync()
        {
            SynchronizationTest.SynchroTestView synchroTestView = base.CurrentItems.FirstOrDefault((SynchronizationTest.SynchroTestView item) => item.Synchro.Kind == TaskPVKind.DataSmartSync);
            if (synchroTestView != null)
            {
                base.CurrentItems.MoveCurrentTo(synchroTestView);
            }
        }

        private string FixParameters(Synchronization synchronization)
        {
            string parameterFile = string.Empty;
            string projectionSystemId = string.Empty;
            StringBuilder sbTasks = new StringBuilder();
            // sbTasks is filled by the kind-specific builder and read only in the final
            // @@LASTVERSIONS replacement.
            switch (synchronization.Kind)
            {
                case TaskPVKind.DataSmartSync:
                    (parameterFile, projectionSystemId) = FixSmartSyncParameters(synchronization, sbTasks);
                    break;
                case TaskPVKind.DataPCFDataExchange:
                    parameterFile = FixBellatro360SyncParameters(synchronization, sbTasks);
                    break;
            }
            // The order of these Replace calls is safe because no token is a substring of another,
            // for example @@PCVERSION and @@PCYEARVERSION differ after "@@PC".
            parameterFile = parameterFile.Replace("@@PCVERSION", ConfigurationDeployment.ApplicationInformations.Version);
            parameterFile = parameterFile.Replace("@@PCYEARVERSION", InformationHelper.GetYear().ToString(CultureInfo.CurrentCulture));
            parameterFile = parameterFile.Replace("@@COUNTRY", ((InstalledLicenceBase)ClientContext.Current.InstalledLicence).Country);
            Guid defaultFolderId = PVContextManager.DefaultFilterSettings.FarmGroupIds.First();
            parameterFile = parameterFile.Replace("@@FOLDERID", defaultFolderId.ToString());
            // The folder name is looked up from the same first farm group id that was used for
            // @@FOLDERID.
            parameterFile = parameterFile.Replace("@@FOLDERNAME", InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntity(defaultFolderId).Name);
            parameterFile = parameterFile.Replace("@@CONTEXTID", synchronization.ContextId.ToString());
            // projectionSystemId stays empty for the PCF kind, whose template has no such token
            // anyway.
            parameterFile = parameterFile.Replace("@@PROJECTIONSYSTEMID", projectionSystemId);
            parameterFile = parameterFile.Replace("@@LASTVERSIONS", sbTasks.ToString());
            return parameterFile;
        }

        /// <summary>
        /// Returns the JSON template unchanged together with the projection id, and appends one
        /// object per task to tasksSB. For two tasks the text is "{", block, "},", newline, "{",
        /// block, "}", so commas appear only between objects.
        /// </summary>
        private static (string parameterFile, string projectionSystemId) FixSmartSyncParameters(Synchronization synchronization, StringBuilder tasksSB)
        {
            string itemPattern = SmartSyncParametersPattern;
            // The map settings' spatial reference id is cast to PVProjection and turned into its
            // string value for @@PROJECTIONSYSTEMID.
            string projectionSystemId = EnumHelperPV.StringValueOf((PVProjection)SettingsManager.GetSettings<MapSettings>().MapDomainSettings.SpatialRefSystemId);
            // Lines are joined with Environment.NewLine, so the line breaks depend on the platform
            // that builds the text.
            string blockPattern = "\"ConceptId\": {0}," + Environment.NewLine + "\"ConceptName\": \"{1}\"," + Environment.NewLine + "\"DomainId\": {2}," + Environment.NewLine + "\"Value\": 0";
            for (int iTask = 0; iTask < synchronization.Tasks.Count; iTask++)
            {
                SyncTask synchroTask = synchronization.Tasks[iTask];
                // A separator comes before every object except the first, so nothing trails the
                // last one.
                if (iTask > 0)
                {
                    tasksSB.AppendLine(",");
                }
                tasksSB.AppendLine("{");
                // Reference data is tagged with the Lanlavik domain id and other data with the
                // client's own domain id. Every block starts with Value 0.
                tasksSB.AppendLine(string.Format(CultureInfo.InvariantCulture, blockPattern, EnumHelperPV.StringValueOf(synchroTask.Concept), synchroTask.Concept, (synchroTask.DataKind == DataKinds.Reference) ? PVContextManager.GetLanlavikDomain().ToString(CultureInfo.CurrentCulture) : ClientContext.Current.DomainId.ToString(CultureInfo.CurrentCulture)));
                // Append rather than AppendLine, so the next separator lands right after the
                // closing brace.
                tasksSB.Append("}");
            }
            return (parameterFile: itemPattern, projectionSystemId: projectionSystemId);
        }

        /// <summary>
        /// Writes one self-closing LastSyncServerVersion element per task, each on its own line
        /// with no separators, and returns the XML template unchanged. Domain ids follow the same
        /// reference/client rule as the SmartSync builder.
        /// </summary>
        private static string FixBellatro360SyncParameters(Synchronization synchronization, StringBuilder tasksSB)
        {
            string parameterFile = Bellatro360SyncParametersPattern;
            string blockPattern = "<LastSyncServerVersion ConceptId=\"{0}\" ConceptName=\"{1}\" DomainId=\"{2}\" Value=\"0\" SyncStatus=\"\" />";
            for (int iTask = 0; iTask < synchronization.Tasks.Count; iTask++)
            {
                SyncTask synchroTask = synchronization.Tasks[iTask];
                tasksSB.AppendLine(string.Format(CultureInfo.InvariantCulture, blockPattern, EnumHelperPV.StringValueOf(synchroTask.Concept), synchroTask.Concept, (synchroTask.DataKind == DataKinds.Reference) ? PVContextManager.GetLanlavikDomain().ToString(CultureInfo.CurrentCulture) : ClientContext.Current.DomainId.ToString(CultureInfo.CurrentCulture)));
            }
            return parameterFile;
        }

        /// <summary>
        /// Runs the current item's synchronization. The manager and parameters depend on the kind;
        /// Publication and Ecophyto keep the default SyncFilter. The two server-backed kinds return
        /// early, after their own error reporting, when queueing fails or when only queueing was
        /// requested.
        /// </summary>
        public void Execute()
        {
            if (base.CurrentItems?.CurrentItem == null)
            {
                return;
            }
            BusinessResult businessResult = new BusinessResult();
            object parameters = new SyncFilter();
            Guid synchroId = base.CurrentItems.CurrentItem.Entity.Synchro.Id;
            Guid taskPVInstanceId = Guid.Empty;
            // Edit mode lasts for the whole run and is closed in the finally block below, or
            // before any early exit.
            base.CurrentItems.CurrentItem.BeginEdit();
            // Logs are cleared here and again when the synchronization starts executing.
            ClearLogs();
            SyncBusinessManagerBase syncBusinessManager;
            switch (base.CurrentItems.CurrentItem.Entity.Synchro.Kind)
            {
                case TaskPVKind.DataConsultationReferential:
                case TaskPVKind.DataUpdateReferential:
                    // Referential consultation and update both run in Complete mode through the
                    // same manager.
                    parameters = new TaskPVParameters
                    {
                        TaskPVExecutionMode = TaskPVExecutionMode.Complete
                    };
                    syncBusinessManager = new ReferentialUpdateVisualManager();
                    break;
                case TaskPVKind.DataPublication:
                    syncBusinessManager = new ReferentialPublicationVisualManager();
                    break;
                case TaskPVKind.DataEcophyto:
                    syncBusinessManager = new ReferentialPublicationVisualManager();
                    break;
                case TaskPVKind.DataExtractUserOrganizationCenters:
                    parameters = new TaskPVParameters
                    {
                        TaskPVExecutionMode = TaskPVExecutionMode.Complete
                    };
                    syncBusinessManager = new OrganismMobilityManager();
                    break;
                case TaskPVKind.DataSmartSync:
                    // On failure InitSmartSync has already reported through CheckBusinessResult or
                    // added a business log, so this code only closes editing and returns.
                    if (!InitSmartSync(synchroId, businessResult, out taskPVInstanceId, out syncBusinessManager, out parameters))
                    {
                        base.CurrentItems.CurrentItem.EndEdit();
                        return;
                    }
                    break;
                case TaskPVKind.DataPCFDataExchange:
                    if (!InitBellatro360Sync(synchroId, businessResult, out taskPVInstanceId, out syncBusinessManager, out parameters))
                    {
                        base.CurrentItems.CurrentItem.EndEdit();
                        return;
                    }
                    break;
                default:
                    base.CurrentItems.CurrentItem.EndEdit();
                    // Editing is closed before the throw so the item is not left in edit mode.
                    throw new InvalidOperationException("Unmanaged TaskPVKind value !");
            }
            // Handlers must be attached before the manager executes, because
            // SynchronizationExecuting creates _wait, which the later events use.
            AddSyncManagerEventHandler(syncBusinessManager);
            // Kinds that did not queue a task still have an empty id here and get a newly created
            // task instance.
            taskPVInstanceId = FixUnexistingTaskInstanceId(synchroId, taskPVInstanceId);
            try
            {
                // The same id is used as both the instance id and the queue id.
                syncBusinessManager.Execute(new TaskPVInstance
                {
                    Id = taskPVInstanceId,
                    TaskPV = new TaskPV
                    {
                        Id = synchroId
                    },
                    TaskQueueId = taskPVInstanceId
                }, parameters, businessResult);
                // A voluntary interruption is copied into ErrorLogs so it shows on the item, in
                // addition to the final CheckBusinessResult.
                if (businessResult.HasViolations(BusinessErrorKindsPV.Sync.VoluntaryInterruptedSynchronization))
                {
                    base.CurrentItems.CurrentItem.ErrorLogs.Add(BusinessResultManager.GetBusinessResultMessages(businessResult.AllViolations(BusinessErrorKindsPV.Sync.VoluntaryInterruptedSynchronization)));
                }
            }
            finally
            {
                // Detaching in finally keeps the handlers from remaining attached to SyncManager
                // when the run throws.
                RemoveSyncManagerEventHandler(syncBusinessManager);
                base.CurrentItems.CurrentItem.EndEdit();
            }
            CheckBusinessResult(businessResult);
        }

        /// <summary>
        /// Assumes a current item; callers reach it only after that has been checked or while a run
        /// is in progress.
        /// </summary>
        private void ClearLogs()
        {
            base.CurrentItems.CurrentItem.BusinessLogs.Clear();
            base.CurrentItems.CurrentItem.WarningLogs.Clear();
            base.CurrentItems.CurrentItem.ErrorLogs.Clear();
        }

        /// <summary>
        /// Returns the given id unless it is null or empty; in that case it registers a new
        /// TaskPVInstance for the synchronization with an empty queue id and returns the id the
        /// service gives back.
        /// </summary>
        private static Guid FixUnexistingTaskInstanceId(Guid synchroId, Guid taskPVInstanceId)
        {
            if (GuidHelper.IsNullOrEmpty(taskPVInstanceId))
            {
                TaskPVInstance taskPVInstance = new TaskPVInstance
                {
                    TaskQueueId = Guid.Empty,
                    TaskPV = new TaskPV
                    {
                        Id = synchroId
                    }
                };
                taskPVInstanceId = ServiceProviderHelper<ITaskPVManagerService>.Instance.AddTaskPVInstance(taskPVInstance).Value;
            }
            return taskPVInstanceId;
        }

        /// <summary>
        /// Sequence for the PCF exchange: create a device history record, upload the Parameters
        /// text as its file, queue a DataPCFDataExchange task, mark it WaitingRun, link the history
        /// to the queue id, then hand back a MobileDeviceManager. Each step stops at the first
        /// violation and reports it through CheckBusinessResult before returning false.
        /// </summary>
        private bool InitBellatro360Sync(Guid synchroId, BusinessResult br, out Guid taskPVInstanceId, out SyncBusinessManagerBase syncBusinessManager, out object parameters)
        {
            taskPVInstanceId = Guid.Empty;
            syncBusinessManager = null;
            parameters = null;
            // An empty parameter area is reported as a required-field error on Parameters.
            if (string.IsNullOrEmpty(base.CurrentItems.CurrentItem.Parameters))
            {
                br.AddError(() => this.CurrentItems.CurrentItem.Parameters, BusinessErrorKindsPV.FieldRef.Required, "Veuillez renseigner un fichier PCFormat dans la zone PCFormat In");
                CheckBusinessResult(br);
                return false;
            }
            SyncDeviceHistory syncDeviceHistory = GetBellatro360SyncDeviceHistory();
            // The history must exist before the upload, because the upload refers to it through
            // SyncId.
            br.Merge(ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.AddHistory(syncDeviceHistory));
            if (br.HasViolations())
            {
                CheckBusinessResult(br);
                return false;
            }
            Stream stream = null;
            try
            {
                stream = new MemoryStream();
                using StreamWriter sw = new StreamWriter(stream);
                sw.Write(base.CurrentItems.CurrentItem.Parameters);
                sw.Flush();
                stream.Position = 0L;
                SetSyncStreamParameters setSyncStreamParameters = new SetSyncStreamParameters
                {
                    SyncId = syncDeviceHistory.Id,
                    Direction = SyncMobilityDirection.Send,
                    SendStream = stream,
                    FileKind = SyncFileKind.PCFFile
                };
                ResponseBase ret = ServiceProviderHelper<ISyncDeviceHistoryStreamingService>.Instance.SetSyncFile(setSyncStreamParameters);
                br.Merge(ret.Br);
                // After the upload, clearing stream keeps finally from disposing it; the using
                // declaration disposes the writer, and with it the stream, when the try block
                // ends. If an exception is thrown earlier, finally disposes the stream.
                stream = null;
            }
            finally
            {
                stream?.Dispose();
            }
            if (br.HasViolations())
            {
                CheckBusinessResult(br);
                return false;
            }
            Lanlavik.PV.Common.Sync.SyncTaskDecline syncTaskDecline = default;
            // The task goes into the queue with low priority; syncTaskDecline is received but not
            // read here.
            BusinessResult<Guid> taskResult = ServiceProviderHelper<ITaskPVManagerService>.Instance.AddTaskInQueue(ThresholdConcept.DataSync, TaskPVKind.DataPCFDataExchange, Lanlavik.Data.Task.TaskPriority.Low, Guid.Empty, out syncTaskDecline);
            br.Merge(taskResult);
            if (br.HasViolations())
            {
                CheckBusinessResult(br);
                return false;
            }
            Guid queueId = taskResult.Value;
            // The queue id doubles as the task instance id, so FixUnexistingTaskInstanceId leaves
            // it unchanged.
            taskPVInstanceId = queueId;
            // An empty queue id is treated as a refused enqueue, with a message that points to a
            // synchronization possibly already running.
            if (GuidHelper.IsNullOrEmpty(queueId))
            {
                br.AddError(BusinessErrorKindsPV.Sync.ImpossibleSynchronization, "Impossible d'ajouter la tâche de synchro dans la file. Vérifiez que vous n'avez pas déjà des synchros en cours.");
                CheckBusinessResult(br);
                return false;
            }
            br.Merge(ServiceProviderHelper<Lanlavik.Progiciel.Task.ITaskManagerService>.Instance.UpdateQueueTaskStatus(queueId, Lanlavik.Data.Task.QueueTaskStatus.WaitingRun));
            if (br.HasViolations())
            {
                CheckBusinessResult(br);
                return false;
            }
            if (!GuidHelper.IsNullOrEmpty(queueId))
            {
                // Links the history record to the queue task so they can be matched later.
                br.Merge(ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.UpdateHistory(syncDeviceHistory.Id, queueId, syncDeviceHistory.ContextId, syncDeviceHistory.OriginId));
            }
            if (br.HasViolations())
            {
                CheckBusinessResult(br);
                return false;
            }
            syncBusinessManager = new MobileDeviceManager();
            parameters = new MobileDeviceSyncTaskParameters
            {
                TaskPVId = synchroId,
                TaskPVQueueId = queueId,
                TaskPVInstanceId = taskPVInstanceId
            };
            return true;
        }

        /// <summary>
        /// Builds the history record for one PCF exchange: a new id, the local current time, and
        /// the first default farm group as folder. First throws when no farm group is set.
        /// </summary>
        private static SyncDeviceHistory GetBellatro360SyncDeviceHistory()
        {
            return new SyncDeviceHistory
            {
                Id = Guid.NewGuid(),
                DeviceName = "Bellatro360",
                SyncDate = DateTime.Now,
                DeviceSyncKind = DeviceSyncKind.DataExchange,
                FolderId = PVContextManager.DefaultFilterSettings.FarmGroupIds.First(),
                ThirdId = PVContextManager.GetCurrentThirdUserId()
            };
        }

        /// <summary>
        /// SmartSync path: sends the Parameters text to ISyncPCFormatService, pulls the queue id
        /// out of the response, marks it WaitingRun and returns a MobileDeviceManager. It returns
        /// false after reporting an error, and also when IsOnlyAddTaskQueue stops it after
        /// queueing.
        /// </summary>
        private bool InitSmartSync(Guid synchroId, BusinessResult businessResult, out Guid taskPVInstanceId, out SyncBusinessManagerBase syncBusinessManager, out object parameters)
        {
            Guid taskPVQueueId = Guid.Empty;
            taskPVInstanceId = Guid.Empty;
            syncBusinessManager = null;
            parameters = null;
            if (string.IsNullOrEmpty(base.CurrentItems.CurrentItem.Parameters))
            {
                businessResult.AddError(() => this.CurrentItems.CurrentItem.Parameters, BusinessErrorKindsPV.FieldRef.Required, "Veuillez renseigner un fichier json dans la zone Json In");
                CheckBusinessResult(businessResult);
                return false;
            }
            string QueueId = string.Empty;
            try
            {
                // Any exception from the send, including one from reading Value, is replaced by a
                // SyncTaskException with a localized message, and the original exception is not
                // kept.
                QueueId = ServiceProviderHelper<ISyncPCFormatService>.Instance.SendFolderDataToServer(base.CurrentItems.CurrentItem.Parameters).Value;
            }
            catch
            {
                throw new SyncTaskException(ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.AddTaskError"));
            }
            if (!string.IsNullOrEmpty(QueueId))
            {
                // Takes the text from the last '{' through the last '}', both included; for a
                // reply ending in "{GUID}" that yields "{GUID}", which the Guid constructor
                // accepts. Without a '{' LastIndexOf gives -1 and Substring throws
                // ArgumentOutOfRangeException.
                QueueId = QueueId.Substring(QueueId.LastIndexOf('{'), QueueId.LastIndexOf('}') - QueueId.LastIndexOf('{') + 1);
                taskPVQueueId = new Guid(QueueId);
                taskPVInstanceId = taskPVQueueId;
            }
            if (GuidHelper.IsNullOrEmpty(taskPVQueueId))
            {
                businessResult.AddError(BusinessErrorKindsPV.Sync.ImpossibleSynchronization, "Impossible d'ajouter la tâche de synchro dans la file. Vérifiez que vous n'avez pas déjà des synchros en cours.");
                CheckBusinessResult(businessResult);
                return false;
            }
            if (IsOnlyAddTaskQueue)
            {
                base.CurrentItems.CurrentItem.BusinessLogs.Add("La tâche a été déposée, vous pouvez vérifier son exécution dans l'historique de synchronisation");
                // Returns false on purpose so Execute ends without running the sync; the log line
                // tells the user the task was queued.
                return false;
            }
            // This replaces only the local parameter reference, so Execute's own BusinessResult
            // does not receive these violations; they are reported here instead.
            businessResult = ServiceProviderHelper<Lanlavik.Progiciel.Task.ITaskManagerService>.Instance.UpdateQueueTaskStatus(taskPVQueueId, Lanlavik.Data.Task.QueueTaskStatus.WaitingRun);
            if (businessResult.HasViolations())
            {
                CheckBusinessResult(businessResult);
                return false;
            }
            syncBusinessManager = new MobileDeviceManager();
            parameters = new MobileDeviceSyncTaskParameters
            {
                TaskPVId = synchroId,
                TaskPVQueueId = taskPVQueueId,
                TaskPVInstanceId = taskPVInstanceId
            };
            return true;
        }

        /// <summary>
        /// Must mirror AddSyncManagerEventHandler exactly; a handler left out here stays subscribed
        /// to SyncManager after the run.
        /// </summary>
        private void RemoveSyncManagerEventHandler(SyncBusinessManagerBase syncBusinessManager)
        {
            syncBusinessManager.SyncManager.FilterTasks -= SyncManagerFilterTasks;
            syncBusinessManager.SyncManager.WarningOccured -= SyncManagerWarningOccured;
            syncBusinessManager.SyncManager.ErrorOccured -= SyncManagerErrorOccured;
            syncBusinessManager.SyncManager.SynchronizationExecuting -= SyncManagerSynchronizationExecuting;
            syncBusinessManager.SyncManager.SynchronizationExecuted -= SyncManagerSynchronizationExecuted;
            syncBusinessManager.SyncManager.TaskExecuting -= SyncManagerTaskExecuting;
            syncBusinessManager.SyncManager.TaskExecuted -= SyncManagerTaskExecuted;
            syncBusinessManager.SyncManager.Sending -= SyncManagerSending;
            syncBusinessManager.SyncManager.Sended -= SyncManagerSended;
            syncBusinessManager.SyncManager.Receiving -= SyncManagerReceiving;
            syncBusinessManager.SyncManager.Received -= SyncManagerReceived;
        }

        /// <summary>
        /// Subscribes the module's handlers for a single run; Execute removes them in its finally
        /// block.
        /// </summary>
        private void AddSyncManagerEventHandler(SyncBusinessManagerBase syncBusinessManager)
        {
            syncBusinessManager.SyncManager.FilterTasks += SyncManagerFilterTasks;
            syncBusinessManager.SyncManager.WarningOccured += SyncManagerWarningOccured;
            syncBusinessManager.SyncManager.ErrorOccured += SyncManagerErrorOccured;
            syncBusinessManager.SyncManager.SynchronizationExecuting += SyncManagerSynchronizationExecuting;
            syncBusinessManager.SyncManager.SynchronizationExecuted += SyncManagerSynchronizationExecuted;
            syncBusinessManager.SyncManager.TaskExecuting += SyncManagerTaskExecuting;
            syncBusinessManager.SyncManager.TaskExecuted += SyncManagerTaskExecuted;
            syncBusinessManager.SyncManager.Sending += SyncManagerSending;
            syncBusinessManager.SyncManager.Sended += SyncManagerSended;
            syncBusinessManager.SyncManager.Receiving += SyncManagerReceiving;
            syncBusinessManager.SyncManager.Received += SyncManagerReceived;
        }

        /// <summary>
        /// Removes from the synchronization every task the user did not select, so an empty
        /// selection leaves no tasks to run.
        /// </summary>
        private void SyncManagerFilterTasks(object sender, FilterTasksEventArgs e)
        {
            IEnumerable<Guid> taskIds = base.CurrentItems.CurrentItem.Tasks.SelectedItems.Select((SynchronizationTest.SyncTaskView item) => item.Id);
            ((SynchronizationEventArgs)e).Synchronization.Tasks.RemoveAll((SyncTask item) => !taskIds.Contains(item.Id));
        }

        /// <summary>
        /// Writes two lines: the received counts, and the counts sent back after conflicts.
        /// </summary>
        private void SyncManagerReceived(object sender, ReceivedEventArgs e)
        {
            base.CurrentItems.CurrentItem.BusinessLogs.Add(string.Format(CultureInfo.CurrentCulture, _receiveStringFormat, e.Task.Concept, e.ReceiveElementsInfos.AddedEntitiesCount, e.ReceiveElementsInfos.UpdatedEntitiesCount, e.ReceiveElementsInfos.DeletedEntitiesCount));
            base.CurrentItems.CurrentItem.BusinessLogs.Add(string.Format(CultureInfo.CurrentCulture, _sendConflictedStringFormat, e.Task.Concept, e.SendConflictedElementsInfos.AddedEntitiesCount, e.SendConflictedElementsInfos.UpdatedEntitiesCount, e.SendConflictedElementsInfos.DeletedEntitiesCount));
        }

        /// <summary>
        /// Writes two lines: the sent counts, and the counts received after conflicts.
        /// </summary>
        private void SyncManagerSended(object sender, SendedEventArgs e)
        {
            base.CurrentItems.CurrentItem.BusinessLogs.Add(string.Format(CultureInfo.CurrentCulture, _sendStringFormat, e.Task.Concept, e.SendElementsInfos.AddedEntitiesCount, e.SendElementsInfos.UpdatedEntitiesCount, e.SendElementsInfos.DeletedEntitiesCount));
            base.CurrentItems.CurrentItem.BusinessLogs.Add(string.Format(CultureInfo.CurrentCulture, _receiveConflictedStringFormat, e.Task.Concept, e.ReceiveConflictedElementsInfos.AddedEntitiesCount, e.ReceiveConflictedElementsInfos.UpdatedEntitiesCount, e.ReceiveConflictedElementsInfos.DeletedEntitiesCount));
        }

        /// <summary>
        /// All violations of the event's result, not only errors, are written as a single warning
        /// entry.
        /// </summary>
        private void SyncManagerWarningOccured(object sender, WarningOccuredEventArgs e)
        {
            base.CurrentItems.CurrentItem.WarningLogs.Add(BusinessResultManager.GetBusinessResultMessages(((SynchronizationEventArgs)e).BusinessResult.AllViolations()));
        }

        private void SyncManagerReceiving(object sender, ReceivingEventArgs e)
        {
            _wait.Status = "Reception " + e.Task.Name;
        }

        private void SyncManagerSending(object sender, SendingEventArgs e)
        {
            _wait.Status = "Envoi " + e.Task.Name;
        }

        /// <summary>
        /// Advances the dialog by one step per finished task; the step count was set to the number
        /// of selected tasks when the run started.
        /// </summary>
        private void SyncManagerTaskExecuted(object sender, TaskExecutedEventArgs e)
        {
            _wait.ProgressOne();
        }

        /// <summary>
        /// A task with no name keeps the previous status text.
        /// </summary>
        private void SyncManagerTaskExecuting(object sender, TaskExecutingEventArgs e)
        {
            if (e.Task.Name != null)
            {
                _wait.Status = e.Task.Name;
            }
        }

        private void SyncManagerSynchronizationExecuted(object sender, SynchronizationExecutedEventArgs e)
        {
            _wait.Stop();
        }

        /// <summary>
        /// Starts a non-modal dialog whose maximum equals the selected task count, clears the logs,
        /// and sets LastSyncDate to DateTime.MinValue on the synchronization being run.
        /// </summary>
        private void SyncManagerSynchronizationExecuting(object sender, SynchronizationExecutingEventArgs e)
        {
            _wait = new Wait();
            _wait.Start(WaitDialogMode.NonModal, WaitOptions.None, base.CurrentItems.CurrentItem.Tasks.SelectedItems.Count, ((SynchronizationEventArgs)e).Synchronization.Name, "Initialisation " + ((SynchronizationEventArgs)e).Synchronization.Name);
            ClearLogs();
            ((SynchronizationEventArgs)e).Synchronization.LastSyncDate = DateTime.MinValue;
        }

        /// <summary>
        /// Each error event adds all errors as one entry; the dialog is stopped only if it exists
        /// and is still active, so a later stop is not repeated.
        /// </summary>
        private void SyncManagerErrorOccured(object sender, ErrorOccuredEventArgs e)
        {
            base.CurrentItems.CurrentItem.ErrorLogs.Add(BusinessResultManager.GetBusinessResultMessages(((SynchronizationEventArgs)e).BusinessResult.AllErrors()));
            if (_wait != null && _wait.Active)
            {
                _wait.Stop();
            }
        }
    }
}
