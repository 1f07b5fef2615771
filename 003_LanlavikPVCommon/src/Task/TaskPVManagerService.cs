using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.Data.Maintenance;
using Lanlavik.Data.MWC;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Design;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Treatment;
using Lanlavik.Progiciel.Task;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.UserDirectory;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Data.SqlClient;
using Microsoft.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common.Entities;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// Le service gérant les tâches
    /// </summary>
    public class TaskPVManagerService : Lanlavik.ServiceModel.ServiceBase, ITaskPVManagerService
    {
        #region Query Task

        /// <summary>
        /// Recupération de la tâche en file d'attente
        /// </summary>
        /// <param name="queueTaskId">Identifiant de la tâche en file d'attente</param>
        /// <returns></returns>
        public BusinessResult<TaskPVInstance> GetQueueTask(Guid queueTaskId)
        {
            return TaskPVDalService.GetQueueTask(queueTaskId);
        }

        /// <summary>
        /// Obtient le statut d'une tache en files d'attente. 
        /// Le domaine est une valeur explicite pour ne pas dépendre du contexte courant du service
        /// </summary>
        /// <param name="domainId">Le domainId de la tâche </param>
        /// <param name="dataSetLabel">Le dataSetLabel de la tâche </param>
        /// <param name="taskQueueId">L'Id de la tâche </param>
        /// <remarks>Le domaine est une valeur explicite pour ne pas dépendre du contexte courant du service</remarks>
        /// <returns></returns>
        [MethodAccess(false, false, false, false, false)]
        public static BusinessResult<QueueTaskStatus> GetQueueTaskStatus(int domainId, string dataSetLabel, Guid taskQueueId)
        {
            // This method is static and resolves the domain itself. It sets the current data
            // source and database explicitly instead of relying on the service context.
            DomainLocation lDomainLocation = DomainSqlHelper.GetApplicationDomain(SqlHelper.GetDataSources()
                                                                                , ConfigurationDeployment.ApplicationInformations.ApplicationName
                                                                                , dataSetLabel
                                                                                , domainId);

            // An unknown domain returns an error result and leaves the current connection settings
            // unchanged.
            if (lDomainLocation == null)
            {
                BusinessResult<QueueTaskStatus> lDomainResult = new BusinessResult<QueueTaskStatus>();
                lDomainResult.AddError(Lanlavik.Data.BusinessErrorKindsPV.PlatformAPI.DomainLocationNull, string.Format("Le domaine {0} n'a pas été trouvé.", domainId));

                return lDomainResult;
            }

            DomainConnectionStringRule.SetCurrentConnectDataSource(lDomainLocation.DataSource);
            DomainConnectionStringRule.SetCurrentConnectDataBase(lDomainLocation.DataBaseName);

            return TaskPVDalService.GetQueueTaskStatus(domainId, taskQueueId);
        }

        /// <summary>
        /// Recupération du type de tâche d'une tâche en file d'attente
        /// </summary>
        /// <param name="queueTaskId">Identifiant de la tâche</param>
        /// <returns></returns>
        public BusinessResult<TaskPVKind> GetQueueTaskKind(Guid queueTaskId)
        {
            return TaskPVDalService.GetQueueTaskPVKind(queueTaskId);
        }

        /// <summary>
        /// Recupère une tâche Platform Validation
        /// </summary>
        /// <param name="taskPVId">Identifiant de la tâche</param>
        public BusinessResult<TaskPV> GetTaskPV(Guid taskPVId)
        {
            return TaskPVDalService.GetTaskPV(taskPVId);
        }

        /// <summary>
        /// Retourne la liste des tâches de type PV disponibles dans un domaine.
        /// </summary>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult<List<Guid>> GetAvailableTasksPV(Connect connect)
        {
            return TaskPVDalService.GetAvailableTasksPV(connect);
        }

        /// <summary>
        /// Retourne l'identifiant de la dernière tâche exécutée
        /// </summary>
        /// <param name="taskPVKind">Le type de la tâche</param>
        /// <returns></returns>
        public BusinessResult<Guid> GetLastExecuteTaskId(TaskPVKind taskPVKind)
        {
            return TaskPVDalService.GetLastExecuteTaskId(taskPVKind);
        }

        /// <summary>
        /// Récupère les tâches de type PV appelées à l'ouverture et la fermeture de session
        /// </summary>
        /// <returns></returns>
        public BusinessResult<List<TaskPV>> GetLogOnTasksPV()
        {
            // OnLogonAndLogoff tasks appear in both the logon list and the logoff list.
            var lExecutionModes = new List<TaskPVExecutionMode> { TaskPVExecutionMode.OnLogon, TaskPVExecutionMode.OnLogonAndLogoff };

            return TaskPVDalService.GetTasksPVByExecutionMode(lExecutionModes);
        }

        /// <summary>
        /// Récupère les tâches de type PV appelées à la fermeture de session
        /// </summary>
        /// <returns></returns>
        public BusinessResult<List<TaskPV>> GetLogOutTasksPV()
        {
            var lExecutionModes = new List<TaskPVExecutionMode> { TaskPVExecutionMode.OnLogoff, TaskPVExecutionMode.OnLogonAndLogoff };

            return TaskPVDalService.GetTasksPVByExecutionMode(lExecutionModes);
        }
        #endregion

        #region Task

        /// <summary>
        /// Ajoute une tâche instance en base
        /// </summary>
        /// <param name="taskPVInstance"></param>
        /// <returns></returns>
        public BusinessResult<Guid> AddTaskPVInstance(TaskPVInstance taskPVInstance)
        {
            return TaskPVInstanceDalService.AddTaskPVInstance(taskPVInstance);
        }

        /// <summary>
        /// Récupération de l’Id du domaine, ajout si inexistant, 
        /// </summary>
        /// <param name="taskPVKind">Type de tâche</param>
        /// <param name="connect">Informations de connexion</param>
        /// <returns></returns>
        public static BusinessResult<Guid> GetDomainTaskId(TaskPVKind taskPVKind, Lanlavik.Data.ConnectBase connect)
        {
            // needUserData true resolves the task id in the customer domain, while false resolves it
            // in the main domain. Per the summary, the id is created if missing.
            return TaskPVDalService.GetTaskId(taskPVKind, needUserData: true, connect: connect);
        }

        /// <summary>
        /// Récupération de l’Id du domaine Lanlavik, ajout si inexistant, 
        /// </summary>
        /// <param name="taskPVKind">Type de tâche</param>
        /// <param name="connect">Informations de connexion</param>
        /// <returns></returns>
        public static BusinessResult<Guid> GetLanlavikDomainTaskId(TaskPVKind taskPVKind, Lanlavik.Data.ConnectBase connect)
        {
            return TaskPVDalService.GetTaskId(taskPVKind, needUserData: false, connect: connect);
        }

        /// <summary>
        /// Récupération de l’Id du domaine, ajout si inexistant, 
        /// </summary>
        /// <param name="taskPVKind">Type de tâche</param>
        /// <returns></returns>
        public BusinessResult<Guid> GetDomainTaskId(TaskPVKind taskPVKind)
        {
            // A null connect lets the data layer use the current connection.
            return GetDomainTaskId(taskPVKind, connect: null);
        }

        /// <summary>
        /// Récupération de l’Id du domaine Lanlavik, ajout si inexistant, 
        /// </summary>
        /// <param name="taskPVKind">Type de tâche</param>
        /// <returns></returns>
        public BusinessResult<Guid> GetLanlavikDomainTaskId(TaskPVKind taskPVKind)
        {
            return GetLanlavikDomainTaskId(taskPVKind, connect: null);
        }

        /// <summary>
        ///  Ajout d'un traceur dans le tableau de suivi
        /// </summary>
        /// <param name="taskPVInstanceId"></param>
        /// <param name="taskPVLogId"></param>
        /// <param name="dateLog"></param>
        public void AddTaskPVLog(Guid taskPVInstanceId, Guid taskPVLogId,
            DateTime dateLog, out BusinessResult businessResult)
        {
            TaskPVDalService.AddTaskPVLog(taskPVInstanceId, taskPVLogId, dateLog, out businessResult);
        }



        /// <summary>
        /// Enregistrement des logs techniques
        /// </summary>
        /// <param name="technicalInfos">Collection des logs techniques</param>
        public void AddTaskPVTechnicalLogging(List<TaskPVTechnicalLogging> technicalInfos, out BusinessResult businessResult)
        {
            TaskPVDalService.AddTaskPVTechnicalLogging(technicalInfos, out businessResult);
        }

        /// <summary>
        /// Enregistrement du log applicatif
        /// </summary>
        /// <param name="businessInfos">Logs applicatifs</param>
        public void SaveTaskPVBusinessLoggings(List<TaskPVBusinessLogging> businessInfos, out BusinessResult businessResult)
        {
            TaskPVDalService.SaveTaskPVBusinessLoggings(businessInfos, out businessResult);
        }

        /// <summary>
        /// Enregistrement de l'ensemble de logs applicatifs au format synthétique
        /// </summary>
        /// <param name="businessSyntheticInfos">Collection des logs applicatifs au format synthétique</param>
        public BusinessResult SaveTaskPVBusinessSyntheticLoggings(TaskPVBusinessSyntheticLoggingCollection businessSyntheticInfos)
        {
            return TaskPVDalService.SaveTaskPVBusinessSyntheticLoggings(businessSyntheticInfos);
        }

        /// <summary>
        /// Indique si une tâche a remonté dans le tableau de suivi un niveau d'erreur technique. 
        /// </summary>
        /// <param name="taskPVInstanceId">Identifiant de la tâche</param>
        /// <returns>True s'il y a eu des erreurs</returns>
        public bool HasTaskPVError(Guid taskPVInstanceId)
        {
            return TaskPVDalService.HasTaskPVError(taskPVInstanceId);
        }

        /// <summary>
        /// Recupération de logs de type tracage application
        /// </summary>
        /// <param name="taskPVLogId">Identifiant du log</param>
        /// <returns></returns>
        public BusinessResult<TaskPVTechnicalLoggingCollection> LoadTaskPVTechnicalLogs(Guid taskPVLogId)
        {
            return TaskPVDalService.LoadTaskPVTechnicalLogs(taskPVLogId);
        }

        /// <summary>
        /// Recupération de logs de type fonctionnel
        /// </summary>
        /// <param name="taskPVLogId">Identifiant du log</param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult<List<TaskPVBusinessLogging>> LoadTaskPVBusinessLogs(Guid taskPVLogId, Lanlavik.Data.ConnectBase connect)
        {
            // The connect argument is not passed on.
            return TaskPVDalService.LoadTaskPVBusinessLogs(taskPVLogId, null);
        }

        /// <summary>
        /// Récupère des trente dernières logs
        /// </summary>
        /// <param name="taskPVId">Identifiant de la tâche</param>
        /// <param name="connect"></param>
        public BusinessResult<List<TaskPVLog>> LoadTaskPVLogs(Guid taskPVId, Lanlavik.Data.ConnectBase connect)
        {
            // Only the 30 most recent logs are requested.
            return TaskPVDalService.LoadTaskPVLogs(taskPVId, 30, null);
        }

        /// <summary>
        /// Récupère des dix dernières logs
        /// </summary>
        /// <param name="taskPVId">Identifiant de la tâche</param>
        public BusinessResult<List<Guid>> LoadTaskPVLogIds(Guid taskPVId)
        {
            BusinessResult<List<Guid>> lResult = new BusinessResult<List<Guid>>();

            BusinessResult<List<TaskPVLog>> lBusinessResult = TaskPVDalService.LoadTaskPVLogs(taskPVId, 10);

            lResult.Merge(lBusinessResult);

            // Value is read after the merge even when the load failed. The most recent log comes
            // first, and at most 10 are loaded.
            lResult.Value = lBusinessResult.Value?.OrderByDescending(item => { return item.DateLog; })
                                                    .Select(x => x.Id).ToList();
            return lResult;
        }

        private static BusinessResult<Guid> InternalAddTaskInQueue(AddTaskInQueueParameters addTaskInQueueParameters,
                                                                    out SyncTaskDecline taskDecline,
                                                                    TaskPVInstance taskPVInstance,
                                                                    TaskPriority priority)
        {
            BusinessResult<Guid> lResult = new BusinessResult<Guid>();

            BusinessResult<Guid> lBusinessResult = TaskManagerHelper.AddTaskInQueue(addTaskInQueueParameters, priority);

            // An AlreadyInQueue error from the queue turns into the Conflicting decline. The error
            // is still merged into the result, so the caller sees both the decline and the error.
            if(lBusinessResult.AllErrors().FirstOrDefault(item => item.ErrorKind == FrameworkBusinessErrorKinds.TaskRef.AlreadyInQueueError) != null)
            {
                taskDecline = SyncTaskDecline.Conflicting;
            }
            else
            {
                taskDecline = SyncTaskDecline.None;
            }

            lResult.Merge(lBusinessResult);
            lResult.Value = lBusinessResult.Value;

            // Callers that pass no instance get a minimal one built from the queue id and the task
            // id. The instance row is then written in every case, even when queueing failed, using
            // whatever id came back.
            if (taskPVInstance == null)
            {
                taskPVInstance = new TaskPVInstance
                                 {
                                     TaskQueueId = lResult.Value
                                     , TaskPV = new TaskPV { Id = addTaskInQueueParameters.TaskId }
                                 };
            }
            else
            {
                taskPVInstance.TaskQueueId = lResult.Value;
            }

            // The instance is stored under the same domain id used for the queue entry, which
            // links the two by TaskQueueId.
            lResult.Merge(TaskPVInstanceDalService.AddTaskPVInstance(taskPVInstance, addTaskInQueueParameters.DomainId));

            return lResult;
        }

        /// <summary>
        /// Ajout d'une tâche dans la file d'attente
        /// Cette méthode utilise les méthodes de Iza
        /// </summary>
        /// <param name="domainId">Le domaineId de la tâche</param>
        /// <param name="taskPVInstance">Une tâche instance PV</param>
        /// <param name="dataSetLabel">Le dataSetLabel du domaine sur lequel la tâche doit s'exécuter</param>
        /// <returns></returns>
        [MethodAccess(false, false, false, false, false)]
        public BusinessResult<Guid> AddTaskInQueue(int domainId, TaskPVInstance taskPVInstance, string dataSetLabel)
        {
            return AddTaskInQueue(domainId, taskPVInstance, dataSetLabel, Lanlavik.Data.Task.TaskPriority.Normal);
        }

        /// <summary>
        /// Ajout d'une tâche dans la file d'attente
        /// Cette méthode utilise les méthodes de Iza
        /// </summary>
        /// <param name="domainId">Le domaineId de la tâche</param>
        /// <param name="taskPVInstance">Une tâche instance PV</param>
        /// <param name="dataSetLabel">Le dataSetLabel du domaine sur lequel la tâche doit s'exécuter</param>
        /// <param name="taskPriority">La priorité d'execution de la tâache</param>
        /// <returns></returns>
        [MethodAccess(false, false, false, false, false)]
        public BusinessResult<Guid> AddTaskInQueue(int domainId, TaskPVInstance taskPVInstance
            , string dataSetLabel, Lanlavik.Data.Task.TaskPriority taskPriority)
        {
            BusinessResult<Guid> lResult = new BusinessResult<Guid>();
            // Early returns below hand back Guid.Empty together with the merged errors.
            lResult.Value = Guid.Empty;

            // The domain connection is opened for this domain and data set and disposed when the
            // block ends, including on the early returns.
            using (Connect lConnect = DalHelper.SetCurrentConnectDomain(domainId, dataSetLabel))
            {
                DomainLocation lDomainLocation = DomainSqlHelper.GetApplicationDomain(SqlHelper.GetDataSources()
                                                                                    , ConfigurationDeployment.ApplicationInformations.ApplicationName
                                                                                    , dataSetLabel
                                                                                    , domainId);

                if (lDomainLocation == null)
                {
                    lResult.AddError(Lanlavik.Data.BusinessErrorKindsPV.PlatformAPI.DomainLocationNull, string.Format("Le domaine {0} n'a pas été trouvé.", domainId));

                    return lResult;
                }

                // The current connection is pointed at the domain's server and database before the
                // user directory lookups that follow.
                DomainConnectionStringRule.SetCurrentConnectDataSource(lDomainLocation.DataSource);
                DomainConnectionStringRule.SetCurrentConnectDataBase(lDomainLocation.DataBaseName);

                BusinessResult<Dictionary<string, Guid>> lUserResult
                    = PVUserDirectoryService.GetFirstAdminUserId(lConnect, domainId);

                lResult.Merge(lUserResult);

                // Without an admin user, no token can be built, so the method stops here.
                if (lResult.IsSuccess == false)
                {
                    return lResult;
                }

                BusinessResult<string> lClientIdResult
                    = PVUserDirectoryService.GetClientId(lConnect, domainId);

                lResult.Merge(lClientIdResult);

                // Without a client id, no token can be built, so the method stops here.
                if (lResult.IsSuccess == false)
                {
                    return lResult;
                }

                // The language comes from the main domain's id, not from the target domain.
                string lLanguageCountry = PVDomainHelper.GetLanguageCountryFromLanlavikDomainId(SqlQueryService.GetLanlavikDomainId());

                AddTaskInQueueParameters lAddTQParams = new AddTaskInQueueParameters
                                                        {
                                                            DomainId = domainId
                                                            , LaunchingCommand = @".\PV.Application.exe"
                                                            , LaunchingParameters = "/IP.Localization.Language=" + lLanguageCountry
                                                            , OwnerId = System.Guid.Empty
                                                            , OwnerInfos = ""
                                                            , Priority = taskPriority
                                                            , TaskId = taskPVInstance.TaskPV.Id
                                                            , Token = string.Format(CultureInfo.CurrentCulture
                                                                                                , "UserId={0};ClientId={1}" + taskPVInstance.TokenUnicityCriterion
                                                                                                , lUserResult.Value["UserId"]
                                                                                                , lClientIdResult.Value
                                                                                                , taskPVInstance.TokenUnicityCriterion)
                                                            , TreatmentReportComment = "Via l'API Geofolia"
                                                        };

                BusinessResult<Guid> lBusinessResult = InternalAddTaskInQueue(lAddTQParams, out SyncTaskDecline taskDecline, taskPVInstance, taskPriority);

                // The trace records 1 when the queue rejected the task as a duplicate and 0
                // otherwise.
                var lIsDeclinedByQueue = taskDecline == SyncTaskDecline.Conflicting ? 1 : 0;
                var lTaskName = string.IsNullOrEmpty(taskPVInstance.TaskPV.Name) ? string.Empty : taskPVInstance.TaskPV.Name;

                TraceEventParameters lParameters = new TraceEventParameters();
                lParameters.SetProperty($"{taskPVInstance.TaskPV.Kind.ToString()}.Id", taskPVInstance.TaskPV.Id.ToString());
                lParameters.SetProperty("Task.TaskQueueId", taskPVInstance.TaskQueueId.ToString("B"));
                lParameters.SetProperty("AddTaskDate", System.DateTime.Now.ToString(CultureInfo.InvariantCulture));
                lParameters.SetProperty("AddTaskState", lIsDeclinedByQueue.ToString(CultureInfo.InvariantCulture));
                // The event name is the task kind followed by the task name, which is empty when
                // the name is missing. An example is "Synchronization_" followed by the name.
                Trace.TrackEvent($"{taskPVInstance.TaskPV.Kind.ToString()}_{lTaskName}", lParameters);

                lResult.Merge(lBusinessResult);
                lResult.Value = lBusinessResult.Value;
            }
            return lResult;
        }

        /// <summary>
        /// Ajout dans la file d'attente le traitement d'une tâche Lanlavik par le geotrait
        /// </summary>
        /// <returns>l'identifiant de la tâche sauvegardé dans la file d'attente</returns>
        public BusinessResult<Guid> AddTaskInQueue(ThresholdConcept thresholdConcept, TaskPVKind taskPVKind, TaskPriority priority, Guid folderId, out SyncTaskDecline taskDecline)
        {
            var result = new BusinessResult<Guid>();
            taskDecline = SyncTaskDecline.None;

            BusinessResult<Guid> lLanlavikDomainTaskIdResult = GetDomainTaskId(taskPVKind);
            Guid lLanlavikDomainTaskId = lLanlavikDomainTaskIdResult.Value;
            result.Merge(lLanlavikDomainTaskIdResult);

            // When the task id cannot be resolved or comes back empty, nothing is queued. In that
            // case taskDecline stays None and Value keeps its default.
            if (result.IsSuccess && !GuidHelper.IsNullOrEmpty(lLanlavikDomainTaskId))
            {
                BusinessResult<CultureInfo> lTraceBusinessResult = PVContextService.GetLanlavikDomainLanguage();
                result.Merge(lTraceBusinessResult);

                if (result.IsSuccess)
                {
                    CultureInfo lLanlavikDomainCultureInfo = lTraceBusinessResult.Value;

                    var lTaskInQueueNumber = 0;
                    // RequiresNew runs the count in its own transaction, apart from any ambient
                    // one. The count does not join or wait on a caller's transaction, and
                    // completing it here does not commit anything the caller does.
                    using (var lTransactionScope = new TransactionScope(TransactionScopeOption.RequiresNew))
                    {
                        using (Connect lDomainConnect = new Connect())
                        {
                            lDomainConnect.Open();

                            string lQueryTaskInQueueCount = @"SELECT COUNT(ID) 
                                                                            FROM IP.TASKQUEUE 
                                                                            WHERE DOMAINID = @DomainId 
                                                                            AND TASKID = @TaskId
                                                                            AND (STATUSID = @StatusUndefined 
                                                                                OR STATUSID = @StatusWaiting 
                                                                                OR STATUSID = @StatusRunning
                                                                            );";

                            using (var lCommand = lDomainConnect.CreateSqlCommand(lQueryTaskInQueueCount))
                            {
                                lCommand.Parameters.Clear();
                                lCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                lCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskId", lLanlavikDomainTaskId));
                                lCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@StatusUndefined", EnumHelperPV.StringValueOf(QueueTaskStatus.Undefined)));
                                lCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@StatusWaiting", EnumHelperPV.StringValueOf(QueueTaskStatus.Waiting)));
                                lCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@StatusRunning", EnumHelperPV.StringValueOf(QueueTaskStatus.Running)));

                                // Counts this domain's instances of the task that are still
                                // undefined, waiting or running. Finished or cancelled entries do
                                // not count against the cap checked below.
                                lTaskInQueueNumber = Convert.ToInt32(lCommand.ExecuteScalar().ToString(), CultureInfo.InvariantCulture);
                            }
                        }
                        lTransactionScope.Complete();
                    }

                    int taskExecutionTimeout = 0;

                    BusinessResult lThresholdBusinessResult = new BusinessResult();

                    taskExecutionTimeout = ThresholdService.GetThresholdValue(thresholdConcept, null, lThresholdBusinessResult);

                    result.Merge(lThresholdBusinessResult);

                    // The threshold value is used as the maximum number of live queue entries,
                    // despite the variable's name. With a threshold of 5, the fifth live entry
                    // still gets queued (4 < 5), but a sixth request sees 5 and is declined as
                    // Limited. A failed threshold lookup also ends in the Limited branch.
                    if (result.IsSuccess && lTaskInQueueNumber < taskExecutionTimeout)
                    {
                        AddTaskInQueueParameters lAddTQParams = new AddTaskInQueueParameters();

                        // This is the fixed execution timeout passed to the launched process
                        // through the token, in seconds (3600 is one hour). It is separate from
                        // the queue cap above.
                        int lExecutionTimeout = 3600;

                        var lTokens = new List<Tuple<string, string>>
                        {
                            Tuple.Create("UserId", ServiceContext.Current.UserId),
                            Tuple.Create("ClientId", ServiceContext.Current.ClientId),
                            Tuple.Create("ExecutionTimeout", FormattableString.Invariant($"{lExecutionTimeout}"))
                        };

                        if (!GuidHelper.IsNullOrEmpty(folderId))
                        {
                            lTokens.Add(Tuple.Create("FolderId", FormattableString.Invariant($"{folderId}")));
                        }

                        // Builds "key=value" pairs joined by semicolons, formatted with the
                        // invariant culture. For example:
                        // "UserId=u;ClientId=c;ExecutionTimeout=3600;FolderId=f". FolderId is
                        // present only when a folder was given.
                        lAddTQParams.Token = string.Join(";", lTokens.Select(item => FormattableString.Invariant($"{item.Item1}={item.Item2}")));

                        lAddTQParams.LaunchingCommand = @".\PV.Application.exe";
                        // The leading space and the culture name, such as "fr-FR", form the
                        // language switch read by the launched application.
                        lAddTQParams.LaunchingParameters = string.Format(CultureInfo.InvariantCulture, " /IP.Localization.Language={0}", lLanlavikDomainCultureInfo);
                        lAddTQParams.OwnerId = System.Guid.Empty;
                        lAddTQParams.OwnerInfos = "";
                        lAddTQParams.TaskId = lLanlavikDomainTaskId;
                        lAddTQParams.DomainId = ServiceContext.Current.DomainId;
                        lAddTQParams.TreatmentReportUserCode = PVContextService.GetCurrentUserCode(null, result); 

                        BusinessResult<Guid> lInternalAddTaskInQueueBusinessResult = InternalAddTaskInQueue(lAddTQParams, out taskDecline, null, priority);

                        result.Merge(lInternalAddTaskInQueueBusinessResult);
                        // Value is only copied on success, so a failed insert leaves the default
                        // Guid.
                        if (result.IsSuccess)
                        {
                            result.Value = lInternalAddTaskInQueueBusinessResult.Value;
                        }

                    }
                    else
                    {
                        // Limited means nothing was queued and no instance row was written. Value
                        // stays at its default.
                        taskDecline = SyncTaskDecline.Limited;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Obtention de la maintenance el cours
        /// </summary>
        /// <returns></returns>
        public BusinessResult<MaintenancePlanning> GetActiveMaintenance()
        {
            return new Lanlavik.MaintenanceService().GetActiveMaintenance();
        }

        /// <summary>
        /// Terminer une maintenance en cours pour la date du jour, affectée à une seule tâche en fonction de laquelle la maintenance est gérée par défaut, une tâche courante s’il existe une tache active pour la maintenance
        /// </summary>
        /// <param name="taskQueueId">l'identifiant de la task PV</param>
        /// <returns></returns>
        public BusinessResult TerminateRunningMaintenance(Guid taskQueueId)
        {
            BusinessResult lResult = new BusinessResult();

            BusinessResult<MaintenancePlanning> lActiveMaintenanceResult = new Lanlavik.MaintenanceService().GetActiveMaintenance();

            lResult.Merge(lActiveMaintenanceResult);

            if (lActiveMaintenanceResult.Value != null)
            {
                // Only a maintenance that has already begun is ended. A future planned one is left
                // untouched.
                if (lActiveMaintenanceResult.Value.PlannedBegin.IsLessThan(DateTime.Now))
                {
                    // An empty queue id ends the active maintenance unconditionally. Otherwise,
                    // the task must be attached to that maintenance.
                    if (GuidHelper.IsNullOrEmpty(taskQueueId)
                        || TaskPVDalService.HasTaskActiveMaintenance(lActiveMaintenanceResult.Value.Id, taskQueueId))
                    {
                        lResult
                            .Merge(new Lanlavik.MaintenanceService()
                                .UpdateMaintenanceState(lActiveMaintenanceResult.Value.Id, MaintenanceState.Ended));
                    }
                }
            }

            return lResult;
        }

        /// <summary>
        /// Enregistre la date de dernière exécution de la tâche associée au schéma de tâche planifié dans la table ScheduledTaskSetting
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="taskQueueId">l'identifiant de la task PV</param>
        /// <returns></returns>
        public BusinessResult AddTaskQueueScheduledTaskSetting(Guid taskId, Guid taskQueueId)
        {
            BusinessResult lResult = new BusinessResult();

            BusinessResult<Guid> lTaskQueueScheduleTaskSettingIdBusinessResult = null;
            lTaskQueueScheduleTaskSettingIdBusinessResult = TaskPVDalService.GetLastScheduledTaskSetting(taskId);
            lResult.Merge(lTaskQueueScheduleTaskSettingIdBusinessResult);

            // The link is only written when a previous scheduled setting exists for the task. When
            // none exists, the result carries only the lookup outcome.
            if (GuidHelper.IsNullOrEmpty(lTaskQueueScheduleTaskSettingIdBusinessResult.Value) == false)
            {
                lResult
                   .Merge(TaskPVDalService.AddTaskQueueScheduledTaskSetting(taskId
                                                                            , lTaskQueueScheduleTaskSettingIdBusinessResult.Value
                                                                            , taskQueueId));
            }

            return lResult;
        }

        /// <summary>
        /// Tue la taches de synchronization de platforme validation
        /// </summary>
        /// <param name="onlyUser">True si seulement l'utilisateur sinon false</param>
        /// <returns>Le nombre de tache supprimées</returns>
        public BusinessResult<int> KillSyncTask(bool onlyUser)
        {
            // An empty user code is passed when onlyUser is false, instead of the current user's
            // code.
            string lUserCode = string.Empty;
            BusinessResult<int> lResult = new BusinessResult<int>();
            if (onlyUser)
            {
                lUserCode = PVContextService.GetCurrentUserCode(null, lResult);
            }

            if (lResult.IsSuccess)
            {
                var lBusinessResultTaskQueueIds = TaskPVDalService.GetActiveTaskQueueIds(TaskPVKind.Synchronization, lUserCode);
                lResult.Merge(lBusinessResultTaskQueueIds);

                // The status update is only requested when there are active ids. Tasks are moved
                // to Cancelling rather than stopped directly.
                if (lResult.IsSuccess && lBusinessResultTaskQueueIds.Value != null && lBusinessResultTaskQueueIds.Value.Any())
                {
                    lResult.Merge(new TaskManagerService().UpdateQueueTasksStatus(lBusinessResultTaskQueueIds.Value, QueueTaskStatus.Cancelling));
                }

                if (lResult.IsSuccess && lBusinessResultTaskQueueIds.Value != null)
                {
                    // This is the number of ids found, even when the list is empty and the count
                    // is 0. The value is not the number actually cancelled.
                    lResult.Value = lBusinessResultTaskQueueIds.Value.Count;
                }
            }

            return lResult;
        }

        /// <summary>
        /// Créer le schéma de tâche planifié pour la tâche de gestion des tâches Mileos.
        /// </summary>
        /// <returns></returns>
        public BusinessResult ManageMileosScheduledTask()
        {
            var lScheduledTaskSetting = TaskPVDalService.LoadScheduledTaskSetting(new Guid("0531DBF9-B48F-4A2D-BD09-825EA6D923AA"));
            // An existing setting is re-enabled if it is disabled and left as is otherwise. A
            // missing one is created.
            if (lScheduledTaskSetting.Value != null)
            {
                if (lScheduledTaskSetting.Value.IsDisabled)
                {
                    lScheduledTaskSetting.Value.IsDisabled = false;
                    lScheduledTaskSetting.Merge(TaskPVDalService.UpdateMileosScheduledTask(lScheduledTaskSetting.Value));
                }
            }
            else
            {
                lScheduledTaskSetting.Merge(TaskPVDalService.AddMileosScheduledTask());
            }

            // The load result is returned with any update or add outcome merged in.
            return lScheduledTaskSetting;
        }

        #endregion

        #region Wrapper To Task Manager

        /// <summary>
        /// Mise a jour de la tache
        /// </summary>
        /// <param name="queueTaskId"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public BusinessResult UpdateQueueTaskStatus(Guid queueTaskId
                                                    , QueueTaskStatus status)
        {
            return new TaskManagerService().UpdateQueueTaskStatus(queueTaskId, status);
        }

        /// <summary>
        /// Mise a jour de la tâche
        /// </summary>
        /// <param name="queueTasksIds"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public BusinessResult UpdateQueueTasksStatus(IEnumerable<Guid> queueTasksIds
                                                    , QueueTaskStatus status)
        {
            return new TaskManagerService().UpdateQueueTasksStatus(queueTasksIds, status);
        }

        /// <summary>
        /// Mise a jour de la tâche avec la cause de la mise à jour
        /// </summary>
        /// <param name="queueTasksIds"></param>
        /// <param name="status"></param>
        /// <param name="updateCause"></param>
        /// <returns></returns>
        public BusinessResult UpdateQueueTasksStatus(IEnumerable<Guid> queueTasksIds
                                                    , QueueTaskStatus status
                                                    , string updateCause)
        {
            return new TaskManagerService().UpdateQueueTasksStatus(queueTasksIds, status, updateCause);
        }

        /// <summary>
        /// Mets à jour les fiches d'exécutions des tâches avec un rapport et un statut.
        /// </summary>
        /// <param name="queueTaskIds">Les identifiants tâches à mettre à jour</param>
        /// <param name="reportComment">Le contenu du rapport à ecrire dans les fiches d'exécution des tâches</param>
        /// <param name="treatmentState">Le statut finale à donner au fiche d'exécution</param>
        public BusinessResult UpdateTasksTreatmentReport(IEnumerable<Guid> queueTaskIds, string reportComment, TreatmentState treatmentState)
        {
            // A null connect lets the task manager use the current connection.
            return new TaskManagerService().UpdateTasksTreatmentReport(queueTaskIds, reportComment, treatmentState, connect: null);
        }

        #endregion

    }
}
