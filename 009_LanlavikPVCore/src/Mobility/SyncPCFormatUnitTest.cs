/*
 * Drives the PC-format synchronisation services through ServiceProviderHelper as MSTest tests,
 * most of them tied to a fixed sync history id looked up by the current user number. The
 * synchronization test registers a history row and queues one or more synchronization tasks. It
 * then polls their queue status until each is Completed or Failed or a timeout passes, and can
 * then fetch the Out files of the completed ones. The Json In preparation writes this month's
 * actions as PC-format rows for a recreated history, converts them to a Json file and deletes that
 * file, and a reflection test checks each non-empty property path mapped to a PC-format concept
 * against its entity type. State shared across calls is the lazily built id table plus the
 * Parameters defaults set by the constructor, and most failures end a test with an exception
 * carrying violation messages or task statuses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.Diagnostics;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Classe de tests unitaires des sychronisations liées aux fichiers au format PC
    /// </summary>

    [TestClass]
    public class SyncPCFormatUnitTest : UnitTestPVBase
    {
        #region Propriétés publiques
        /// <summary>
        /// Identifiants de la table SyncDeviceHistory
        /// </summary>
        public Dictionary<int, Guid> SyncDeviceHistoryIds
        {
            // Built on first read from the fixed table and kept in the backing field, so later
            // reads return the same dictionary; lookups use CurrentUserId as the key, and a user
            // number outside 0 to 10 makes the indexer throw KeyNotFoundException.
            get { return _syncDeviceHistoryIds ?? (_syncDeviceHistoryIds = GetSyncDeviceHistoryIds()); }
        }
        #endregion

        #region Propriétés privées
        /// <summary>
        /// Identifiants de la table SyncDeviceHistory
        /// </summary>
        private Dictionary<int, Guid> _syncDeviceHistoryIds;
        #endregion

        #region Constructeur
        /// <summary>
        /// Constructeur
        /// </summary>
        public SyncPCFormatUnitTest()
        {
            // Defaults read back through GetParameter by key: one queued task, up to 2000 seconds
            // of polling, a 3-second pause between status rounds, a MaxReceivedActions value of 10
            // for the Json In preparation, and GetXmlFileOut set to "0".
            Parameters = new Dictionary<string, string>
            {
                { "TaskNumber", "1" },
                { "MaxWaitingSeconds", "2000" },
                { "GetSyncStateSeconds", "3" },
                { "MaxReceivedActions", "10" },
                { "GetXmlFileOut", "0" }
            };
        }
        #endregion

        #region Tests unitaire

        /// <summary>
        /// Test de la synchronisation Xml fichier In comprenant les actions fermes chargées depuis la PV
        /// </summary>
        [TestMethod]
        public void LaunchSynchro()
        {
            SyncDeviceHistory syncDeviceHistory;

            BusinessResult<Guid> taskInQueueBusinessResult;
            List<Guid> successTaskIds;
            Chrono chrono;

            bool getXmlFileOut = GetParameter<bool>("GetXmlFileOut");
            int getSyncStateSeconds = GetParameter<int>("GetSyncStateSeconds");
            int counter = 0;
            int maxWaitingSeconds = GetParameter<int>("MaxWaitingSeconds");
            int taskNumber = GetParameter<int>("TaskNumber");

            var taskParameters = new AddTaskInQueueParameters();
            taskInQueueBusinessResult = new BusinessResult<Guid>();
            var taskPvbusinessResult = new BusinessResult<TaskPV>();
            var taskManagerBusinessResult = new BusinessResult<QueueTaskStatus>();
            CommonRule commonRule = new CommonRule();
            DateTime startChrono;
            Dictionary<Guid, Guid> syncTaskHistories = new Dictionary<Guid, Guid>();
            Dictionary<Guid, QueueTaskStatus> tasks = new Dictionary<Guid, QueueTaskStatus>();
            // Histories already stored for the current third user are loaded once, so the loop
            // below can skip adding a history row that is already there.
            var getHistoriesFromThirdIdsBusinissResult = ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.LoadHistoriesFromThirdIds(new List<Guid> { PVContextManager.GetCurrentThirdUserId() });

            taskInQueueBusinessResult.Merge(getHistoriesFromThirdIdsBusinissResult);
            var currentThirdHitories = getHistoriesFromThirdIdsBusinissResult.Value;
            // One iteration queues one task; the loop stops after taskNumber iterations or at the
            // first failed service call, since each step reassigns or merges into
            // taskInQueueBusinessResult.
            while (counter < taskNumber && taskInQueueBusinessResult.IsSuccess)
            {
                // Every iteration uses the same history id for the current user, with a fresh
                // OriginId and SyncDate, so with TaskNumber above 1 several queued tasks point at
                // one history row.
                syncDeviceHistory = GetSyncDeviceHistory(SyncDeviceHistoryIds[CurrentUserId], CurrentUserId);
                // AddHistory runs only when that id is absent from the loaded list; if the load
                // returned null, it runs on every iteration.
                if (currentThirdHitories == null || !currentThirdHitories.Any(item => item.Id == syncDeviceHistory.Id))
                    taskInQueueBusinessResult.Merge(ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.AddHistory(syncDeviceHistory));

                if (taskInQueueBusinessResult.IsSuccess)
                {
                    // Keeping the local list current lets the Id check above skip AddHistory on
                    // later iterations.
                    if (currentThirdHitories != null && !currentThirdHitories.Contains(syncDeviceHistory))
                        currentThirdHitories.Add(syncDeviceHistory);

                    // From here each call replaces the result object instead of merging into it,
                    // so IsSuccess reflects the latest call plus the merged UpdateHistory.
                    taskInQueueBusinessResult = ServiceProviderHelper<ITaskPVManagerService>.Instance.GetLanlavikDomainTaskId(TaskPVKind.Synchronization);
                    var taskId = taskInQueueBusinessResult.Value;
                    if (taskInQueueBusinessResult.IsSuccess)
                    {
                        // The task is launched through the application executable with a token
                        // carrying the current user and client ids, e.g. "UserId=5;ClientId=2" for
                        // user 5 and client 2.
                        taskParameters.LaunchingCommand = ".\\PV.Application.exe";
                        taskParameters.OwnerId = Guid.Empty;
                        taskParameters.OwnerInfos = "";
                        taskParameters.Token = "UserId=" + ClientContext.Current.UserId + ";ClientId=" + ClientContext.Current.ClientId;
                        taskParameters.TaskId = taskId;
                        taskParameters.DomainId = ClientContext.Current.DomainId;

                        taskInQueueBusinessResult = ServiceProviderHelper<Lanlavik.Progiciel.Task.ITaskManagerService>.Instance.AddTaskInQueue(taskParameters);

                        Guid taskInQueueId = taskInQueueBusinessResult.Value;
                        if (taskInQueueBusinessResult.IsSuccess)
                        {
                            // Both dictionaries are keyed by the queue id: tasks tracks its status
                            // starting at NotStarted, and syncTaskHistories links it back to its
                            // history row; Dictionary.Add throws if a queue id repeats.
                            tasks.Add(taskInQueueId, QueueTaskStatus.NotStarted);
                            syncTaskHistories.Add(taskInQueueId, syncDeviceHistory.Id);
                            // The history row is updated with the queue id, tying the row to the
                            // task that processes it.
                            taskInQueueBusinessResult.Merge(ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.UpdateHistory(syncDeviceHistory.Id, taskInQueueId, syncDeviceHistory.ContextId, syncDeviceHistory.OriginId));
                        }
                    }
                }

                counter++;
            }

            //Attente du déclenchement de la synchro
            if (taskInQueueBusinessResult.IsSuccess)
            {
                // The timeout is measured from the end of queuing; with the default 2000 seconds
                // and 3-second pauses, polling makes at most about 667 rounds.
                startChrono = DateTime.Now;
                // pendingTasksId holds the queue ids not yet seen in a final state and shrinks as
                // tasks finish.
                var pendingTasksId = tasks.Keys.Select(item => item).ToList();

                // Polling ends when every task reached Completed or Failed, or when
                // maxWaitingSeconds elapse; nothing inside the loop changes
                // taskInQueueBusinessResult, so that part of the condition only carries the
                // queuing outcome.
                while (pendingTasksId.Any() && taskInQueueBusinessResult.IsSuccess && (DateTime.Now - startChrono).TotalSeconds < maxWaitingSeconds)
                {
                    // Iterating over a copy lets finished ids be removed from pendingTasksId
                    // without invalidating the enumerator, which would otherwise throw
                    // InvalidOperationException.
                    foreach (var taskInQueueId in new List<Guid>(pendingTasksId))
                    {
                        // Only the returned status value decides whether the task is finished; the
                        // IsSuccess of this result is not consulted.
                        taskManagerBusinessResult = ServiceProviderHelper<Lanlavik.Progiciel.Task.ITaskManagerService>.Instance.GetQueueTaskStatus(taskInQueueId);
                        QueueTaskStatus queueTaskStatus = taskManagerBusinessResult.Value;
                        // Only Completed and Failed count as final; any other status leaves the id
                        // pending for the next round.
                        if (queueTaskStatus == QueueTaskStatus.Completed || queueTaskStatus == QueueTaskStatus.Failed)
                        {
                            tasks[taskInQueueId] = queueTaskStatus;
                            // Once a task is final, the history status is set to
                            // SyncCurrentStatus.Reversed through its queue id, for Completed and
                            // Failed tasks alike.
                            ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.UpdateCurrentStatusId(null, taskInQueueId, (int)SyncCurrentStatus.Reversed);
                            pendingTasksId.Remove(taskInQueueId);
                        }
                    }

                    if (pendingTasksId.Any())
                    {
                        // The pause is skipped once no task is pending; with the default of 3, the
                        // thread sleeps 3000 ms between rounds.
                        Thread.Sleep(getSyncStateSeconds * 1000);
                    }
                }
            }

            // A task still pending at the timeout keeps NotStarted in tasks and is reported with
            // the errors; e.g. three tasks where one Failed and one timed out list two entries.
            if (taskInQueueBusinessResult.IsSuccess)
            {
                //Tâches en erreur
                var inErrors = tasks.Where(item => item.Value != QueueTaskStatus.Completed).ToList();

                //Tâches terminées avec succès
                var successTasks = tasks.Where(item => item.Value == QueueTaskStatus.Completed).ToList();

                // Any task that is not Completed fails the test, with one line per task giving its
                // queue id and last recorded status.
                if (inErrors.Any())
                {
                    throw new Exception(
                        string.Format(CultureInfo.CurrentCulture, "\n\nTasksInError : \n\n {0} \n", string.Join("\n", inErrors.Select(item =>
                        string.Format(CultureInfo.CurrentCulture, "TaskInQueueId : {0} - Statut : {1}", item.Key, item.Value)).ToArray())));
                }

                // Reaching this point means no task was in error, so successTasks holds every
                // queued task; the Any check still matters when no task was queued.
                if (getXmlFileOut && successTasks.Any())
                {
                    successTaskIds = successTasks.Select(item => item.Key).ToList();
                    // Maps the completed queue ids back to their history ids; when several tasks
                    // share one history, that id appears once per task and its file is fetched
                    // each time.
                    var syncHistories = syncTaskHistories.Where(item => successTaskIds.Contains(item.Key)).Select(item => item.Value).ToList();

                    // The file retrieval is timed, and the elapsed time is recorded as load-test
                    // information.
                    chrono = commonRule.StartChrono("Lecture du flux Xml Out");
                    // Existence is not rechecked because these history ids were just added or
                    // found in the loaded list.
                    GetSyncXmlFileOut(syncHistories, false);
                    UILoadTestHelper.AddInformation(this, commonRule.StopChrono(chrono));
                }
            }
            else
            {
                // A queuing failure ends the test with the violation messages gathered in the
                // result.
                throw new Exception(
                    string.Format(CultureInfo.CurrentCulture, "\n\nBusinessErrors : \n\n {0} \n", taskInQueueBusinessResult.GetAllViolationMessages()));
            }
        }

        /// <summary>
        /// Test unitaire de la récupération des fichiers Xml Out
        /// </summary>
        [TestMethod]
        public void GetXmlFileOutTest()
        {
            // Fails the test with the violation messages when the history load inside
            // GetXmlFileOut reports an error.
            var businessResult = GetXmlFileOut();
            if (!businessResult.IsSuccess)
                throw new Exception(
                    string.Format(CultureInfo.CurrentCulture, "\n\nBusinessErrors : \n\n {0} \n", businessResult.GetAllViolationMessages()));
        }

        /// <summary>
        /// Récupération des fichiers Xml Out de l'historique courant
        /// </summary>
        public BusinessResult GetXmlFileOut()
        {
            // Fetches the Out file of the current user's fixed history id, filtered first against
            // the histories stored for the current third user, so an unknown id is skipped without
            // error.
            return GetSyncXmlFileOut(new List<Guid> { GetSyncDeviceHistory(SyncDeviceHistoryIds[CurrentUserId], CurrentUserId).Id }, true);
        }

        /// <summary>
        /// Récupération des fichiers Xml Out correspondant aux liste d'identifiant en paramètre
        /// </summary>
        /// <param name="syncDeviceHistoryIds">Liste d'identifiant</param>
        /// <param name="checkSyncDeviceHistoryExistence">Booléen indiquant si l'existence des historiques référencée par leurs identifiants dans la liste est vérifiée</param>
        private static BusinessResult GetSyncXmlFileOut(List<Guid> syncDeviceHistoryIds, bool checkSyncDeviceHistoryExistence)
        {
            BusinessResult businessResult = new BusinessResult();
            // One parameter object serves every id: only SyncId changes between calls, while the
            // direction stays Out and the file kind stays JsonFile.
            var syncStreamParameters = new SyncStreamParameters { Direction = SyncMobilityDirection.Out, FileKind = SyncFileKind.JsonFile };

            // A null list does nothing and returns the new, empty result.
            if (syncDeviceHistoryIds != null)
            {
                // With the check on, ids not among the current third user's stored histories are
                // dropped, e.g. [A, B] with only A stored leaves [A]; a null history list empties
                // the id list.
                if (checkSyncDeviceHistoryExistence)
                {
                    //Récupération des historiques du tiers
                    var getHistoriesFromThirdIdsBusinissResult = ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.LoadHistoriesFromThirdIds(new List<Guid> { PVContextManager.GetCurrentThirdUserId() });
                    businessResult.Merge(getHistoriesFromThirdIdsBusinissResult);

                    if (businessResult.IsSuccess)
                    {
                        var syncDeviceHistories = getHistoriesFromThirdIdsBusinissResult.Value;
                        if (syncDeviceHistories != null)
                            syncDeviceHistoryIds = syncDeviceHistoryIds.Where(item => syncDeviceHistories.Select(item2 => item2.Id).ToList().Contains(item)).ToList();
                        else
                            syncDeviceHistoryIds = new List<Guid>();
                    }
                }

                foreach (var id in syncDeviceHistoryIds)
                {
                    syncStreamParameters.SyncId = id;
                    // The GetSyncFile result is not merged, so the returned result reflects only
                    // the history load.
                    ServiceProviderHelper<ISyncDeviceHistoryStreamingService>.Instance.GetSyncFile(syncStreamParameters);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Test de la préparation d'un fichier JsonIn
        /// </summary>
        [TestMethod]
        public void PrepareJsonFileInTest()
        {
            // Fails the test with the collected violation messages when any preparation step
            // reports an error.
            var businessResult = PrepareJsonFileIn();
            if (!businessResult.IsSuccess)
                throw new Exception(
                    string.Format(CultureInfo.CurrentCulture, "\n\nBusinessErrors : \n\n {0} \n", businessResult.GetAllViolationMessages()));
        }

        /// <summary>
        /// Préparation d'un fichier JsonIn
        /// </summary>
        public BusinessResult PrepareJsonFileIn()
        {
            BusinessResult businessResult = new BusinessResult();

            BusinessResult taskInQueueBusinessResult;
            // Selects this month's actions, with LastActions taken from the MaxReceivedActions
            // parameter (10 by default).
            var actionFilter = new ActionFilter
            {
                ActionFilterSettings = new ActionFilterSettings
                {
                    LastActions = GetParameter<int>("MaxReceivedActions"),
                    ActionPeriodKinds = ActionPeriodKinds.ThisMonth
                }
            };

            //Désactivation du lancement de synchros via le chargement ContextShow
            var settings = ServiceProviderHelper<ISettingsService>.Instance.LoadDebugParams(PVContextLevel.SyncLauncherUI, out taskInQueueBusinessResult);
            // Each step below returns at its first failure with the result gathered so far.
            businessResult.Merge(taskInQueueBusinessResult);
            if (!businessResult.IsSuccess) return businessResult;

            // The debug parameter is changed only when its key exists; otherwise the settings are
            // not saved.
            var item = settings.DebugParamsItems.FirstOrDefault(_ => _.ParameterKey == "SHOW_LOADTESTLAUNCHER");
            if (item != null)
            {
                item.ParameterValue = "1";

                // The save writes its own result into businessResult through the out argument,
                // replacing the accumulated one; the load result is merged back in afterwards.
                ServiceProviderHelper<ISettingsService>.Instance.SaveDebugParams(settings, PVContextLevel.SyncLauncherUI, out businessResult);
                businessResult.Merge(taskInQueueBusinessResult);
                if (!businessResult.IsSuccess) return businessResult;
            }

            //Ajout de la ligne d'historique
            Guid syncDeviceHistoryId = SyncDeviceHistoryIds[CurrentUserId];
            // Any stored row with this id is deleted and a freshly built one is added; the
            // returned result is not checked here.
            AddSyncDeviceHistory(syncDeviceHistoryId);

            // Combined flags so that the loaded actions carry their main data, date, main action
            // type, main area and plot.
            const ActionInfoLevels actionInfoLevel = ActionInfoLevels.ActionMain | ActionInfoLevels.ActionDate | ActionInfoLevels.ActionTypeMain | ActionInfoLevels.AreaMain | ActionInfoLevels.Plot;
            var actions = ServiceProviderHelper<IInputActionService>.Instance.LoadActions(null, LoadingLevel.EntityWithAllInfos, actionInfoLevel, actionFilter, out taskInQueueBusinessResult);
            businessResult.Merge(taskInQueueBusinessResult);
            if (!businessResult.IsSuccess) return businessResult;

            //Ecriture des actions en PCFormat
            Lanlavik.PV.Common.Mobility.PCFormatFromEntityParameters PcFormatFromEntityParameters = new Lanlavik.PV.Common.Mobility.PCFormatFromEntityParameters
            {
                EntityKind = EntityKind.Action,
                PCFormatNode = PCFormatNode.Out,
                SyncDirection = SyncMobilityDirection.In,
                IsSyncStatusNeeded = true,
                DeviceSyncFilter = new DeviceSyncFilter { SyncDeviceHistoryId = syncDeviceHistoryId },
                SyncStatus = SyncStatus.Creation
            };

            if (actions != null && actions.Any())
            {
                var rule = new CommonRule();
                // Actions go to AddPCFormatFromEntities in the blocks of up to 50 entities that
                // GetListOfEntitiesByBlock returns; the loop breaks at the first failing block,
                // and blocks already written stay written.
                foreach (var entitiesObject in rule.GetListOfEntitiesByBlock<Lanlavik.PV.Common.Action.Action, ActionCollection>(actions, 50))
                {
                    taskInQueueBusinessResult = ServiceProviderHelper<ISyncPCFormatService>.Instance.AddPCFormatFromEntities(PcFormatFromEntityParameters, entitiesObject);
                    businessResult.Merge(taskInQueueBusinessResult);
                    if (!businessResult.IsSuccess) break;
                }
            }


            // Also reached when no action was loaded; the conversion then runs without any rows
            // written for this history by this run.
            if (!businessResult.IsSuccess) return businessResult;

            //Ecriture du fichier Json à partir de la base de données
            taskInQueueBusinessResult = ServiceProviderHelper<ISyncPCFormatLongService>.Instance.ConvertPCFormatToJson(syncDeviceHistoryId, Guid.Empty, SyncMobilityDirection.In, SyncMobilityDirection.In, false);
            businessResult.Merge(taskInQueueBusinessResult);
            if (!businessResult.IsSuccess) return businessResult;

            // The generated Json In file is deleted afterwards, and the deletion result is the
            // last one merged before returning.
            taskInQueueBusinessResult = ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.DeleteFile(new List<Guid> { syncDeviceHistoryId }, SyncFileKind.JsonFile, SyncMobilityDirection.In);
            businessResult.Merge(taskInQueueBusinessResult);

            return businessResult;
        }

        /// <summary>
        /// Test de la définition des propriétés des entités utilisées dans les fichiers PC Format par rapport aux entités
        /// </summary>
        [TestMethod]
        public void TestPCFormatEntityProperties()
        {
            // Errors are collected instead of thrown, so one run reports every missing property.
            List<string> errors = new List<string>();

            var rule = new SyncPCFormatRule();

            //Pour chaque entité
            foreach (var entityKind in ((EntityKind[]) Enum.GetValues(typeof (EntityKind))).Where(item => item != EntityKind.None))
            {
                //Pour chaque noeud des fichiers au norme PC Format
                foreach (var pcFormatNode in  ((PCFormatNode[]) Enum.GetValues(typeof (PCFormatNode))).Where(item => item != PCFormatNode.None))
                {
                    // A null type means the pair has no mapped entity, and the pair is skipped.
                    Type entityType = rule.GetEntityType(entityKind, pcFormatNode);
                    if (entityType != null)
                    {
                        // The instance is used only for its runtime type, from which each property
                        // path is walked.
                        object entityInstance = ReflectionHelper.CreateInstance(entityType);
                        // The node's concept enum is obtained through an instance of it; a null or
                        // non-enum result skips the node.
                        var pcFormatConceptProperyInstance = rule.CreatePCFormatConceptProperyInstance(pcFormatNode) as Enum;
                        if (pcFormatConceptProperyInstance != null)
                        {
                            //Pour chaque concept des fichiers au norme PC Format
                            foreach (Enum enumMember in Enum.GetValues(pcFormatConceptProperyInstance.GetType()))
                            {
                                // A null or empty path means the concept maps to no entity
                                // property, and it is not checked.
                                var entityPath = rule.GetPCFormatEntityPropertyPath(entityKind, enumMember);

                                if (!string.IsNullOrEmpty(entityPath))
                                {
                                    // A dotted path is resolved one segment at a time: for "A.B",
                                    // A is looked up on the entity type and B on the type of
                                    // property A.
                                    var pathArray = entityPath.Split('.');
                                    Type property = entityInstance.GetType();
                                    foreach (var propertyName in pathArray)
                                    {
                                        PropertyInfo prop = property.GetProperty(propertyName);
                                        // A missing segment is recorded and the walk stays on the
                                        // same type, so the following segments are looked up there
                                        // as well and may add further errors.
                                        if (prop == null)
                                            errors.Add(string.Format(CultureInfo.InvariantCulture,"[{0}.{1}] : [{2}] n'existe pas sur l'entité [{3}]", enumMember.GetType().Name, enumMember, propertyName, property ));
                                        else
                                            property = prop.PropertyType;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (errors.Any())
            {
                // Identical messages from several node pairs are merged and the list sorted, so
                // the count in the message is of distinct errors.
                errors = errors.Distinct().OrderBy(item => item.ToString()).ToList();
                throw new Exception(String.Format(CultureInfo.InvariantCulture, "{0} erreurs \r\n", errors.Count) + String.Join("\r\n", errors));
            }
        }


        /// <summary>
        /// Test de l'application des fichiers PCFormat dans la PV
        /// </summary>
        [TestMethod]
        public void CompareDatabaseAndPCFormatEntities()
        {
            BusinessResult businessResult = new BusinessResult();

            //Ajout de la ligne d'historique
            var deviceSyncHistoryBusinessResult = AddSyncDeviceHistory(SyncDeviceHistoryIds[CurrentUserId]);
            businessResult.Merge(deviceSyncHistoryBusinessResult);
            if (businessResult.IsSuccess)
            {

                if (deviceSyncHistoryBusinessResult.Value == null) return;

                // Scopes the comparison to that history row and to the default farm groups.
                var deviceSyncFilter = new DeviceSyncFilter
                {
                    SyncDeviceHistoryId = deviceSyncHistoryBusinessResult.Value.Id,
                    FarmGroupIds = PVContextManager.DefaultFilterSettings.FarmGroupIds
                };

                // The node combines LinkedActionWorker and LinkedEquipment, and the direction is
                // Out.
                var pcFormatFromEntityParameters = new Lanlavik.PV.Common.Mobility.PCFormatFromEntityParameters()
                {
                    EntityKind = EntityKind.Action,
                    PCFormatNode = PCFormatNode.LinkedActionWorker | PCFormatNode.LinkedEquipment,
                    SyncDirection=SyncMobilityDirection.Out,
                    IsSyncStatusNeeded = true,
                    DeviceSyncFilter = deviceSyncFilter,
                    SyncStatus = SyncStatus.Creation
                };

                // The comparison's result is discarded, so the test passes unless a call throws.
                ServiceProviderHelper<ISyncPCFormatService>.Instance.CompareDatabaseAndPCFormatEntities(deviceSyncFilter, pcFormatFromEntityParameters, PVContextManager.DefaultFilterSettings);
            }
        }
        #endregion

        #region Méthodes privées
        /// <summary>
        /// Identifiants de la table SyncDeviceHistory
        /// </summary>
        public static Dictionary<int, Guid> GetSyncDeviceHistoryIds()
        {
            // Fixed history ids keyed by user number 0 to 10; a given user number always maps to
            // the same id, so repeated runs reuse the same history rows.
            return new Dictionary<int, Guid>
                   {
                       {0, new Guid("B93F0F8A-EEF2-427B-932B-7480513DD05F")},
                       {1, new Guid("9697530D-E378-43CA-86F1-C7F9FF6718A8")},
                       {2, new Guid("01A6216E-E065-4346-9DF0-010EEF5F3CB8")},
                       {3, new Guid("4F651C2A-C22D-4944-AE44-D6A2689DB1FC")},
                       {4, new Guid("996D8010-C237-446C-9F75-17A3834F7223")},
                       {5, new Guid("872E0875-AEE0-4291-BE6E-E91B81390376")},
                       {6, new Guid("7CD6C3CA-F3B2-45FF-93B5-ADE8245C1014")},
                       {7, new Guid("05D5AA4B-E87C-40B1-8156-BCC9629F6576")},
                       {8, new Guid("AFD55A7E-7F59-4186-AB79-16733E927F6D")},
                       {9, new Guid("D59B3E48-E0F0-4A45-869B-E85291F187D3")},
                       {10,new Guid("1B6D7DC9-93FB-4547-B7F4-0F35FEED38AA")},
                   };
        }

        /// <summary>
        /// Renvoie le SyncDeviceHistory utilisé par la synchro
        /// </summary>
        public static SyncDeviceHistory GetSyncDeviceHistory(Guid syncDeviceHistoryId, int userNumber)
        {
            // Builds the row in memory only. Each call gets a new OriginId and the current time,
            // and the device name carries the user number, e.g. 3 gives "Smartphone - 3". FolderId
            // takes the first default farm group, so at least one must be set.
            return new SyncDeviceHistory
            {
                Id = syncDeviceHistoryId,
                FolderId = PVContextManager.DefaultFilterSettings.FarmGroupIds[0],
                ThirdId = PVContextManager.GetCurrentThirdUserId(),
                DeviceSyncKind = DeviceSyncKind.SmartPhone,
                SyncDate = DateTime.Now,
                DeviceName = string.Format("Smartphone - {0}", userNumber),
                OriginId = Guid.NewGuid()
            };
        }

        /// <summary>
        /// Ajoute une ligne d'historique de synchro
        /// </summary>
        /// <param name="syncDeviceHistoryId">Identifiant de la ligne d'historique ajoutée</param>
        public BusinessResult<SyncDeviceHistory> AddSyncDeviceHistory(Guid syncDeviceHistoryId)
        {
            BusinessResult<SyncDeviceHistory> businessResult = new BusinessResult<SyncDeviceHistory>();
            
            var syncDeviceHistory = GetSyncDeviceHistory(syncDeviceHistoryId, CurrentUserId);

            BusinessResult deleteHistoryBusinessResult;
            // Removes any stored row with the same id in RawData mode, so a row left by an earlier
            // run is replaced by the freshly built one.
            ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.DeleteHistory(
                SyncDeleteMode.RawData, 
                false, 
                new List<Guid> { syncDeviceHistory.Id },
                out deleteHistoryBusinessResult);
            businessResult.Merge(deleteHistoryBusinessResult);

            // AddHistory runs only when the delete succeeded, and its result then replaces the
            // merged one; otherwise the delete failure is returned.
            if (businessResult.IsSuccess) 
                businessResult = ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.AddHistory(syncDeviceHistory);
            return businessResult;
        }

        #endregion
    }
}
