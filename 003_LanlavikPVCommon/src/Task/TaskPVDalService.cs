/*
 * Reads and writes PV task data: task definitions and their settings, queue entries,
 * scheduled-task settings, execution logs and task-owner tables. Most methods open a
 * DataAccessSession on the caller's connection, or on a new one when it is null, merge every
 * failure into a BusinessResult and call Complete only when that result is still a success, so one
 * failed step rolls back the whole method. The log writers and a few queue readers instead open
 * their own RequiresNew TransactionScope and connection, so their work commits or rolls back apart
 * from any caller transaction. Queries are filtered by the current domain id, and task definitions
 * may also come from the shared domain bound as @LanlavikDomainId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// Interaction avec la base de données concernant les tâches PV
    /// </summary>
    public static class TaskPVDalService
    {
        /// <summary>
        /// Registers one hourly scheduled task for the current domain with a fixed id, through
        /// TaskManagerHelper.AddScheduledTaskSetting. The first admin user and the client id are
        /// looked up first and written into the token, and all steps share one session, so the task
        /// is saved only if every step succeeded.
        /// </summary>
        public static Lanlavik.Data.BusinessResult AddMileosScheduledTask(Lanlavik.Progiciel.Data.Connect connect = null)
        {
            var result = new Lanlavik.Data.BusinessResult();
              Lanlavik.Data.Task.ScheduledTaskSetting scheduledTask = null;
            using (Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>> session = new PV.Common.DalTools.DataAccessSession<PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, result))
            {
                // Both lookups run on the session's connection and are merged into result, so a
                // failure here stops the session from completing even though the setting is still
                // built below.
                var userResult = Lanlavik.PV.Common.UserDirectory.PVUserDirectoryService.GetFirstAdminUserId(session.Connection, new System.Nullable<int>(Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.DomainId));
                result.Merge(userResult);
                var clientIdResult = Lanlavik.PV.Common.UserDirectory.PVUserDirectoryService.GetClientId(session.Connection, Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.DomainId);
                result.Merge(clientIdResult);
                scheduledTask = new Lanlavik.Data.Task.ScheduledTaskSetting();
                // Id and TaskId share one fixed GUID, and UpdateUserMileosScheduledTask loads the
                // setting by that same GUID, so the three literals must stay equal or the update
                // will no longer find this task.
                scheduledTask.Id = new System.Guid("0531DBF9-B48F-4A2D-BD09-825EA6D923AA");
                scheduledTask.DomainId = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.DomainId;
                scheduledTask.TaskId = new System.Guid("0531DBF9-B48F-4A2D-BD09-825EA6D923AA");
                scheduledTask.Priority = Lanlavik.Data.Task.TaskPriority.Lowest;
                // now is read once so MinDate and MaxDate come from the same instant: MinDate =
                // now and MaxDate = now plus ten years, for example 2 March of one year to 2 March
                // ten years later.
                System.DateTime now = System.DateTime.UtcNow;
                scheduledTask.MinDate = now;
                scheduledTask.MaxDate = now.AddYears(10);
                scheduledTask.LaunchingCommand = ".\\PV.Application.exe";
                // Language and country of the installed licence are joined with a dash under
                // invariant culture; for example language fr and country FR give
                // /IP.Localization.Language=fr-FR.
                scheduledTask.LaunchingParameters = string.Format(System.Globalization.CultureInfo.InvariantCulture, "/IP.Localization.Language={0}-{1}", Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.InstalledLicence.Language, Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.InstalledLicence.Country);
                scheduledTask.IsDisabled = false;
                // Token takes the form UserId=<admin user id>;ClientId=<client id>.
                // UpdateUserMileosScheduledTask reads the user id back by splitting on ';' and
                // then '=', so the UserId pair must stay first.
                scheduledTask.Token = string.Format(System.Globalization.CultureInfo.InvariantCulture, "UserId={0};ClientId={1}", userResult.Value["UserId"], clientIdResult.Value);
                // The task repeats every 60 minutes; MinutesFrequency is the only frequency set
                // here, and MonthsFrequency and DaysOfWeek are left at their defaults.
                scheduledTask.MinutesFrequency = 60;
                // BeginDate keeps the current UTC date, hour and second but takes its minute from
                // RandomHelper.Next(0, 59). For example, at 14:37:12 with a drawn minute of 5,
                // BeginDate is 14:05:12 UTC, so the hourly run falls at minute 05.
                scheduledTask.BeginDate = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, Lanlavik.PV.Common.RandomHelper.Next(0, 59), DateTime.UtcNow.Second, DateTimeKind.Utc);
                // NextExecutionDate is set to the current UTC time, independently of the minute
                // drawn for BeginDate.
                scheduledTask.NextExecutionDate = System.DateTime.UtcNow;
                // The setting is saved at Lowest priority on the session's connection, so it
                // shares the transaction opened above.
                result.Merge(Lanlavik.Progiciel.Task.TaskManagerHelper.AddScheduledTaskSetting(scheduledTask, Lanlavik.Data.Task.TaskPriority.Lowest, session.Connection));
                // Complete is skipped when any merged result failed, so disposing the session
                // undoes every write of this method.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Hands the given setting, at Lowest priority, straight to
        /// TaskManagerHelper.AddScheduledTaskSetting, the same call AddMileosScheduledTask uses for
        /// the first save; no session is opened here, so the write follows whatever connect the
        /// caller passes.
        /// </summary>
        public static Lanlavik.Data.BusinessResult UpdateMileosScheduledTask(Lanlavik.Data.Task.ScheduledTaskSetting scheduledTask, Lanlavik.Data.ConnectBase connect = null)
        {
            return Lanlavik.Progiciel.Task.TaskManagerHelper.AddScheduledTaskSetting(scheduledTask, Lanlavik.Data.Task.TaskPriority.Lowest, connect);
        }

        /// <summary>
        /// Refreshes the user and client ids in the token of the fixed scheduled task, but only
        /// when the user id stored in its token is one of userIds. Otherwise it returns the load
        /// result unchanged and writes nothing.
        /// </summary>
        public static Lanlavik.Data.BusinessResult UpdateUserMileosScheduledTask(List<System.Guid> userIds, Lanlavik.Progiciel.Data.Connect connect)
        {
            // Loads by the same fixed GUID that AddMileosScheduledTask gives the task, through the
            // caller's connection and for the current domain.
            var loadScheduledTask = LoadScheduledTaskSetting(new System.Guid("0531DBF9-B48F-4A2D-BD09-825EA6D923AA"), connect);
            // A null Value means no row exists for the current domain, or the load failed; either
            // way that load result, with any errors it holds, is returned as is.
            if (loadScheduledTask.Value == null)
            {
                return loadScheduledTask;
            }
            // The token is decrypted and its first ';' field is split on '='. For example, a
            // decrypted UserId=1b2c...;ClientId=7 gives UserId=1b2c..., then 1b2c.... A token with
            // no '=' in its first field throws IndexOutOfRangeException, and a value that is not a
            // GUID throws in the constructor below.
            var userIdString = Lanlavik.Security.Cryptography.SymetricCryptography.DecryptString(loadScheduledTask.Value.Token, "UpdateUserMileosScheduledTask").Split(';')[0].Split('=')[1];
            var userId = new System.Guid(userIdString);
            // List.Contains compares GUIDs by value; an empty userIds list always takes this early
            // return.
            if (!userIds.Contains(userId))
            {
                return loadScheduledTask;
            }
            // A fresh result is used from here on, so errors from the load above are not carried
            // into the value this branch returns.
            var result = new Lanlavik.Data.BusinessResult();
            using (Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>> session = new PV.Common.DalTools.DataAccessSession<PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, result))
            {
                var userResult = Lanlavik.PV.Common.UserDirectory.PVUserDirectoryService.GetFirstAdminUserId(session.Connection, new System.Nullable<int>(Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.DomainId));
                result.Merge(userResult);
                var clientIdResult = Lanlavik.PV.Common.UserDirectory.PVUserDirectoryService.GetClientId(session.Connection, Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.DomainId);
                result.Merge(clientIdResult);
                // The token is rebuilt in the same UserId=...;ClientId=... form as
                // AddMileosScheduledTask, with the current first admin user and client id.
                loadScheduledTask.Value.Token = string.Format(System.Globalization.CultureInfo.InvariantCulture, "UserId={0};ClientId={1}", userResult.Value["UserId"], clientIdResult.Value);
                // The save runs on the session's connection, so it commits together with the two
                // lookups or not at all.
                result.Merge(UpdateMileosScheduledTask(loadScheduledTask.Value, session.Connection));
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

       /// <summary>
       /// Retrieves a queue task with its data necessary for launching the operation
       /// </summary>
        public static Lanlavik.Data.BusinessResult<TaskPVInstance> GetQueueTask(System.Guid queueTaskId)
        {
            // Value stays null when no queue row matches or when the row lacks an instance or task
            // id; no error is added in those cases.
            var businessResult = new Lanlavik.Data.BusinessResult<TaskPVInstance>();
            System.Guid taskPVInstanceId = System.Guid.Empty;
            System.Guid taskPVId = System.Guid.Empty;
            string launchingParameters = string.Empty;
            Lanlavik.Data.Task.QueueTaskStatus queueTaskStatus = Data.Task.QueueTaskStatus.Undefined;
            // RequiresNew gives the lookup its own transaction, apart from any ambient one, and
            // the connection is opened here rather than taken from a caller.
            using(var tr = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            using (var connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                var sql = @"SELECT Id, TaskId, LaunchingParameters, StatusId FROM IP.TaskQueue WHERE Id = @queueId AND DomainId = @DomainId;";

                using (var sqlCmd = connect.CreateSqlCommand(sql))
                {
                    sqlCmd.Parameters.Clear();
                    sqlCmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    sqlCmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@queueId", queueTaskId));
                    // The query filters on the primary key Id and the domain, so at most one row
                    // is expected and only the first is read.
                    var sqlDataReader = sqlCmd.ExecuteReader();
                    if (sqlDataReader.Read())
                    {
                        taskPVInstanceId = Lanlavik.PV.Common.DalTools.SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");
                        taskPVId = Lanlavik.PV.Common.DalTools.SqlQueryService.GetGuidFromDataReader(sqlDataReader, "TaskId");
                        launchingParameters = Lanlavik.PV.Common.DalTools.SqlQueryService.GetStringFromDataReader(sqlDataReader, "LaunchingParameters");
                        // StatusId is read as a string and turned into QueueTaskStatus by
                        // EnumHelper; if no row was read, the status stays Undefined.
                        queueTaskStatus = Lanlavik.Data.EnumHelper.GetValueOfEnum<Data.Task.QueueTaskStatus>(Lanlavik.PV.Common.DalTools.SqlQueryService.GetStringFromDataReader(sqlDataReader, "StatusId"));
                    }
                }
                // The transaction is completed even when no row was found, since nothing was
                // written.
                tr.Complete();
            }

            // The queue row's own Id is used as the TaskPVInstance id, together with its TaskId,
            // to load the instance.
            if (!Lanlavik.GuidHelper.IsNullOrEmpty(taskPVInstanceId) && !Lanlavik.GuidHelper.IsNullOrEmpty(taskPVId))
            {
                // Passing null for the connection leaves the lookup to open its own; it runs after
                // the queue transaction has been disposed.
                var getTaskPVInstance = Lanlavik.PV.Common.Task.TaskPVInstanceDalService.GetTaskPVInstance(taskPVInstanceId, taskPVId, null);
                // The queue id, launching parameters and status from the queue row are copied onto
                // the loaded instance so the caller gets them in one object.
                if (getTaskPVInstance.Value != null)
                {
                    getTaskPVInstance.Value.TaskQueueId = queueTaskId;
                    getTaskPVInstance.Value.TaskPV.LaunchingParameters = launchingParameters;
                    getTaskPVInstance.Value.QueueTaskStatus = queueTaskStatus;
                }
                businessResult.Merge(getTaskPVInstance);
                businessResult.Value = getTaskPVInstance.Value;
            }
            // Holds either the enriched instance with the errors of GetTaskPVInstance, or an empty
            // success when the queue row was not usable.
            return businessResult;
        }

        /// <summary>
        /// Récupération du statut d'une tâche
        /// </summary>
        /// <param name="domainId">L'id du dossier dans lequel se trouve la tâche</param> 
        /// <param name="taskQueueId">Identifiant de la tâche dont on possède la file</param>
        /// <returns>Le statut de la tâche</returns>
        public static Lanlavik.Data.BusinessResult<Lanlavik.Data.Task.QueueTaskStatus> GetQueueTaskStatus(int domainId, System.Guid taskQueueId)
        {
            // Unlike the other readers here, the domain is taken from the domainId argument rather
            // than from the current context.
            var businessResult = new Lanlavik.Data.BusinessResult<Lanlavik.Data.Task.QueueTaskStatus>();
            // RequiresNew keeps this read out of any ambient transaction; it opens and disposes
            // its own connection.
            using (var tr = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            using (var connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                // Id is the queue key and the domain narrows it, so at most one status is read.
                var sql = "SELECT StatusId FROM IP.TaskQueue WHERE Id = @queueId AND DomainId = @domainId;";

                using (var sqlCmd = connect.CreateSqlCommand(sql))
                {
                    sqlCmd.Parameters.Clear();
                    sqlCmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@domainId", domainId));
                    sqlCmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@queueId", taskQueueId));
                    var sqlDataReader = sqlCmd.ExecuteReader();
                    if (sqlDataReader.Read())
                    {
                        businessResult.Value = Lanlavik.Data.EnumHelper.GetValueOfEnum<Lanlavik.Data.Task.QueueTaskStatus>(Lanlavik.PV.Common.DalTools.SqlQueryService.GetStringFromDataReader(sqlDataReader, "StatusId"));
                    }
                    else
                    {
                        // A missing row is reported as InexistantTaskId with the queue id in the
                        // message; Value keeps the default of BusinessResult.
                        businessResult.AddError(Lanlavik.Data.BusinessErrorKindsPV.PlatformAPI.InexistantTaskId, string.Format("TaskQueueId {0} does not exist", taskQueueId));
                    }
                }
                tr.Complete();
            }
            return businessResult;
        }

        /// <summary>
        /// Reads one IP.ScheduledTaskSetting row for the current domain into a
        /// ScheduledTaskSetting. Value stays null when no row matches, which
        /// UpdateUserMileosScheduledTask uses to stop early.
        /// </summary>
        public static Lanlavik.Data.BusinessResult<Lanlavik.Data.Task.ScheduledTaskSetting> LoadScheduledTaskSetting(System.Guid scheduledTaskSettingId, Lanlavik.Data.ConnectBase connect = null)
        {
            var businessResult = new Lanlavik.Data.BusinessResult<Lanlavik.Data.Task.ScheduledTaskSetting>();
            var sql = @"   SELECT DomainId 
                                      ,TaskId 
                                      ,Id 
                                      ,OwnerId 
                                      ,OwnerInfos 
                                      ,LaunchingParameters 
                                      ,LaunchingCommand 
                                      ,Token 
                                      ,BeginDate 
                                      ,NextExecutionDate 
                                      ,IsDisabled 
                                      ,MonthsFrequency 
                                      ,DaysOfWeek 
                                      ,Priority 
                                      ,MinDate 
                                      ,MaxDate 
                                      ,MinutesFrequency 
                                  FROM IP.ScheduledTaskSetting 
                                  WHERE Id = @ScheduledTaskSettingId AND DomainId = @DomainId";

            // The session wraps the caller's connection when one is given; errors raised inside it
            // are recorded in businessResult by the exception handler type.
            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    // The domain id comes from the current context, so a setting of another domain
                    // is never returned even if its id matches.
                    sqlCommand.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@ScheduledTaskSettingId", scheduledTaskSettingId);
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Columns that may be NULL (OwnerId, NextExecutionDate,
                            // MonthsFrequency, DaysOfWeek, MinutesFrequency) are read as nullable
                            // values; the rest are read as required values.
                            businessResult.Value = new Lanlavik.Data.Task.ScheduledTaskSetting()
                            {
                                Id = reader.GetGuidValue("Id"),
                                DomainId = reader.GetValue<int>("DomainId"),
                                TaskId = reader.GetGuidValue("TaskId"),
                                OwnerId = reader.GetNullableValue<System.Guid>("OwnerId"),
                                OwnerInfos = reader.GetStringValue("OwnerInfos"),
                                LaunchingParameters = reader.GetStringValue("LaunchingParameters"),
                                LaunchingCommand = reader.GetStringValue("LaunchingCommand"),
                                Token = reader.GetStringValue("Token"),
                                BeginDate = reader.GetValue<DateTime>("BeginDate"),
                                NextExecutionDate = reader.GetNullableValue<DateTime>("NextExecutionDate"),
                                IsDisabled = reader.GetValue<bool>("IsDisabled"),
                                MonthsFrequency = reader.GetNullableValue<System.Int16>("MonthsFrequency"),
                                DaysOfWeek = reader.GetNullableValue<Lanlavik.Data.Task.DaysOfWeek>("DaysOfWeek"),
                                Priority = reader.GetValue<Lanlavik.Data.Task.TaskPriority>("Priority"),
                                MinDate = reader.GetValue<DateTime>("MinDate"),
                                MaxDate = reader.GetValue<DateTime>("MaxDate"),
                                MinutesFrequency = reader.GetNullableValue<Int16>("MinutesFrequency")
                            };
                        }
                    }
                }

                // Complete is called on success even though the query only reads, so the session
                // ends in the same way as a write.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Retrieves the task PV kind linked to a queue task
        /// </summary>
        /// <param name="queueTaskId">Queue task identifier</param>
        /// <param name="connect">Connection</param>
        /// <returns>The task PV kind if the queue task has been found, null otherwise</returns>
        internal static Lanlavik.Data.BusinessResult<Lanlavik.PV.Common.TaskPVKind> GetQueueTaskPVKind(System.Guid queueTaskId, Lanlavik.Data.ConnectBase connect = null)
        {
            // Joins the queue row to its PV task definition to learn the task kind; Value keeps
            // its default when no row matches.
            var businessResult = new Lanlavik.Data.BusinessResult<Lanlavik.PV.Common.TaskPVKind>();

            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                var sql = @"
SELECT T.TaskPVKindCode
FROM IP.TaskQueue TQ
INNER JOIN PV.TaskPV T ON T.Id = TQ.TaskId
WHERE TQ.Id = @queueId AND TQ.DomainId = @DomainId";

                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@queueId", queueTaskId);
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // TaskPVKindCode is stored as a string code and mapped to TaskPVKind
                            // by EnumHelperPV.
                            businessResult.Value = Lanlavik.PV.Common.EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.TaskPVKind>(reader.GetStringValue("TaskPVKindCode"));
                        }
                    }
                }
                // Complete is called here without checking businessResult, unlike most methods in
                // this class.
                session.Complete();
            }

            return businessResult;
        }

        /// <summary>
        /// Reads one task definition visible to the current domain, either its own rows or the
        /// shared Lanlavik domain's rows, then overlays the dossier-level settings.
        /// </summary>
        public static Lanlavik.Data.BusinessResult<TaskPV> GetTaskPV(System.Guid taskPVId, Lanlavik.Data.ConnectBase connect = null)
        {
            // Validates the identifier before any connection or session is opened.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(taskPVId, "taskPVId");

            var sql = string.Empty;
            var businessResult = new Lanlavik.Data.BusinessResult<TaskPV>();

            // This reader and the two list readers use SqlDataExceptionHandlerTask instead of the
            // generic SqlDataExceptionHandler, so their SQL errors are analysed by that
            // task-specific handler.
            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerTask>(connect, businessResult))
            {
                sql = @" SELECT PV.TaskPV.Id as Id,
                                            PV.TaskPV.NameResourceId," + Lanlavik.PV.Common.DalTools.SqlQueryService.GetResourceStringFromTarget("PV.TaskPV.NameResourceId", "Name") + @",
                                                      PV.TaskPV.TaskPVKindCode as TaskPVKindCode,
                                                      PV.TaskPV.TaskPVOrder as TaskPVOrder
                                                FROM PV.TaskPV
                                                WHERE PV.TaskPV.Id = @TaskPVId
                                                AND (PV.TaskPV.DomainId = @DomainId
                                                OR PV.TaskPV.DomainId = @LanlavikDomainId);";


                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    sqlCommand.SetParam("@TaskPVId", taskPVId);

                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        // If both the domain and the Lanlavik domain hold a row for this id, the
                        // last row read wins. The query has no ORDER BY, so which one wins is not
                        // fixed.
                        while (reader.Read())
                        {
                            businessResult.Value = new TaskPV();
                            businessResult.Value.Id = reader.GetGuidValue("Id");
                            businessResult.Value.Name = reader.GetStringValue("NameResourceId");
                            businessResult.Value.Kind = Lanlavik.PV.Common.EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.TaskPVKind>(reader.GetStringValue("TaskPVKindCode"));
                            businessResult.Value.Order = reader.GetValue<int>("TaskPVOrder");
                        }
                    }
                }

                // The settings overlay runs only when a definition was found; a missing task
                // returns success with a null Value.
                if (businessResult.Value != null && businessResult.IsSuccess)
                {
                    // Dossier-level settings are read on the same connection and replace Value
                    // with the object GetTaskPVSetting returns, so the caller gets that object
                    // rather than the bare definition built above.
                    var getTaskPVSetting = TaskPVSettingDalService.GetTaskPVSetting(Lanlavik.PV.Common.Settings.PVContextLevel.Dossier, businessResult.Value, session.Connection);
                    businessResult.Merge(getTaskPVSetting);
                    businessResult.Value = getTaskPVSetting.Value;
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Lists the task definitions of the current domain and of the Lanlavik domain in
        /// TaskPVOrder order. The settings are then merged over them.
        /// </summary>
        public static Lanlavik.Data.BusinessResult<List<TaskPV>> GetTasksPVs(Lanlavik.Data.ConnectBase connect)
        {
           
            // The definitions are collected into taskPVs and then handed to GetTaskPVSettings,
            // which supplies the final Value.
            string sql;
            var taskPVs = new List<TaskPV>();
            var businessResult = new Lanlavik.Data.BusinessResult<List<TaskPV>>();
            
            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerTask>(connect, businessResult))
            {
                sql = @" SELECT PV.TaskPV.Id as Id,
                                            PV.TaskPV.NameResourceId," + Lanlavik.PV.Common.DalTools.SqlQueryService.GetResourceStringFromTarget("PV.TaskPV.NameResourceId", "Name") + @",
                                                      PV.TaskPV.TaskPVKindCode as TaskPVKindCode,
                                                      PV.TaskPV.TaskPVOrder as TaskPVOrder
                                                FROM PV.TaskPV
                                                WHERE PV.TaskPV.DomainId = @DomainId
                                                OR PV.TaskPV.DomainId = @LanlavikDomainId
                                                ORDER BY PV.TaskPV.TaskPVOrder ASC;";
                
                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        // If the session already failed, no row is read and the settings step
                        // below is skipped as well.
                        if (businessResult.IsSuccess)
                        {
                            // Rows arrive in TaskPVOrder order, so when the current domain and the
                            // shared domain both hold a definition with the same Id, the first one
                            // read is kept and later ones are dropped. Two rows with equal
                            // TaskPVOrder have no fixed order between them.
                            List<Guid> addedTaskGuids = new List<Guid>();
                            while (reader.Read())
                            {
                                var taskPV = new TaskPV();
                                taskPV.Id = reader.GetGuidValue("Id");
                                taskPV.Name = reader.GetStringValue("Name");
                                taskPV.Kind = Lanlavik.PV.Common.EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.TaskPVKind>(reader.GetStringValue("TaskPVKindCode"));
                                taskPV.Order = reader.GetValue<int>("TaskPVOrder");
                                if (!addedTaskGuids.Contains(taskPV.Id))
                                {
                                    addedTaskGuids.Add(taskPV.Id);
                                    taskPVs.Add(taskPV);
                                }
                            }
                        }
                    }
                }

                // Dossier-level settings are applied to the whole list on the same connection, and
                // their returned list becomes Value.
                if (businessResult.IsSuccess)
                {
                    var getTaskPVSetting = TaskPVSettingDalService.GetTaskPVSettings(Lanlavik.PV.Common.Settings.PVContextLevel.Dossier, taskPVs, session.Connection);
                    businessResult.Merge(getTaskPVSetting);
                    businessResult.Value = getTaskPVSetting.Value;
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Loads all definitions with their settings through GetTasksPVs on a new connection, then
        /// keeps only those whose ExecutionMode is in executionModes and whose IsAvailable equals
        /// 1.
        /// </summary>
        public static Lanlavik.Data.BusinessResult<List<TaskPV>> GetTasksPVByExecutionMode(List<Lanlavik.PV.Common.TaskPVExecutionMode> executionModes)
        {
            var businessResult = new Lanlavik.Data.BusinessResult<List<TaskPV>>();

            // Passing null lets GetTasksPVs open its own connection and session.
            var taskPVsResult = GetTasksPVs(null);
            businessResult.Merge(taskPVsResult);

            if (businessResult.IsSuccess)
            {
                // The filtered list is sorted again by Order. An empty executionModes list yields
                // an empty list, not an error.
                businessResult.Value = taskPVsResult.Value.Where(item => executionModes.Contains(item.ExecutionMode) && item.IsAvailable == 1).OrderBy(item => item.Order).ToList();
            }

            return businessResult;
        }

        /// <summary>
        /// Récupération des tâches disponibles
        /// </summary>
        public static Lanlavik.Data.BusinessResult<List<System.Guid>> GetAvailableTasksPV(Lanlavik.Data.ConnectBase connect)
        {
            var sql = string.Empty;
            System.Collections.Generic.List<System.Guid> tasks = null;
            var businessResult = new Lanlavik.Data.BusinessResult<List<System.Guid>>();
            // RequiresNew gives this read its own transaction, separate from any ambient
            // transaction of the caller.
            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, System.Transactions.TransactionScopeOption.RequiresNew, businessResult))
            {
                // The current third is read on the session's connection and drives the first UNION
                // branch through @ThirdId.
                var thirdId = Lanlavik.PV.Common.PVContextService.GetCurrentThird(session.Connection, businessResult);
                // Returning from inside the using disposes the session without Complete; Value
                // stays unset.
                if (!businessResult.IsSuccess)
                {
                    return businessResult;
                }
                // The first branch takes availability set for the current third, the second takes
                // domain-wide rows with ThirdId NULL, and the third takes Lanlavik-domain defaults
                // only for tasks that have no setting row in the current domain. UNION already
                // removes duplicate ids.
                sql = @"SELECT PV.TaskPV.Id as Id
FROM PV.TaskPV
INNER JOIN PV.TaskPVSetting ON PV.TaskPVSetting.TaskPVId = PV.TaskPV.Id
WHERE PV.TaskPVSetting.IsAvailable = 1
AND PV.TaskPVSetting.DomainId = @DomainId
AND PV.TaskPVSetting.ThirdId = @ThirdId
AND (PV.TaskPV.DomainId = @DomainId
OR PV.TaskPV.DomainId = @LanlavikDomainId)

UNION

SELECT PV.TaskPV.Id as Id
FROM PV.TaskPV
INNER JOIN PV.TaskPVSetting ON PV.TaskPVSetting.TaskPVId = PV.TaskPV.Id
WHERE PV.TaskPVSetting.IsAvailable = 1
AND PV.TaskPVSetting.DomainId = @DomainId
AND PV.TaskPVSetting.ThirdId IS NULL
AND (PV.TaskPV.DomainId = @DomainId
OR PV.TaskPV.DomainId = @LanlavikDomainId)

UNION

SELECT PV.TaskPV.Id as Id
FROM PV.TaskPV
INNER JOIN PV.TaskPVSetting ON PV.TaskPVSetting.TaskPVId = PV.TaskPV.Id
WHERE PV.TaskPVSetting.IsAvailable = 1
AND PV.TaskPVSetting.DomainId = @LanlavikDomainId
AND PV.TaskPV.Id NOT IN (SELECT PV.TaskPV.Id
FROM PV.TaskPV
INNER JOIN PV.TaskPVSetting ON PV.TaskPVSetting.TaskPVId = PV.TaskPV.Id
WHERE PV.TaskPVSetting.DomainId = @DomainId
AND (PV.TaskPV.DomainId = @DomainId
OR PV.TaskPV.DomainId = @LanlavikDomainId))
AND (PV.TaskPV.DomainId = @DomainId
OR PV.TaskPV.DomainId = @LanlavikDomainId);";

                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    // The three parameters are added in a different order from their use in the
                    // SQL, which is fine because SQL parameters bind by name.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        // tasks is created only once the reader opened, so a failure before that
                        // leaves it null; Value is assigned only when there are no violations.
                        tasks = new System.Collections.Generic.List<System.Guid>();

                        while (reader.Read())
                        {
                            var id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            // UNION has already removed duplicates, so this check only guards the
                            // list against repeats.
                            if (!tasks.Contains(id))
                            {
                                tasks.Add(id);
                            }
                        }
                    }
                }
                // HasViolations decides here, where most other methods test IsSuccess; the id list
                // becomes Value only together with Complete.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                    businessResult.Value = tasks;
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Retrieves the last task PV logs for a task PV
        /// </summary>
        /// <param name="taskPVId">Task PV identifier</param>
        /// <param name="taskPVLogNb">Task PV log number</param>
        /// <param name="connect">Connection</param>
        /// <returns>The task PV logs ordered by date</returns>
        internal static Lanlavik.Data.BusinessResult<List<Lanlavik.PV.Common.Import.TaskPVLog>> LoadTaskPVLogs(System.Guid taskPVId, int taskPVLogNb, Lanlavik.Progiciel.Data.Connect connect = null)
        {
            // Returns at most taskPVLogNb logs of one task for the current domain, newest chosen
            // first and then handed back oldest first.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(taskPVId, "taskPVId");

            var businessResult = new Lanlavik.Data.BusinessResult<List<Lanlavik.PV.Common.Import.TaskPVLog>>();
            Lanlavik.PV.Common.Import.TaskPVLog taskPVLog;
            System.Collections.Generic.List<Lanlavik.PV.Common.Import.TaskPVLog> records = null;
            // The LEFT JOIN gives one row per business log line, each with HasError 1, and
            // DISTINCT folds these repeats into one row per log. TOP then keeps the newest N by
            // DateLog. For example, with logs on days 1 to 5 and N = 3, days 5, 4 and 3 are kept.
            var sql = @"SELECT DISTINCT TOP (@taskPVLogNb) PV.TaskPVLog.Id,
                                                PV.TaskPVLog.DateLog  
                                                ,PV.TaskPVLog.TaskPVInstanceId 
                                                 ,CASE  WHEN  TaskPVBusinessLog.Id IS NULL THEN 0 ELSE 1 END as HasError                                                                                  
                                    FROM PV.TaskPVLog 
                                        INNER JOIN PV.TaskPVInstance ON PV.TaskPVInstance.Id= PV.TaskPVLog.TaskPVInstanceId AND PV.TaskPVLog.DomainId = PV.TaskPVInstance.DomainId
                                        LEFT OUTER JOIN PV.TaskPVBusinessLog ON PV.TaskPVLog.Id = PV.TaskPVBusinessLog.TaskPVLogId   AND PV.TaskPVLog.DomainId = PV.TaskPVBusinessLog.DomainId 
                                    WHERE PV.TaskPVLog.DomainId = @DomainId  AND PV.TaskPVInstance.TaskPVId = @taskPVId ORDER BY PV.TaskPVLog.DateLog DESC;";

            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.ClearParams();
                    sqlCommand.SetParam("@taskPVId", taskPVId);
                    // The row limit is a parameter, so TOP takes its value from @taskPVLogNb at
                    // run time.
                    sqlCommand.SetParam("@taskPVLogNb", taskPVLogNb);
                    sqlCommand.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                    using (var results = sqlCommand.ExecuteReader())
                    {
                        records = new List<Import.TaskPVLog>();

                        while (results.Read())
                        {
                            taskPVLog = new Lanlavik.PV.Common.Import.TaskPVLog();
                            taskPVLog.Id = results.GetGuidValue("Id");
                            // HasError is derived from the join, not from the stored
                            // TaskPVLog.HasError column: 1 means at least one business log row is
                            // attached.
                            taskPVLog.HasError = results.GetValue<int>("HasError") != 0;
                            taskPVLog.DateLog = results.GetValue<DateTime>("DateLog");

                            records.Add(taskPVLog);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                    // The kept logs are reordered ascending by DateLog; in the example above the
                    // caller receives days 3, 4, 5.
                    businessResult.Value = new List<Import.TaskPVLog>(records.OrderBy(item => item.DateLog));
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Retrieves the task identifier of the last execution
        /// for a task kind and current third
        /// </summary>
        public static Lanlavik.Data.BusinessResult<System.Guid> GetLastExecuteTaskId(Lanlavik.PV.Common.TaskPVKind taskPVKind)
        {
            // Finds the TaskId of the task definition of the given kind whose log for the current
            // third is the most recent in the current domain.
            var result = new Lanlavik.Data.BusinessResult<System.Guid>();

            var businessResult = new Lanlavik.Data.BusinessResult();
            // The third lookup reports into its own result, which is merged so that a failure
            // there stops the session from completing.
            System.Guid thirdId = Lanlavik.PV.Common.PVContextService.GetCurrentThird(null, businessResult);
            result.Merge(businessResult);

            // A null connection lets the session open its own.
            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(null, result))
            {
                // Logs are joined through their instance to the definition and sorted newest
                // first, so the first row read is the latest run for that kind and third.
                var sql = @"SELECT PV.TaskPV.TaskId
                                    FROM PV.TaskPV
                                        INNER JOIN PV.TaskPVInstance ON (PV.TaskPVInstance.TaskPVId = PV.TaskPV.Id 
                                                AND PV.TaskPVInstance.DomainId = @DomainId)
                                        INNER JOIN PV.TaskPVLog ON (PV.TaskPVInstance.Id = PV.TaskPVLog.TaskPVInstanceId
                                                AND PV.TaskPVInstance.DomainId = @DomainId)
                                        WHERE PV.TaskPV.TaskPVKindCode = @TaskPVKindCode
                                        AND PV.TaskPVLog.DomainId = @DomainId
                                        AND PV.TaskPVLog.ThirdId = @ThirdId
                                        Order by PV.TaskPVLog.DateLog DESC;";

                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@TaskPVKindCode", Lanlavik.PV.Common.EnumHelperPV.StringValueOf(taskPVKind)));
                    sqlCommand.SetParam("@ThirdId", thirdId);
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Only the first row is read; with no log at all Value keeps the
                            // default of BusinessResult.
                            result.Value = reader.GetGuidValue("TaskId");
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieves the task identifier for a task kind
        /// </summary>
        public static Lanlavik.Data.BusinessResult<System.Guid> GetTaskId(Lanlavik.PV.Common.TaskPVKind taskPVKind, bool needUserData, Lanlavik.Data.ConnectBase connect)
        {
            // Reads the TaskId of the definition of a given kind, either in the current domain or
            // in the shared domain according to needUserData.
            var sql = string.Empty;
            var result = new Lanlavik.Data.BusinessResult<System.Guid>();

            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerTask>(connect, result))
            {
                // The kind code and the domain select the definition; only the first matching row
                // is read below.
                sql = @" SELECT PV.TaskPV.TaskId
                                            FROM PV.TaskPV 
                                            WHERE PV.TaskPV.DomainId = @DomainId
                                            AND PV.TaskPV.TaskPVKindCode = @TaskPVKindCode;";

                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.Parameters.Clear();
                    // needUserData chooses which domain's definition is read: the current domain,
                    // or the shared Lanlavik domain bound under the same @DomainId name.
                    if (needUserData)
                    {
                        sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    }
                    else
                    {
                        sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                    }
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@TaskPVKindCode", Lanlavik.PV.Common.EnumHelperPV.StringValueOf(taskPVKind)));

                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        // When nothing matches, Value keeps the default of BusinessResult and no
                        // error is added.
                        if (reader.Read())
                        {
                            var taskId = reader.GetGuidValue("TaskId");
                            result.Value = taskId;
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Collects the ids of queue entries in the current domain whose task definition has the
        /// given kind and whose status is Undefined, Waiting or Running. A non-empty userCode
        /// narrows this to entries whose treatment report has that user code.
        /// </summary>
        public static Lanlavik.Data.BusinessResult<System.Collections.Generic.HashSet<System.Guid>> GetActiveTaskQueueIds(Lanlavik.PV.Common.TaskPVKind taskPVKind, string userCode, Lanlavik.Data.ConnectBase connect = null)
        {
            var result = new Lanlavik.Data.BusinessResult<System.Collections.Generic.HashSet<System.Guid>>();
            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, result))
            {
                // The user code filter is added to the SQL text only when userCode is given; the
                // value itself is still passed as a parameter below. Null and empty both leave it
                // out.
                var sql = string.Format(System.Globalization.CultureInfo.InvariantCulture, @"
SELECT TQ.Id AS TaskQueueId
FROM IP.TaskQueue TQ
INNER JOIN PV.TaskPV TPV ON TPV.TaskId = TQ.TaskId AND TPV.DomainId = TQ.DomainId
INNER JOIN IP.TreatmentReport TR ON TR.Id = TQ.TreatmentReportId AND TR.DomainId = TQ.DomainId
WHERE TQ.DomainId = @DomainId
    AND TPV.TaskPVKindCode = @TaskPVKindCode
    AND TQ.StatusId IN (@StatusUndefined, @StatusWaiting, @StatusRunning)
    {0}
;", string.IsNullOrEmpty(userCode) ? string.Empty : @" AND TR.UserCode = @UserCode ");

                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@TaskPVKindCode", Lanlavik.PV.Common.EnumHelperPV.StringValueOf(taskPVKind)));
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@StatusUndefined", Lanlavik.PV.Common.EnumHelperPV.StringValueOf(Lanlavik.Data.Task.QueueTaskStatus.Undefined)));
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@StatusWaiting", Lanlavik.PV.Common.EnumHelperPV.StringValueOf(Lanlavik.Data.Task.QueueTaskStatus.Waiting)));
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@StatusRunning", Lanlavik.PV.Common.EnumHelperPV.StringValueOf(Lanlavik.Data.Task.QueueTaskStatus.Running)));
                    sqlCommand.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());

                    // @UserCode is added only when the filter text was added, so the parameter
                    // list always matches the SQL.
                    if (!string.IsNullOrEmpty(userCode))
                    {
                        sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@UserCode", userCode));
                    }

                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        // The set is created before reading, so no matches give an empty set
                        // rather than null; duplicate ids are ignored by the HashSet.
                        result.Value = new HashSet<Guid>();
                        while (reader.Read())
                        {
                            result.Value.Add(reader.GetGuidValue("TaskQueueId"));
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Ajout des tâches PV principales (les tâches pères)
        /// </summary>
        /// <param name="taskPVs">Collection de tâches</param>
        public static Lanlavik.Data.BusinessResult AddTaskPVs(TaskPVCollection taskPVs, Lanlavik.Data.ConnectBase connect)
        {
            // Each non-null item is first registered in the task manager through
            // TaskManagerHelper.AddTask, then inserted into PV.TaskPV and PV.TaskPVSetting in its
            // own session, so earlier items stay committed if a later one fails.
            PV.Common.ParameterHelper.CheckNullParameter(taskPVs, "taskPVs");

            var sql = string.Empty;
            var businessResult = new Lanlavik.Data.BusinessResult();

            // businessResult is shared by all items; the PV rows of an item are inserted only
            // while it is still a success.
            foreach (var item in taskPVs)
            {
                // Null entries in the collection are skipped without an error.
                if (item != null)
                {
                    var taskDescription = new Lanlavik.Data.Task.TaskDescription();
                    taskDescription.Id = item.Id;
                    // Import and Export kinds get a fixed task type id; other kinds leave
                    // TaskTypeId at the default of TaskDescription.
                    if (item.Kind == Lanlavik.PV.Common.TaskPVKind.Import || item.Kind == Lanlavik.PV.Common.TaskPVKind.Export)
                    {
                        taskDescription.TaskTypeId = new System.Guid("4F0069CD-5E59-44C2-8135-EDE72EA8B8E3");
                    }
                    // Tasks created from the Lanlavik domain are registered with DomainId 0 in the
                    // task manager, while the PV rows below still store the actual current domain
                    // id.
                    if (Lanlavik.PV.Common.DalTools.SqlQueryService.GetLanlavikDomainId() == SqlQueryService.GetCurrentDomainId())
                    {
                        taskDescription.DomainId = 0;
                    }
                    else
                    {
                        taskDescription.DomainId = SqlQueryService.GetCurrentDomainId();
                    }
                    // A new group id is drawn for each task, so no two items share a TaskGroupId.
                    taskDescription.TaskGroupId = System.Guid.NewGuid();
                    // The task manager record uses item.Id as its id; the inserts below store the
                    // same value as both Id and TaskId of PV.TaskPV.
                    var taskResult = Lanlavik.Progiciel.Task.TaskManagerHelper.AddTask(taskDescription);
                    businessResult.Merge(taskResult);
                    if (businessResult.IsSuccess)
                    {
                        // The session is opened per item, so each item's two inserts commit
                        // together or are rolled back together.
                        using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<TaskPVCollection>>(connect, businessResult))
                        {
                            // One command inserts the definition and its domain-wide setting row:
                            // ThirdId is NULL, which is the row the second UNION branch of
                            // GetAvailableTasksPV reads.
                            sql = @"INSERT INTO PV.TaskPV
                                    (PV.TaskPV.Id,
                                    PV.TaskPV.TaskId,
                                    PV.TaskPV.Name,
                                    PV.TaskPV.DomainId,
                                    PV.TaskPV.TaskPVKindCode,
                                    PV.TaskPV.TaskPVOrder,
                                    PV.TaskPV.IsSchedulable)
                                VALUES
                                    (@TaskPVId,
                                    @TaskPVId,
                                    @Name,
                                    @DomainId,
                                    @TaskPVKindCode,
                                    @TaskPVOrder,
                                    @IsSchedulable);


                                INSERT INTO PV.TaskPVSetting 
                                    (Id, 
                                    TaskPVId, 
                                    ThirdId,
                                    TaskPVExecutionModeCode, 
                                    IsAvailable, 
                                    DomainId)
                                VALUES 
                                    (newId(),
                                    @TaskPVId,
                                    NULL,
                                    @TaskPVExecutionModeCode,
                                    @IsAvailable,
                                    @DomainId);";

                            using (var sqlCommand = session.CreateSqlCommand(sql))
                            {
                                sqlCommand.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                                sqlCommand.SetParam("@TaskPVId", item.Id);
                                sqlCommand.SetParam("@Name", item.Name);
                                sqlCommand.SetParam("@TaskPVKindCode", Lanlavik.PV.Common.EnumHelperPV.StringValueOf(item.Kind));
                                sqlCommand.SetParam("@TaskPVOrder", item.Order);
                                // IsAvailable is written as an int, matching the IsAvailable = 1
                                // tests in the availability queries.
                                sqlCommand.SetParam("@IsAvailable", (int)item.IsAvailable);
                                sqlCommand.SetParam("@TaskPVExecutionModeCode", Lanlavik.PV.Common.EnumHelperPV.StringValueOf(item.ExecutionMode));
                                sqlCommand.SetParam("@IsSchedulable", item.IsSchedulable);
                                sqlCommand.ExecuteNonQuery();
                            }
                            // Complete is skipped when the insert failed, which rolls back both
                            // rows of this item while the task manager record from AddTask stays.
                            if (businessResult.IsSuccess)
                            {
                                session.Complete();
                            }
                        }
                    }

                }
            }

            return businessResult;
        }

        /// <summary>
        /// Suppression de tâches principales
        /// </summary>
        /// <param name="taskPVIds">Liste des identifiants des tâches à supprimer</param>
        public static Lanlavik.Data.BusinessResult DeleteTaskPVs(List<Guid> taskPVIds, Lanlavik.Data.ConnectBase connect)
        {
            // An empty list returns success without opening a session.
            PV.Common.ParameterHelper.CheckNullParameter(taskPVIds, "taskPVIds");

            var sql = string.Empty;
            var businessResult = new Lanlavik.Data.BusinessResult();

            // All listed tasks are removed in one command and one session, so either all deletes
            // commit or none do.
            if (taskPVIds.Any())
            {
                using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<TaskPVCollection>>(connect, businessResult))
                {
                    // Rows are deleted from the leaves upward: the three log detail tables, then
                    // TaskPVLog, TaskPVInstance, TaskPVSetting, TaskPV and IP.TaskDomain, so no
                    // row is removed while rows that point to it remain. Only rows of the current
                    // domain are touched until the final statement.
                    sql = @" DELETE PV.TaskPVBusinessLog FROM PV.TaskPVBusinessLog
                                                INNER JOIN PV.TaskPVLog ON PV.TaskPVLog.Id = PV.TaskPVBusinessLog.TaskPVLogId
                                                INNER JOIN PV.TaskPVInstance ON PV.TaskPVLog.TaskPVInstanceId = PV.TaskPVInstance.Id
                                                INNER JOIN @taskPVIds taskPVIds ON taskPVIds.Id = PV.TaskPVInstance.TaskPVId
                                                AND PV.TaskPVBusinessLog.DomainId = @DomainId;

                                            DELETE PV.TaskPVTechnicalLog FROM PV.TaskPVTechnicalLog
                                                INNER JOIN PV.TaskPVLog ON PV.TaskPVLog.Id = PV.TaskPVTechnicalLog.TaskPVLogId
                                                INNER JOIN PV.TaskPVInstance ON PV.TaskPVLog.TaskPVInstanceId = PV.TaskPVInstance.Id
                                                INNER JOIN @taskPVIds taskPVIds ON taskPVIds.Id = PV.TaskPVInstance.TaskPVId
                                                AND PV.TaskPVTechnicalLog.DomainId = @DomainId;

                                            DELETE PV.TaskPVBusinessSyntheticLog FROM PV.TaskPVBusinessSyntheticLog
                                                INNER JOIN PV.TaskPVLog ON PV.TaskPVLog.Id = PV.TaskPVBusinessSyntheticLog.TaskPVLogId
                                                INNER JOIN PV.TaskPVInstance ON PV.TaskPVLog.TaskPVInstanceId = PV.TaskPVInstance.Id
                                                INNER JOIN @taskPVIds taskPVIds ON taskPVIds.Id = PV.TaskPVInstance.TaskPVId
                                                AND PV.TaskPVBusinessSyntheticLog.DomainId = @DomainId;

                                            DELETE PV.TaskPVLog FROM PV.TaskPVLog
                                                INNER JOIN PV.TaskPVInstance ON PV.TaskPVLog.TaskPVInstanceId = PV.TaskPVInstance.Id
                                                INNER JOIN @taskPVIds taskPVIds ON taskPVIds.Id = PV.TaskPVInstance.TaskPVId
                                                AND PV.TaskPVLog.DomainId = @DomainId;

                                            DELETE PV.TaskPVInstance FROM PV.TaskPVInstance
                                                INNER JOIN @taskPVIds taskPVIds ON taskPVIds.Id = PV.TaskPVInstance.TaskPVId
                                                AND PV.TaskPVInstance.DomainId = @DomainId;

                                            DELETE PV.TaskPVSetting FROM PV.TaskPVSetting
                                                INNER JOIN @taskPVIds taskPVIds ON taskPVIds.Id = PV.TaskPVSetting.TaskPVId
                                                AND PV.TaskPVSetting.DomainId = @DomainId;

                                            DELETE PV.TaskPV FROM PV.TaskPV 
                                                INNER JOIN @taskPVIds taskPVIds ON taskPVIds.Id = PV.TaskPV.Id
                                                AND PV.TaskPV.DomainId = @DomainId;

                                            DELETE IP.TaskDomain FROM IP.TaskDomain
                                                INNER JOIN @taskPVIds taskPVIds ON taskPVIds.Id = IP.TaskDomain.TaskId
                                                AND IP.TaskDomain.DomainId = @DomainId;

                                            IF (@@ROWCOUNT > 0)
                                                DELETE IP.Task FROM IP.Task 
                                                INNER JOIN @taskPVIds taskPVIds ON taskPVIds.Id = IP.Task.Id;";

                    using (var sqlCommand = session.CreateSqlCommand(sql))
                    {
                        sqlCommand.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                        // The ids are sent as one table-valued parameter that the SQL joins as
                        // @taskPVIds.
                        sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@taskPVIds", taskPVIds));
                        sqlCommand.ExecuteNonQuery();
                    }
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Indicates if a TaskPVInstance has an error
        /// </summary>
        public static bool HasTaskPVError(System.Guid taskPVInstanceId, Lanlavik.Data.ConnectBase connect = null)
        {
            // Starts at true; it is set from the query result once the scalar comes back.
            var result = true;

            var businessResult = new Lanlavik.Data.BusinessResult();
            // MAX over no matching rows yields NULL, so a date comes back only when the instance
            // has at least one log with a business log line attached.
            var sql = @"SELECT MAX(PV.TaskPVLog.DateLog) As MaxDate                          
                                FROM PV.TaskPVLog     
                                INNER JOIN PV.TaskPVBusinessLog ON PV.TaskPVLog.Id = PV.TaskPVBusinessLog.TaskPVLogId  
                            WHERE PV.TaskPVLog.DomainId = @DomainId 
                            AND PV.TaskPVLog.TaskPVInstanceId = @taskPVInstanceId";

            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.ClearParams();
                    sqlCommand.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@taskPVInstanceId", taskPVInstanceId);
                    // CommandResultAsDateTime is compared with null below, so it is null when the
                    // query yields NULL.
                    var date = sqlCommand.ExecuteScalar().CommandResultAsDateTime;
                    // For example, an instance whose logs have no business log rows gives a NULL
                    // maximum and so false.
                    result = date != null;
                }
            }

            return result;
        }

        /// <summary>
        /// Tells whether the given maintenance planning is linked, through a scheduled task
        /// setting, to the given queue entry. The query has no domain filter.
        /// </summary>
        public static bool HasTaskActiveMaintenance(System.Guid maintenanceId, System.Guid taskQueueId, Lanlavik.Data.ConnectBase connect = null)
        {
            // Starts at true; it is set from the query result once the scalar comes back.
            var result = true;

            var businessResult = new Lanlavik.Data.BusinessResult();
            // The chain goes from the maintenance planning to ScheduledTaskMaintenance and then to
            // the queue entry's scheduled task setting; any one missing link gives no row.
            var sql = @"SELECT MP.Id
                                FROM IW.MaintenancePlanning MP
                                INNER JOIN IP.ScheduledTaskMaintenance STM ON MP.Id = STM.MaintenancePlanningId
                                INNER JOIN IP.TaskQueueScheduledTaskSetting TQSTS ON STM.ScheduledTaskSettingId = TQSTS.ScheduledTaskSettingId
                            WHERE TQSTS.TaskQueueId = @taskQueueId 
                            AND MP.Id = @maintenanceId";

            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.ClearParams();
                    sqlCommand.SetParam("@maintenanceId", maintenanceId);
                    sqlCommand.SetParam("@taskQueueId", taskQueueId);
                    // result below is true only when the scalar yields an id.
                    var id = sqlCommand.ExecuteScalar().CommandResultAsGuid;
                    result = id != null;
                }
            }

            return result;
        }

        /// <summary>
        /// Ajout d'un log dans la table PV.TaskPVLog
        /// </summary>
        /// <param name="taskPVInstanceId">Id TaskPVInstance</param>
        /// <param name="taskPVLogId">Id Log</param>
        /// <param name="dateLog">Date du log</param>
        public static void AddTaskPVLog(System.Guid taskPVInstanceId, System.Guid taskPVLogId, DateTime dateLog, out Lanlavik.Data.BusinessResult businessResult)
        {
            // Writes one TaskPVLog row with HasError 0 for the current domain and third. It uses
            // its own RequiresNew transaction and connection, so the row commits even if the
            // caller's transaction rolls back.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(taskPVInstanceId, "taskPVInstanceId");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(taskPVLogId, "taskPVLogId");

            var sql = string.Empty;
            businessResult = new Lanlavik.Data.BusinessResult();
            // The scope comes from TransactionScopeHelper with RequiresNew, so it does not join an
            // ambient transaction.
            using (System.Transactions.TransactionScope tr = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (var connection = new Lanlavik.Progiciel.Data.Connect())
                {
                    connection.Open();
                    // HasError is written as the constant 0.
                    sql = " INSERT INTO PV.TaskPVLog\r\n" +
                          "                                            (Id, TaskPVInstanceId, ThirdId, DomainId, DateLog, HasError)\r\n" +
                          "                                            VALUES\r\n" +
                          "                                            (@TaskPVLogId, @TaskPVInstanceId, @ThirdId ,@DomainId, @DateLog, 0);";

                    // The current third is read on this method's own connection, inside the new
                    // transaction.
                    var third = PVContextService.GetCurrentThird(connection, businessResult);
                    // If the third lookup recorded a violation, the insert is skipped and the
                    // transaction is left incomplete.
                    if (!businessResult.HasViolations())
                    {
                        try
                        {
                            using (var command = connection.CreateSqlCommand(sql))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@TaskPVLogId", taskPVLogId));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstanceId));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDateParameter("@DateLog", dateLog));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@ThirdId", third));

                                command.ExecuteNonQuery();
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException exc)
                        {
                            var handler = new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>();
                            handler.Analyze(exc, businessResult);
                        }
                    }

                    // Only a run without violations completes the scope; otherwise disposal rolls
                    // the insert back.
                    if (!businessResult.HasViolations())
                    {
                        tr.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Ajout de logs techniques dans la table PV.TaskPVTechnicalLog
        /// </summary>
        /// <param name="technicalInfos">Logs techniques</param>
        public static void AddTaskPVTechnicalLogging(List<TaskPVTechnicalLogging> technicalInfos, out Lanlavik.Data.BusinessResult businessResult)
        {
            // Inserts every technical log row in one RequiresNew transaction on a new connection;
            // the first SQL error ends the loop, because the catch is outside it, and the scope is
            // then left incomplete.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(technicalInfos, "technicalInfos");
            var sql = string.Empty;
            businessResult = new Lanlavik.Data.BusinessResult();

            // Not completing this scope after an error rolls back all rows already inserted in the
            // loop.
            using (System.Transactions.TransactionScope tr = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (var connection = new Lanlavik.Progiciel.Data.Connect())
                {
                    connection.Open();
                    sql = " INSERT INTO PV.TaskPVTechnicalLog\r\n" +
                          "                                                ( Id, DomainId, TaskPVTechnicalLogStateId, TaskPVLogId, TaskPVTechnicalLogKindId,\r\n" +
                          "                                                    DateLog, Volume, TechnicalError)\r\n" +
                          "                                               VALUES\r\n" +
                          "                                                (@Id, @DomainId, @TaskPVTechnicalLogStateId, @TaskPVLogId, @TaskPVTechnicalLogKindId,\r\n" +
                          "                                                    @DateLog, @Volume, @TechnicalError);";

                    try
                    {
                        // An empty list inserts nothing and the scope still completes.
                        if (technicalInfos.Count > 0)
                        {
                            foreach (var technicalInfo in technicalInfos)
                            {
                                // Error text longer than 200 characters is cut to its first 200; a
                                // 350-character message keeps characters 0 to 199. This change is
                                // made on the caller's object, not on a copy.
                                if (!string.IsNullOrEmpty(technicalInfo.TechnicalError) && (technicalInfo.TechnicalError.Length > 200))
                                {
                                    technicalInfo.TechnicalError = technicalInfo.TechnicalError.Substring(0, 200);
                                }

                                using (var command = connection.CreateSqlCommand(sql))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@Id", technicalInfo.Id));
                                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());

                                    // An explicit state is written as its numeric enum value; only
                                    // None falls through to the two fallbacks below.
                                    if (technicalInfo.TechnicalLogState != Lanlavik.PV.Common.TaskPVTechnicalLogState.None)
                                    {
                                        command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@TaskPVTechnicalLogStateId", Lanlavik.Data.EnumHelper.GetNumericValue(technicalInfo.TechnicalLogState)));
                                    }
                                    else if (!string.IsNullOrEmpty(technicalInfo.TechnicalError))
                                    {
                                        // With state None, rows carrying error text get state id 1
                                        // and rows with null or empty error text get state id 2.
                                        command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@TaskPVTechnicalLogStateId", 1));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@TaskPVTechnicalLogStateId", 2));
                                    }

                                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@TaskPVLogId", technicalInfo.TaskLogId));
                                    // The kind is written by casting to int, and
                                    // LoadTaskPVTechnicalLogs reads it back as an int.
                                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@TaskPVTechnicalLogKindId", (int)technicalInfo.TechnicalLogKind));
                                    // DateEnd is stored in DateLog; LoadTaskPVTechnicalLogs maps
                                    // DateLog back to DateEnd.
                                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDateParameter("@DateLog", technicalInfo.DateEnd));
                                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@Volume", technicalInfo.Volume));
                                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@TechnicalError", technicalInfo.TechnicalError));
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException exc)
                    {
                        var handler = new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>();
                        handler.Analyze(exc, businessResult);
                    }

                    // Any violation, from a caught SQL error included, leaves the scope incomplete
                    // so nothing from this call is kept.
                    if (!businessResult.HasViolations())
                    {
                        tr.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts business log lines in one RequiresNew transaction on a new connection and
        /// returns errors through the out parameter.
        /// </summary>
        public static void SaveTaskPVBusinessLoggings(List<TaskPVBusinessLogging> businessInfos, out Lanlavik.Data.BusinessResult businessResult)
        {
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(businessInfos, "businessInfos");
            var sql = string.Empty;
            businessResult = new Lanlavik.Data.BusinessResult();

            // Disposing this scope without Complete rolls back every line inserted so far.
            using (System.Transactions.TransactionScope tr = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (var connection = new Lanlavik.Progiciel.Data.Connect())
                {
                    connection.Open();
                    sql = " INSERT INTO PV.TaskPVBusinessLog\r\n" +
                          "                                               (Id,ParentId, TaskPVLogId, DomainId, Name, OrderLog, InfoLevel)\r\n" +
                          "                                                 VALUES\r\n" +
                          "                                               (@Id, @ParentId, @TaskPVLogId, @DomainId, @Name, @OrderLog, @InfoLevel);";

                    // Lines are inserted in list order; each insert uses a fresh command on the
                    // same connection.
                    foreach (var businessInfo in businessInfos)
                    {
                        try
                        {
                            using (var command = connection.CreateSqlCommand(sql))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@Id", businessInfo.Id));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@ParentId", businessInfo.ParentId));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@TaskPVLogId", businessInfo.TaskLogId));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@Name", businessInfo.Name));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@OrderLog", businessInfo.Order));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@InfoLevel", businessInfo.InfoLevel));
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException exc)
                        {
                            var handler = new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>();
                            handler.Analyze(exc, businessResult);
                            // The first SQL error is analysed into businessResult and ends the
                            // loop, so later lines are not attempted.
                            break;
                        }
                    }

                    // After a break the result has violations, so the scope is not completed and
                    // the lines already inserted are rolled back.
                    if (!businessResult.HasViolations())
                    {
                        tr.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the synthetic log lines in one RequiresNew transaction on a new connection and
        /// returns the result rather than using an out parameter.
        /// </summary>
        public static Lanlavik.Data.BusinessResult SaveTaskPVBusinessSyntheticLoggings(TaskPVBusinessSyntheticLoggingCollection businessSyntheticInfos)
        {
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(businessSyntheticInfos, "syntheticInfos");
            var businessResult = new Lanlavik.Data.BusinessResult();
            var sql = string.Empty;

            using (System.Transactions.TransactionScope tr = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (var connection = new Lanlavik.Progiciel.Data.Connect())
                {
                    connection.Open();
                    sql = "  INSERT INTO PV.TaskPVBusinessSyntheticLog\r\n" +
                          "                                                        (Id, ParentId, DomainId, TaskPVLogId, TaskPVTechnicalLogStateId, Name, OrderLog, InfoLevel)\r\n" +
                          "                                                        VALUES\r\n" +
                          "                                                        (@Id, @ParentId, @DomainId, @TaskPVLogId, @TaskPVTechnicalLogStateId, @Name, @OrderLog, @InfoLevel);";

                    // Lines are inserted sorted by ParentId, not in the order of the collection.
                    foreach (var businessSynthetic in businessSyntheticInfos.OrderBy(item => item.ParentId))
                    {
                        try
                        {
                            using (var command = connection.CreateSqlCommand(sql))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@Id", businessSynthetic.Id));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@ParentId", businessSynthetic.ParentId));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@TaskPVLogId", businessSynthetic.TaskLogId));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@TaskPVTechnicalLogStateId", Lanlavik.Data.EnumHelper.GetNumericValue(businessSynthetic.State)));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@Name", businessSynthetic.Name));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@OrderLog", businessSynthetic.Order));
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@InfoLevel", businessSynthetic.InfoLevel));
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException exc)
                        {
                            var handler = new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>();
                            handler.Analyze(exc, businessResult);
                            // The first SQL error stops the loop; the remaining lines are not
                            // attempted.
                            break;
                        }
                    }
                    // IsSuccess decides here; a failure leaves the scope incomplete, which rolls
                    // back every line inserted by this call.
                    if (businessResult.IsSuccess)
                    {
                        tr.Complete();
                    }
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Loading the technical logs of a task PV log
        /// </summary>
        /// <param name="taskPVLogId">The identifier of the task PV log</param>
        /// <returns>A result containing the log collection</returns>
        public static Lanlavik.Data.BusinessResult<TaskPVTechnicalLoggingCollection> LoadTaskPVTechnicalLogs(System.Guid taskPVLogId)
        {
            // Reads all technical log rows of one log for the current domain in a RequiresNew
            // transaction and returns them ordered by DateEnd.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(taskPVLogId, "taskPVLogId");

            var sql = string.Empty;
            var businessResult = new Lanlavik.Data.BusinessResult<TaskPVTechnicalLoggingCollection>();
            TaskPVTechnicalLogging technicalLogging;
            TaskPVTechnicalLoggingCollection technicalLoggings = null;
            // The read gets its own transaction and connection, so it ignores any ambient
            // transaction of the caller.
            using (System.Transactions.TransactionScope tr = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Lanlavik.Progiciel.Data.Connect())
                {
                    connect.Open();
                    sql = " SELECT Id\r\n" +
                          "                                            , TaskPVTechnicalLogStateId\r\n" +
                          "                                            , TaskPVTechnicalLogKindId\r\n" +
                          "                                            , DateLog\r\n" +
                          "                                            , Volume\r\n" +
                          "                                            , TechnicalError      \r\n" +
                          "                                            FROM PV.TaskPVTechnicalLog \r\n" +
                          "                                            WHERE DomainId = @DomainId \r\n" +
                          "                                            AND TaskPVLogId = @taskPVLogId;";

                    try
                    {
                        using (var command = connect.CreateSqlCommand(sql))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@taskPVLogId", taskPVLogId));
                            command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());

                            using (var reader = command.ExecuteReader())
                            {
                                technicalLoggings = new TaskPVTechnicalLoggingCollection();

                                while (reader.Read())
                                {
                                    technicalLogging = new TaskPVTechnicalLogging();
                                    technicalLogging.Id = Lanlavik.PV.Common.DalTools.SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                    // Kind and state are stored as int ids and converted back with
                                    // EnumHelper, the reverse of how AddTaskPVTechnicalLogging
                                    // writes them.
                                    technicalLogging.TechnicalLogKind = Lanlavik.Data.EnumHelper.GetValueOfEnum<Lanlavik.PV.Common.TaskPVTechnicalLogKind>(Lanlavik.PV.Common.DalTools.SqlQueryService.GetIntFromDataReader(reader, "TaskPVTechnicalLogKindId"));
                                    technicalLogging.TechnicalLogState = Lanlavik.Data.EnumHelper.GetValueOfEnum<Lanlavik.PV.Common.TaskPVTechnicalLogState>(Lanlavik.PV.Common.DalTools.SqlQueryService.GetIntFromDataReader(reader, "TaskPVTechnicalLogStateId"));
                                    technicalLogging.DateEnd = Lanlavik.PV.Common.DalTools.SqlQueryService.GetDateFromDataReader(reader, "DateLog");
                                    technicalLogging.Volume = Lanlavik.PV.Common.DalTools.SqlQueryService.GetIntFromDataReader(reader, "Volume");
                                    technicalLogging.TechnicalError = Lanlavik.PV.Common.DalTools.SqlQueryService.GetStringFromDataReader(reader, "TechnicalError");

                                    technicalLoggings.Add(technicalLogging);
                                }
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException exc)
                    {
                        var handler = new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>();
                        handler.Analyze(exc, businessResult);
                    }

                    // A caught SQL error is recorded in businessResult, so the scope is not
                    // completed.
                    if (!businessResult.HasViolations())
                    {
                        tr.Complete();
                    }
                }
            }
            // Runs even after a SQL error. If the failure happened before the collection was
            // created, technicalLoggings is null here and Value is left null.
            if (technicalLoggings != null)
            {
                businessResult.Value = new TaskPVTechnicalLoggingCollection(technicalLoggings.OrderBy(item => item.DateEnd));
            }

            return businessResult;
        }

        /// <summary>
        /// Loading the business logs of a task PV log
        /// </summary>
        /// <param name="taskPVLogId">The identifier of the task PV log</param>
        /// <returns>A result containing the log collection</returns>
        public static Lanlavik.Data.BusinessResult<List<TaskPVBusinessLogging>> LoadTaskPVBusinessLogs(System.Guid taskPVLogId, Lanlavik.Data.ConnectBase connect)
        {
            // Reads the business log lines of one log for the current domain and returns them
            // sorted by their Order.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(taskPVLogId, "taskPVLogId");

            var businessResult = new Lanlavik.Data.BusinessResult<List<TaskPVBusinessLogging>>();
            TaskPVBusinessLogging businessLogging;
            List<TaskPVBusinessLogging> records = null;
            // Rows are fetched without ORDER BY; the sort is done in memory after reading.
            var sql = " SELECT Id\r\n" +
                      "                                            , ParentId\r\n" +
                      "                                            , TaskPVLogId\r\n" +
                      "                                            , DomainId\r\n" +
                      "                                            , Name\r\n" +
                      "                                            , OrderLog\r\n" +
                      "                                            , InfoLevel      \r\n" +
                      "                                            FROM PV.TaskPVBusinessLog \r\n" +
                      "                                            WHERE DomainId = @DomainId \r\n" +
                      "                                            AND TaskPVLogId = @taskPVLogId;";

            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.ClearParams();
                    sqlCommand.SetParam("@taskPVLogId", taskPVLogId);
                    sqlCommand.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                    using (var results = sqlCommand.ExecuteReader())
                    {
                        // records is created once the reader opens, and Value is built from it
                        // only on success.
                        records = new List<TaskPVBusinessLogging>();

                        while (results.Read())
                        {
                            businessLogging = new TaskPVBusinessLogging();
                            businessLogging.Id = results.GetGuidValue("Id");
                            businessLogging.ParentId = results.GetGuidValue("ParentId");
                            businessLogging.TaskLogId = results.GetGuidValue("TaskPVLogId");
                            businessLogging.Name = results.GetStringValue("Name");
                            businessLogging.Order = results.GetValue<int>("OrderLog");
                            businessLogging.InfoLevel = results.GetValue<int>("InfoLevel");

                            records.Add(businessLogging);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                    // For example, lines with Order 3, 1, 2 come back as 1, 2, 3; equal orders
                    // keep their read order because OrderBy is stable.
                    businessResult.Value = new List<TaskPVBusinessLogging>(records.OrderBy(item => item.Order));
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Retrieves the identifier of the last ScheduledTaskSetting for a task
        /// </summary>
        /// <param name="taskId">The task identifier</param>
        /// <returns>The last ScheduledTaskSetting identifier if it exists, System.Guid.Empty otherwise</returns>
        public static Lanlavik.Data.BusinessResult<System.Guid> GetLastScheduledTaskSetting(System.Guid taskId, Lanlavik.Data.ConnectBase connect = null)
        {
            // Returns the id of the scheduled task setting of a task in the current domain whose
            // BeginDate is the latest.
            var businessResult = new Lanlavik.Data.BusinessResult<System.Guid>();

            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // Sorting by BeginDate descending puts the latest setting first; ties have no
                // fixed order.
                var sql = @"SELECT Id as ScheduledTaskSettingId
                                  FROM IP.ScheduledTaskSetting
                                  WHERE TaskId = @TaskId
                                  AND DomainId = @DomainId
                                  ORDER BY BeginDate DESC";

                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@TaskId", taskId));
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    using (var sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        // Only the first row is read; with no setting Value keeps the default of
                        // BusinessResult.
                        if (sqlDataReader.Read())
                        {
                            businessResult.Value = sqlDataReader.GetGuidValue("ScheduledTaskSettingId");
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Checks whether a line existing in IP.TaskQueueScheduledTaskSetting or not
        /// </summary>
        /// <returns>Returns true if the line exists else false</returns>
        public static Lanlavik.Data.BusinessResult<bool> IsTaskQueueScheduledTaskSettingExists(System.Guid taskId, System.Guid scheduledTaskSettingId, System.Guid taskQueueId, Lanlavik.Data.ConnectBase connect)
        {
            // The match needs all four keys, domain, task, setting and queue entry, to be equal.
            var result = new Lanlavik.Data.BusinessResult<bool>();
            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, result))
            {
                var sql = @"SELECT DomainId, TaskId, ScheduledTaskSettingId, TaskQueueId
                                  FROM IP.TaskQueueScheduledTaskSetting
                                  WHERE DomainId = @DomainId
                                      AND TaskId = @TaskId
                                      AND ScheduledTaskSettingId = @ScheduledTaskSettingId  
                                      AND TaskQueueId = @TaskQueueId";

                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@TaskId", taskId));
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@ScheduledTaskSettingId", scheduledTaskSettingId));
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@TaskQueueId", taskQueueId));
                    using (var sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        // Read returns true when at least one row matches, so Value is true for an
                        // existing link and false otherwise.
                        result.Value = sqlDataReader.Read();
                    }
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }
        /// <summary>
        /// Adds a line to IP.TaskQueueScheduledTaskSetting
        /// </summary>
        public static Lanlavik.Data.BusinessResult AddTaskQueueScheduledTaskSetting(System.Guid taskId, System.Guid scheduledTaskSettingId, System.Guid taskQueueId, Lanlavik.Data.ConnectBase connect = null)
        {
            // Links a queue entry to a scheduled task setting once: if the row already exists,
            // nothing is written and success is returned.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(scheduledTaskSettingId, "scheduledTaskSettingId");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(taskId, "taskId");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(taskQueueId, "taskQueueId");
            var result = new Lanlavik.Data.BusinessResult();
            // The existence check runs on the caller's connect, while the insert below uses a
            // separate connection.
            var isScheduledTaskSettingExists = IsTaskQueueScheduledTaskSettingExists(taskId, scheduledTaskSettingId, taskQueueId, connect);
            result.Merge(isScheduledTaskSettingExists);
            // Skipping an existing row keeps a repeated call from inserting a second identical
            // row.
            if (isScheduledTaskSettingExists.Value)
            {
                return result;
            }
            var sql = @"INSERT INTO IP.TaskQueueScheduledTaskSetting
                                                            (DomainId, TaskId, ScheduledTaskSettingId, TaskQueueId)
                                                            VALUES
                                                            (@DomainId, @TaskId, @ScheduledTaskSettingId, @TaskQueueId);";
            // The insert runs on a new connection from CreateConnectBaseWithAdminRight, not on the
            // caller's connect, and is committed in its own session.
            using (var localConnect = Lanlavik.PV.Common.DalTools.DalHelper.CreateConnectBaseWithAdminRight())
            {
                using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(localConnect, result))
                {
                    using (var sqlCommand = session.CreateSqlCommand(sql))
                    {
                        sqlCommand.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                        sqlCommand.SetParam("@TaskId", taskId);
                        sqlCommand.SetParam("@ScheduledTaskSettingId", scheduledTaskSettingId);
                        sqlCommand.SetParam("@TaskQueueId", taskQueueId);

                        sqlCommand.ExecuteNonQuery();
                    }
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Clears IP.TaskOwners_TaskType and resets OwnerDomainId and IsExclusive on every
        /// IP.TaskOwners row; neither statement filters by domain, so this affects all domains.
        /// </summary>
        public static Data.BusinessResult DeleteAllTaskOwnersTaskType(Lanlavik.Data.ConnectBase connect)
        {
            var result = new Lanlavik.Data.BusinessResult();
            // TRUNCATE removes every row, and the UPDATE has no WHERE, so both statements work on
            // the whole tables and run in one session.
            var sql = @"TRUNCATE TABLE IP.TaskOwners_TaskType;
                             UPDATE IP.TaskOwners SET OwnerDomainId = NULL, IsExclusive = 0;";
            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, result))
            {
                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Clears OwnerId on every enabled scheduled task setting that still has a next execution
        /// date, across all domains.
        /// </summary>
        public static Lanlavik.Data.BusinessResult ResetOwnerIdsInActivesScheduledsTasks(Lanlavik.Data.ConnectBase connect)
        {
            var result = new Lanlavik.Data.BusinessResult();
            // Disabled rows, and rows whose NextExecutionDate is NULL, keep their OwnerId.
            var sql = @"
UPDATE IP.ScheduledTaskSetting 
SET OwnerId = NULL 
WHERE IsDisabled = 0 AND NextExecutionDate IS NOT NULL;";
            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(connect, result))
            {
                using (var sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }
    }
}
