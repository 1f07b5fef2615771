/*
 * Stores and loads task instances in the PV schema, along with their transport settings, mail
 * settings, per-variable values and log rows, all scoped by a domain id. AddTaskPVInstance inserts
 * the instance row first and then passes the assigned Id to the helper inserts for variables,
 * transport and mail parameters, so that Id must exist before any child row is written.
 * GetTaskPVInstance reads an instance and, if it is missing, creates it on the same connection. It
 * then gathers the task, transport, mail and variable data into one object. Deletion works from
 * the bottom up: detail logs, then log rows, then the instance's dependent rows and the instance
 * itself. Each step's outcome is collected with BusinessResult.Merge, and a session or scope is
 * completed only when its result allows it.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// TaskPVInstanceDalService
    /// </summary>
    public static class TaskPVInstanceDalService
    {
        /// <summary>
        /// AddTaskPVInstance
        /// Add new TaskInstance
        /// </summary>
        /// <param name="taskPVInstance">taskPVInstance</param>
        /// <param name="domainId">domainId</param>
        /// <param name="connect">connect</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult<Guid> AddTaskPVInstance(TaskPVInstance taskPVInstance, int? domainId = null, ConnectBase connect = null)
        {
            // When a TaskPV is attached, its Id is checked with ParameterHelper before any SQL
            // runs.
            if (taskPVInstance.TaskPV != null)
            {
                ParameterHelper.CheckNullParameter(taskPVInstance.TaskPV.Id, "taskPVId");
            }

            BusinessResult<Guid> result = new BusinessResult<Guid>();
            // CreatedTime comes from GETDATE() on the database server, so it reflects server time
            // rather than the caller's clock.
            const string insertQuery = @"INSERT INTO PV.TaskPVInstance (Id, CreatedTime, TaskPVId, TaskQueueId, DomainId) 
                                        VALUES (@Id, GETDATE(), @TaskPVId, @TaskQueueId, @DomainId)";

            Guid taskPvInstanceId;
            // The session uses the caller's connect when one is given, which lets
            // GetTaskPVInstance run this insert on its own open connection. The result object is
            // handed to the session and read back afterwards through IsSuccess.
            using (DataAccessSession<SqlDataExceptionHandlerTask> dalSession = new DataAccessSession<SqlDataExceptionHandlerTask>(connect, result))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = dalSession.CreateSqlCommand(insertQuery))
                {
                    // The instance Id reuses TaskQueueId when that is set, so an instance queued
                    // under Q is stored with Id = Q and TaskQueueId = Q. With an empty
                    // TaskQueueId, a new Guid becomes the Id and the TaskQueueId column receives
                    // Guid.Empty.
                    taskPvInstanceId = taskPVInstance.TaskQueueId == Guid.Empty ? Guid.NewGuid() : taskPVInstance.TaskQueueId;
                    command.SetParam("@Id", taskPvInstanceId);
                    command.SetParam("@TaskQueueId", taskPVInstance.TaskQueueId);
                    command.SetParam("@TaskPVId", taskPVInstance.TaskPV.Id);
                    // A null domainId falls back to the current domain from SqlQueryService. Every
                    // insert helper below uses the same fallback, so parent and child rows share a
                    // domain as long as the same domainId is passed down.
                    command.SetParam("@DomainId", domainId ?? SqlQueryService.GetCurrentDomainId());
                    command.ExecuteNonQuery();
                }

                // The new Id is written back to the instance and the result only after the insert
                // reports success. The child inserts below read taskPVInstance.Id, so they depend
                // on this assignment.
                if (result.IsSuccess)
                {
                    dalSession.Complete();
                    result.Value = taskPvInstanceId;
                    taskPVInstance.Id = taskPvInstanceId;
                }
            }

            // Child rows are written after the instance session has ended, each through its own
            // helper and session. Their outcomes are merged into the same result, so a failure in
            // any of them reaches the caller even though the instance session may already be
            // completed.
            if (taskPVInstance.TaskPVInstanceVariables.IsNotNullOrEmpty())
            {
                result.Merge(AddTaskPVInstanceVariables(taskPVInstance, domainId));
            }

            // Mail parameters are stored only together with transport parameters: both inserts run
            // when TransportParameters is set, and neither runs otherwise.
            if (taskPVInstance.TransportParameters != null)
            {
                result.Merge(AddTaskPVInstanceTransportParameters(taskPVInstance, domainId));
                result.Merge(AddTaskPVInstanceMailParameters(taskPVInstance, domainId));
            }

            return result;
        }

        /// <summary>
        /// AddTaskPVInstanceTransportParameters 
        /// </summary>
        /// <param name="taskPVInstance">taskPVInstance</param>
        /// <param name="domainId">domainId</param>
        private static BusinessResult AddTaskPVInstanceTransportParameters(TaskPVInstance taskPVInstance, int? domainId)
        {
            // Writes one transport-parameter row for the instance, keyed by the Id that
            // AddTaskPVInstance assigned just before.
            BusinessResult result = new BusinessResult();
            const string insertQuery = @"INSERT INTO PV.TaskPVInstanceTransportParameters 
(TaskPVInstanceId, ParameterTypeId, TransportKindId, DomainId, Parameters, FileName)
VALUES 
(@TaskPVInstanceId, @ParameterTypeId, @TransportKindId, @DomainId, @Parameters, @FileName);";

            // A null connect and TransactionScopeOption.RequiresNew are passed, so this insert
            // asks for its own new transaction rather than joining the caller's session.
            using (DataAccessSession<SqlDataExceptionHandlerTaskInstance> dalSession = new DataAccessSession<SqlDataExceptionHandlerTaskInstance>((ConnectBase)null, TransactionScopeOption.RequiresNew, result))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = dalSession.CreateSqlCommand(insertQuery))
                {
                    command.Parameters.Clear();
                    command.SetParam("@DomainId", domainId ?? SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstance.Id));
                    // The parameter type and transport kind enums are stored as their integer
                    // values. InvariantCulture keeps the conversion independent of the thread's
                    // culture.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ParameterTypeId", Convert.ToInt32(taskPVInstance.TransportParameters.TaskPVInstanceParameterType, CultureInfo.InvariantCulture)));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@TransportKindId", Convert.ToInt32(taskPVInstance.TransportParameters.TransportKind, CultureInfo.InvariantCulture)));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Parameters", taskPVInstance.TransportParameters.Parameters, false));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@FileName", taskPVInstance.TransportParameters.FileName, false));
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    dalSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// AddTaskPVInstanceMailParameters
        /// </summary>
        /// <param name="taskPVInstance">taskPVInstance</param>
        /// <param name="domainId">domainId</param>
        private static BusinessResult AddTaskPVInstanceMailParameters(TaskPVInstance taskPVInstance, int? domainId)
        {
            // Writes the error and success recipients and the extra body text from TransportMail
            // as one row per instance. AddTaskPVInstance calls it only when TransportParameters is
            // present.
            BusinessResult result = new BusinessResult();
            const string InsertQuery = @"INSERT INTO PV.TaskPVInstanceMailParams 
(TaskPVInstanceId, DomainId, RecipientLogError, RecipientLogSuccess, TextComplementBody)
VALUES 
(@TaskPVInstanceId, @DomainId, @RecipientLogError, @RecipientLogSuccess, @TextComplementBody);";

            // Like the transport insert, this requests its own new transaction and uses no caller
            // connection.
            using (DataAccessSession<SqlDataExceptionHandlerTaskInstance> dalSession = new DataAccessSession<SqlDataExceptionHandlerTaskInstance>((ConnectBase)null, TransactionScopeOption.RequiresNew, result))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = dalSession.CreateSqlCommand(InsertQuery))
                {
                    command.Parameters.Clear();
                    command.SetParam("@DomainId", domainId ?? SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstance.Id));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@RecipientLogError", taskPVInstance.TransportMail.RecepientLogError, false));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@RecipientLogSuccess", taskPVInstance.TransportMail.RecepientLogSuccess, false));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@TextComplementBody", taskPVInstance.TransportMail.TextComplementBody, false));
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    dalSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// AddTaskPVInstanceVariables 
        /// </summary>
        /// <param name="taskPVInstance">taskPVInstance</param>
        /// <param name="domainId">domainId</param>
        internal static BusinessResult AddTaskPVInstanceVariables(TaskPVInstance taskPVInstance, int? domainId)
        {
            // Writes one PV.TaskPVInstance_Variable row per value, not per variable. A variable
            // with Values ["a", "b"] gives two rows with the same VariableId, each with its own
            // row Id from NEWID().
            BusinessResult result = new BusinessResult();
            foreach (TaskPVInstanceVariable variable in taskPVInstance.TaskPVInstanceVariables)
            {
                foreach (string variableValue in variable.Values)
                {
                    const string insertQuery = @"INSERT INTO PV.TaskPVInstance_Variable (TaskPVInstanceId, VariableId, DomainId, Id, Value)
                                    VALUES (@TaskPVInstanceId, @VariableId, @DomainId, NEWID(), @Value);";
                    // Every value gets its own session. The same result object is passed to each
                    // session and checked after each insert, so a session is completed only while
                    // result still reports success.
                    using (DataAccessSession<SqlDataExceptionHandlerTaskInstance> dalSession = new DataAccessSession<SqlDataExceptionHandlerTaskInstance>((ConnectBase)null, TransactionScopeOption.RequiresNew, result))
                    {
                        using (Lanlavik.Data.SqlClient.DataAccessCommand command = dalSession.CreateSqlCommand(insertQuery))
                        {
                            command.Parameters.Clear();
                            command.SetParam("@DomainId", domainId ?? SqlQueryService.GetCurrentDomainId());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstance.Id));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VariableId", variable.VariableId));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Value", variableValue, false));
                            command.ExecuteNonQuery();
                        }

                        if (result.IsSuccess)
                        {
                            dalSession.Complete();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// GetTaskPVInstance
        /// </summary>
        /// <param name="taskPVInstanceId">task Instance Id</param>
        /// <param name="taskPVId">taskPVId</param>
        /// <param name="connect">connexion</param>
        /// <returns>BusinessResult TaskPVInstance</returns>
        public static BusinessResult<TaskPVInstance> GetTaskPVInstance(Guid taskPVInstanceId, Guid taskPVId, ConnectBase connect)
        {
            // Both ids are checked up front. taskPVId is needed only to create a missing instance
            // and to load the owning TaskPV.
            ParameterHelper.CheckNullParameter(taskPVInstanceId, "TaskPVInstanceId");
            ParameterHelper.CheckNullParameter(taskPVId, "taskPVId");

            BusinessResult<TaskPVInstance> result = new BusinessResult<TaskPVInstance>();
            TaskPVInstance taskPVInstance = new TaskPVInstance();
            // The outer session wraps the whole read. Its connection is reused for the creating
            // insert, the TaskPV read and the transport-kind fallback, while the transport, mail
            // and variable reads open sessions of their own.
            using (DataAccessSession<SqlDataExceptionHandlerTaskInstance> dalSession = new DataAccessSession<SqlDataExceptionHandlerTaskInstance>(connect, result))
            {
                const string selectQuery = @"SELECT Id, TaskQueueId
                                                FROM PV.TaskPVInstance
                                                WHERE PV.TaskPVInstance.Id = @Id
                                                AND PV.TaskPVInstance.DomainId = @DomainId;";
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = dalSession.CreateSqlCommand(selectQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@Id", taskPVInstanceId);
                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Only the first row is used, and Id is taken from the argument rather
                        // than from the column.
                        if (reader.Read())
                        {
                            taskPVInstance.Id = taskPVInstanceId;
                            taskPVInstance.TaskQueueId = reader.GetGuidValue("TaskQueueId");
                        }
                    }
                }

                // If no row was read, Id was never set. The instance is then created on the fly
                // with Id and TaskQueueId both equal to taskPVInstanceId, so AddTaskPVInstance
                // keeps that id instead of generating a new one.
                if (taskPVInstance.Id.IsNullOrEmpty())
                {
                    taskPVInstance.Id = taskPVInstanceId;
                    taskPVInstance.TaskQueueId = taskPVInstanceId;
                    taskPVInstance.TaskPV = new TaskPV { Id = taskPVId };
                    BusinessResult<Guid> res = AddTaskPVInstance(taskPVInstance, null, dalSession.Connection);
                    result.Merge(res);
                }

                // A failed lookup or creation returns here. Returning inside the using disposes
                // the session without calling Complete, and result.Value stays unset.
                if (!result.IsSuccess)
                {
                    return result;
                }

                //Get TaskPV
                BusinessResult<TaskPV> taskPvResult = TaskPVDalService.GetTaskPV(taskPVId, dalSession.Connection);
                // The TaskPV is assigned and merged before its Kind is checked, because the kind
                // decides whether transport and mail settings are loaded.
                taskPVInstance.TaskPV = taskPvResult.Value;
                result.Merge(taskPvResult);

                //Get TaskPVInstanceTransportParameters
                if (taskPvResult.Value.Kind != TaskPVKind.Import)
                {
                    // Import tasks skip transport and mail data entirely. For every other kind,
                    // the transport parameters stored for this instance are tried first.
                    BusinessResult<TaskPVInstanceTransportParams> transportParamsResult = GetTaskPVInstanceTransportParameters(taskPVInstanceId);
                    // The fallback to PV.IESettings applies when the read failed, returned no
                    // value, or holds TransportKind.None. In that case, if the kind lookup
                    // succeeds, the instance gets a new TaskPVInstanceTransportParams with only
                    // TransportKind set; otherwise TransportParameters is left as it was.
                    if (!transportParamsResult.IsSuccessAndNotNull || transportParamsResult.Value == null || transportParamsResult.Value.TransportKind == Lanlavik.PV.Common.Export.TransportKind.None)
                    {
                        BusinessResult<Lanlavik.PV.Common.Export.TransportKind> transportKindResult = GetTransportKindIdFromTaskPVId(taskPVId, dalSession.Connection);
                        if (transportKindResult.IsSuccessAndNotNull)
                        {
                            taskPVInstance.TransportParameters = new TaskPVInstanceTransportParams { TransportKind = transportKindResult.Value };
                        }

                        result.Merge(transportKindResult);
                    }
                    else
                    {
                        taskPVInstance.TransportParameters = transportParamsResult.Value;
                    }

                    // The transport read is merged in both branches, so its failure is reported
                    // even when the fallback supplied a kind.
                    result.Merge(transportParamsResult);

                    //Get TaskPVInstanceTransportMail
                    BusinessResult<TaskPVInstanceMailParams> transportMailResult = GetTaskPVInstanceMailParameters(taskPVInstanceId);
                    // TransportMail receives whatever the mail read returned. That method starts
                    // from a new TaskPVInstanceMailParams, so an instance without a mail row gets
                    // an object with unset fields.
                    taskPVInstance.TransportMail = transportMailResult.Value;
                    result.Merge(transportMailResult);
                }

                //GetTaskPVInstanceVariables
                BusinessResult<List<TaskPVInstanceVariable>> taskInstancevariables = GetTaskPVInstanceVariables(taskPVInstanceId);
                result.Merge(taskInstancevariables);
                // This value can be null, because GetTaskPVInstanceVariables returns null rather
                // than an empty list when there are no variable rows.
                taskPVInstance.TaskPVInstanceVariables = taskInstancevariables.Value;

                // Value is set even when an earlier step failed, so callers may see a partly
                // filled instance. Only the session's completion depends on IsSuccess.
                result.Value = taskPVInstance;

                if (result.IsSuccess)
                {
                    dalSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the transport kind configured for a task in PV.IESettings, matched on IEId equal
        /// to the task's Id within the current domain. Only the first row is read. When no row
        /// matches, Value stays at the default of TransportKind.
        /// </summary>
        private static BusinessResult<TransportKind> GetTransportKindIdFromTaskPVId(Guid taskPVId, ConnectBase connect)
        {
            const string query = @"SELECT TransportKindId
FROM PV.IESettings IES
INNER JOIN PV.TaskPV TP ON TP.Id = IES.IEId AND TP.Id = @TaskPVId
WHERE IES.DomainId = @DomainId ;";
            BusinessResult<TransportKind> transportKindIdResult = new BusinessResult<TransportKind>();
            using (DataAccessSession<SqlDataExceptionHandlerTaskInstance> dalSession = new DataAccessSession<SqlDataExceptionHandlerTaskInstance>(connect, transportKindIdResult))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = dalSession.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.SetParam("@TaskPVId", taskPVId);
                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The integer column is turned into its invariant string form and
                            // passed to EnumHelperPV.EnumValueOf to get the TransportKind.
                            transportKindIdResult.Value = EnumHelperPV.EnumValueOf<TransportKind>(SqlQueryService.GetInt32FromDataReader(reader, "TransportKindId").ToString(CultureInfo.InvariantCulture));
                        }
                    }

                    if (transportKindIdResult.IsSuccess)
                    {
                        dalSession.Complete();
                    }
                }
            }

            return transportKindIdResult;
        }

        /// <summary>
        /// GetTaskPVInstanceTransportParameters
        /// </summary>
        /// <param name="taskPVInstanceId">task Instance Id</param>
        /// <returns>TaskPVInstanceTransportParams</returns>
        private static BusinessResult<TaskPVInstanceTransportParams> GetTaskPVInstanceTransportParameters(Guid taskPVInstanceId)
        {
            // The result starts out holding a new TaskPVInstanceTransportParams, so a missing row
            // gives an object with default fields rather than null. GetTaskPVInstance checks its
            // TransportKind to decide whether to fall back.
            BusinessResult<TaskPVInstanceTransportParams> getTransportParams = new BusinessResult<TaskPVInstanceTransportParams>
            {
                Value = new TaskPVInstanceTransportParams()
            };
            const string query = @"SELECT TITP.ParameterTypeId, TITP.TransportKindId, TITP.Parameters, TITP.FileName
FROM PV.TaskPVInstanceTransportParameters TITP
WHERE TITP.TaskPVInstanceId = @TaskPVInstanceId
AND TITP.DomainId = @DomainId;";

            // Runs with no caller connection and a RequiresNew transaction request, separate from
            // the GetTaskPVInstance session.
            using (DataAccessSession<SqlDataExceptionHandlerTaskInstance> dalSession = new DataAccessSession<SqlDataExceptionHandlerTaskInstance>((ConnectBase)null, TransactionScopeOption.RequiresNew, getTransportParams))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = dalSession.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstanceId));
                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // At most one row is read. Both enum columns go through the same
                        // int-to-string-to-enum conversion used for TransportKindId elsewhere in
                        // this class.
                        if (reader.Read())
                        {
                            getTransportParams.Value.Parameters = SqlQueryService.GetStringFromDataReader(reader, "Parameters");
                            getTransportParams.Value.TaskPVInstanceParameterType = EnumHelperPV.EnumValueOf<TaskPVInstanceParameterType>(SqlQueryService.GetInt32FromDataReader(reader, "ParameterTypeId").ToString(CultureInfo.InvariantCulture));
                            getTransportParams.Value.TransportKind = EnumHelperPV.EnumValueOf<TransportKind>(SqlQueryService.GetInt32FromDataReader(reader, "TransportKindId").ToString(CultureInfo.InvariantCulture));
                            getTransportParams.Value.FileName = SqlQueryService.GetStringFromDataReader(reader, "FileName");
                        }
                    }
                }

                if (getTransportParams.IsSuccess)
                {
                    dalSession.Complete();
                }
            }

            return getTransportParams;
        }

        /// <summary>
        /// GetTaskPVInstanceMailParameters
        /// </summary>
        /// <param name="taskPVInstanceId">task Instance Id</param>
        /// <returns>TaskPVInstanceMailParams</returns>
        private static BusinessResult<TaskPVInstanceMailParams> GetTaskPVInstanceMailParameters(Guid taskPVInstanceId)
        {
            // Works like the transport read: it starts with a new TaskPVInstanceMailParams and
            // fills it from the first matching row, if there is one.
            BusinessResult<TaskPVInstanceMailParams> transportMail = new BusinessResult<TaskPVInstanceMailParams>
            {
                Value = new TaskPVInstanceMailParams()
            };
            const string query = @"SELECT TIMP.RecipientLogError, TIMP.RecipientLogSuccess, TIMP.TextComplementBody
FROM PV.TaskPVInstanceMailParams TIMP
WHERE TIMP.TaskPVInstanceId = @TaskPVInstanceId
AND TIMP.DomainId = @DomainId;";

            using (DataAccessSession<SqlDataExceptionHandlerTaskInstance> dalSession = new DataAccessSession<SqlDataExceptionHandlerTaskInstance>((ConnectBase)null, TransactionScopeOption.RequiresNew, transportMail))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = dalSession.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstanceId));
                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            transportMail.Value.RecepientLogError = SqlQueryService.GetStringFromDataReader(reader, "RecipientLogError");
                            transportMail.Value.RecepientLogSuccess = SqlQueryService.GetStringFromDataReader(reader, "RecipientLogSuccess");
                            transportMail.Value.TextComplementBody = SqlQueryService.GetStringFromDataReader(reader, "TextComplementBody");
                        }
                    }
                }

                if (transportMail.IsSuccess)
                {
                    dalSession.Complete();
                }
            }

            return transportMail;
        }

        /// <summary>
        /// GetTaskPVInstanceVariables
        /// </summary>
        /// <param name="taskPVInstanceId">task Instance Id</param>
        /// <returns>List of TaskInstance variables with values</returns>
        internal static BusinessResult<List<TaskPVInstanceVariable>> GetTaskPVInstanceVariables(Guid taskPVInstanceId)
        {
            // Rebuilds the variable list from flat rows. Consecutive rows with the same VariableId
            // are grouped into one TaskPVInstanceVariable, whose Values keep the row order.
            BusinessResult<List<TaskPVInstanceVariable>> variablesResult = new BusinessResult<List<TaskPVInstanceVariable>>
            {
                Value = new List<TaskPVInstanceVariable>()
            };
            // ORDER BY VariableId is what makes the grouping work. Rows of one variable must be
            // adjacent, or the loop below would produce the same variable more than once.
            const string query = @"SELECT TIV.VariableId, TIV.Value
FROM PV.TaskPVInstance_Variable TIV
WHERE TIV.TaskPVInstanceId = @TaskPVInstanceId
AND TIV.DomainId = @DomainId
ORDER BY TIV.VariableId;";

            using (DataAccessSession<SqlDataExceptionHandlerTaskInstance> dalSession = new DataAccessSession<SqlDataExceptionHandlerTaskInstance>((ConnectBase)null, TransactionScopeOption.RequiresNew, variablesResult))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = dalSession.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstanceId));
                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // variableIdPrevious and pvInstanceVariable track the group being built.
                        // For rows (A,"x"), (A,"y"), (B,"z"): the first row starts A with [x], and
                        // the second matches A and appends y. The third differs, so A [x, y] is
                        // added and B [z] is started. After the loop, B is added.
                        Guid variableIdPrevious = Guid.Empty;
                        TaskPVInstanceVariable pvInstanceVariable = null;
                        while (reader.Read())
                        {
                            Guid variableId = SqlQueryService.GetGuidFromDataReader(reader, "VariableId");

                            // A change of VariableId closes the current group, if there is one,
                            // before the next group starts.
                            if (variableIdPrevious != variableId && pvInstanceVariable != null)
                            {
                                variablesResult.Value.Add(pvInstanceVariable);
                            }

                            if (variableIdPrevious.IsNullOrEmpty() || variableIdPrevious != variableId)
                            {
                                variableIdPrevious = variableId;
                                pvInstanceVariable = new TaskPVInstanceVariable
                                {
                                    VariableId = variableId,
                                    Values = new List<string> { SqlQueryService.GetStringFromDataReader(reader, "Value") }
                                };
                            }
                            else if (pvInstanceVariable != null && pvInstanceVariable.Values.IsNotNullOrEmpty())
                            {
                                // When the VariableId matches the previous row, the value is
                                // appended to the open group.
                                pvInstanceVariable.Values.Add(SqlQueryService.GetStringFromDataReader(reader, "Value"));
                            }
                        }

                        // The last group is never closed inside the loop, so it is added here.
                        if (pvInstanceVariable != null)
                        {
                            variablesResult.Value.Add(pvInstanceVariable);
                        }
                    }
                }

                // An instance with no variable rows returns null rather than an empty list.
                if (variablesResult.Value.Count == 0)
                {
                    variablesResult.Value = null;
                }

                if (variablesResult.IsSuccess)
                {
                    dalSession.Complete();
                }
            }

            return variablesResult;
        }

        /// <summary>
        /// DeleteTaskPVInstance
        /// </summary>
        /// <param name="taskPVInstanceId">TaskPVInstanceId</param>
        /// <param name="connect">connection</param>
        /// <returns>BusinessResult</returns>
        internal static BusinessResult DeleteTaskPVInstance(Guid taskPVInstanceId, ConnectBase connect)
        {
            // Removes one instance and everything tied to it. Its log rows and their detail logs
            // go first, then the SyncDeviceHistory link, its variables, the instance row, and its
            // transport and mail parameters.
            ParameterHelper.CheckNullParameter(taskPVInstanceId, "taskPVInstanceId");

            // The HashSet removes duplicate log ids before they are sent as a table parameter.
            HashSet<Guid> taskPVLogIds = new HashSet<Guid>();

            BusinessResult result = new BusinessResult();

            string query;
            using (DataAccessSession<SqlDataExceptionHandler<TaskPVInstance>> dalSession = new DataAccessSession<SqlDataExceptionHandler<TaskPVInstance>>(connect, result))
            {
                const string getTaskLogIds = @"SELECT Id
                                            FROM PV.TaskPVLog
                                            WHERE PV.TaskPVLog.TaskPVInstanceId = @TaskPVInstanceId
                                            AND PV.TaskPVLog.DomainId = @DomainId;";
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = dalSession.CreateSqlCommand(getTaskLogIds))
                {
                    command.SetParam("@TaskPVInstanceId", taskPVInstanceId);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult syncNodeDatasReader = command.ExecuteReader())
                    {
                        while (syncNodeDatasReader.Read())
                        {
                            taskPVLogIds.Add(syncNodeDatasReader.GetGuidValue("Id"));
                        }
                    }
                }

                // DeleteTaskLogs is skipped when the instance has no log rows. It receives the
                // caller's connect, and its result is merged into this one.
                if (taskPVLogIds.Any())
                {
                    result.Merge(DeleteTaskLogs(taskPVLogIds, connect));
                }

                // A single batch that runs after the logs are gone. SyncDeviceHistory rows are
                // kept but detached by setting TaskPVInstanceId to NULL. Variables, the instance
                // row, transport parameters and mail parameters are deleted, all limited to the
                // current domain.
                query = @"UPDATE PV.SyncDeviceHistory
                                            SET PV.SyncDeviceHistory.TaskPVInstanceId = NULL
                                            WHERE PV.SyncDeviceHistory.TaskPVInstanceId = @TaskPVInstanceId
                                            AND PV.SyncDeviceHistory.DomainId = @DomainId;

                                            DELETE PV.TaskPVInstance_Variable
                                            WHERE PV.TaskPVInstance_Variable.TaskPVInstanceId = @TaskPVInstanceId
                                            AND PV.TaskPVInstance_Variable.DomainId = @DomainId;

                                            DELETE PV.TaskPVInstance
                                            FROM PV.TaskPVInstance
                                            WHERE PV.TaskPVInstance.Id = @TaskPVInstanceId
                                            AND PV.TaskPVInstance.DomainId = @DomainId;

                                            DELETE PV.TaskPVInstanceTransportParameters
                                            WHERE PV.TaskPVInstanceTransportParameters.TaskPVInstanceId = @TaskPVInstanceId
                                            AND PV.TaskPVInstanceTransportParameters.DomainId = @DomainId;

                                            DELETE PV.TaskPVInstanceMailParams
                                            WHERE PV.TaskPVInstanceMailParams.TaskPVInstanceId = @TaskPVInstanceId
                                            AND PV.TaskPVInstanceMailParams.DomainId = @DomainId; ";
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = dalSession.CreateSqlCommand(query))
                {
                    command.SetParam("@TaskPVInstanceId", taskPVInstanceId);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    dalSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// DeleteTaskPVInstances
        /// </summary>
        /// <param name="taskPVInstanceIds">taskPVInstanceIds</param>
        /// <param name="connect">connect</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult DeleteTaskPVInstances(List<Guid> taskPVInstanceIds, ConnectBase connect)
        {
            // Deletes each listed instance through DeleteTaskPVInstance inside an outer session on
            // the same connect. Empty Guids are skipped, and an empty list merges nothing.
            ParameterHelper.CheckNullParameter(taskPVInstanceIds, "taskPVInstanceIds");
            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<TaskPVInstance>> dalSession = new DataAccessSession<SqlDataExceptionHandler<TaskPVInstance>>(connect, result))
            {
                foreach (Guid instanceId in taskPVInstanceIds)
                {
                    if (!instanceId.IsNullOrEmpty())
                    {
                        result.Merge(DeleteTaskPVInstance(instanceId, connect));
                    }
                }

                // The outer session is completed only when every merged deletion reported success.
                if (result.IsSuccess)
                {
                    dalSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// DeleteThirdTaskLog
        /// </summary>
        /// <param name="thirdIds">thirdIds</param>
        /// <param name="connect">connect to local database</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult DeleteThirdTaskLog(List<Guid> thirdIds, Connect connect)
        {
            // Deletes every task log linked to the given third ids, together with its business,
            // technical and synthetic detail rows. An empty list returns a new result without
            // opening a transaction or touching the database.
            ParameterHelper.CheckNullParameter(thirdIds, "ids");
            ParameterHelper.CheckNullParameter(connect, "connect");

            List<Guid> taskLogIds = null;
            BusinessResult result = new BusinessResult();
            if (thirdIds.Count > 0)
            {
                // A TransactionScope with Required joins an ambient transaction or starts a new
                // one. Disposing it without Complete rolls the work back.
                using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
                {
                    // A local connection is obtained from connect and released in the finally
                    // block, whether or not the body throws. The id lookup below runs on connect,
                    // and the deletions run on localConnect.
                    Connect localConnect = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        string getTaskPvLogIdsQuery = @"SELECT Id From PV.TaskPVLog
                                            WHERE PV.TaskPVLog.ThirdId IN (SELECT Id FROM @thirdIds) 
                                            AND PV.TaskPVLog.DomainId = @DomainId;";
                        using (SqlCommand cmdGetTaskLogIds = connect.CreateSqlCommand(getTaskPvLogIdsQuery))
                        {
                            cmdGetTaskLogIds.Parameters.Clear();
                            cmdGetTaskLogIds.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The third ids are passed as one Guid table parameter, so any number
                            // of ids fits in a single query.
                            cmdGetTaskLogIds.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                            using (SqlDataReader reader = cmdGetTaskLogIds.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // taskLogIds stays null when no log matches, which skips the
                                    // delete batch entirely.
                                    if (taskLogIds == null)
                                    {
                                        taskLogIds = new List<Guid>();
                                    }

                                    taskLogIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                                }
                            }
                        }

                        if (taskLogIds != null && taskLogIds.Count > 0)
                        {
                            // Detail tables are cleared before PV.TaskPVLog. The last statement
                            // deletes log rows by ThirdId rather than by the collected log ids, so
                            // it needs @thirdIds as well.
                            const string query = @"DELETE PV.TaskPVBusinessLog
                                                    WHERE PV.TaskPVBusinessLog.TaskPVLogId IN (SELECT Id FROM @taskLogIds) 
                                                    AND PV.TaskPVBusinessLog.DomainId = @DomainId;

                                               DELETE PV.TaskPVTechnicalLog
                                                    WHERE PV.TaskPVTechnicalLog.TaskPVLogId IN (SELECT Id FROM @taskLogIds) 
                                                    AND PV.TaskPVTechnicalLog.DomainId = @DomainId;

                                               DELETE PV.TaskPVBusinessSyntheticLog
                                                    WHERE PV.TaskPVBusinessSyntheticLog.TaskPVLogId IN (SELECT Id FROM @taskLogIds) 
                                                    AND PV.TaskPVBusinessSyntheticLog.DomainId = @DomainId;

                                               DELETE  PV.TaskPVLog 
                                                    WHERE PV.TaskPVLog.ThirdId IN (SELECT Id FROM @thirdIds) 
                                                    AND PV.TaskPVLog.DomainId = @DomainId;";
                            using (SqlCommand command = localConnect.CreateSqlCommand(query))
                            {
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@taskLogIds", taskLogIds));
                                command.ExecuteNonQuery();
                            }
                        }

                        // The scope is completed when result has no violations. An exception
                        // thrown earlier skips this call, so the scope is disposed uncompleted and
                        // its work is rolled back.
                        if (!result.HasViolations())
                        {
                            transaction.Complete();
                        }
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(localConnect, connect);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// DeleteTaskLogs
        /// </summary>
        /// <param name="taskPVLogIds">taskPvLogIds</param>
        /// <param name="connect">connection to database</param>
        /// <returns>
        /// BusinessResult
        /// </returns>
        public static BusinessResult DeleteTaskLogs(HashSet<Guid> taskPVLogIds, ConnectBase connect)
        {
            // Removes the given log rows and their business, technical and synthetic detail rows
            // in one batch, with the detail tables first and PV.TaskPVLog last.
            // DeleteTaskPVInstance calls it, and it can also be called directly with any set of
            // log ids.
            ParameterHelper.CheckNullParameter(taskPVLogIds, "taskPVLogIds");
            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<TaskPVCollection>> dalSession = new DataAccessSession<SqlDataExceptionHandler<TaskPVCollection>>(connect, result))
            {
                string query = @" DELETE PV.TaskPVBusinessLog
                                        WHERE PV.TaskPVBusinessLog.TaskPVLogId IN (SELECT Id FROM @TaskLogIds) 
                                        AND PV.TaskPVBusinessLog.DomainId = @DomainId;

                                        DELETE PV.TaskPVTechnicalLog
                                        WHERE PV.TaskPVTechnicalLog.TaskPVLogId IN (SELECT Id FROM @TaskLogIds) 
                                        AND PV.TaskPVTechnicalLog.DomainId = @DomainId;

                                        DELETE PV.TaskPVBusinessSyntheticLog
                                        WHERE PV.TaskPVBusinessSyntheticLog.TaskPVLogId IN (SELECT Id FROM @TaskLogIds) 
                                        AND PV.TaskPVBusinessSyntheticLog.DomainId = @DomainId;

                                        DELETE PV.TaskPVLog 
                                        WHERE PV.TaskPVLog.Id IN (SELECT Id FROM @TaskLogIds) 
                                        AND PV.TaskPVLog.DomainId = @DomainId;";

                using (Lanlavik.Data.SqlClient.DataAccessCommand command = dalSession.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // All log ids are sent as one Guid table parameter, alongside the parameter
                    // for the current domain id.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@taskLogIds", taskPVLogIds));
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    dalSession.Complete();
                }
            }

            return result;
        }
    }
}
