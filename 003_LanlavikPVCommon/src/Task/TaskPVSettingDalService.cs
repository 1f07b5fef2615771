/*
 * Reads and writes rows of PV.TaskPVSetting, each holding an execution mode code and an
 * availability flag for one task, scoped by domain and optionally by third. The getters resolve a
 * task's setting in up to three scopes, taking the first value found: the current third's row in
 * the current domain (Collection level only), then the current domain's row with no third, then
 * the Lanlavik domain's row with no third. Found values are written onto the TaskPV objects the
 * caller passed in. The writers choose the scope from the PVContextLevel, and UpdateTaskPVSetting
 * turns into an AddTaskPVSetting call on the same connection when no row matched. All methods but
 * IsReferentialUpdateTaskEnablable call Complete on their DataAccessSession only while the
 * BusinessResult is still successful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;


namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// Holds no fields; every method takes its connection as an argument. The readers are static,
    /// while the writers are instance methods, and UpdateTaskPVSetting calls AddTaskPVSetting.
    /// </summary>
    public class TaskPVSettingDalService
    {
        /// <summary>
        /// TaskPVSetting Delete
        /// </summary>
        /// <param name="thirdIds"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult DeleteTaskPVSettings(List<Guid> thirdIds, ConnectBase connect)
        {
            // A null list is rejected before any session is opened. An empty list still opens a
            // session but deletes nothing, because the IN over an empty table parameter matches no
            // row.
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");

            string queryText;


            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandlerTask> session = new DataAccessSession<SqlDataExceptionHandlerTask>(connect, result))
            {
                // Deletes every setting row of the given thirds in the current domain, for any
                // task. Rows whose ThirdId is NULL are never removed here, because NULL never
                // satisfies IN.
                queryText = " DELETE PV.TaskPVSetting\r\n" +
                                  "                                  WHERE PV.TaskPVSetting.DomainId = @DomainId\r\n                                  AND PV.TaskPVSetting.ThirdId IN (Select id FROM @thirdIds);";
                using (DataAccessCommand command = session.CreateSqlCommand(queryText))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    // The ids go in as a table-valued parameter, so any number of thirds is
                    // handled by one statement.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                    command.ExecuteNonQuery();
                }

                // The session was built with result, so errors from the command show up in it;
                // Complete is reached only when none occurred.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// TaskPVSetting Get
        /// </summary>
        /// <param name="level"></param>
        /// <param name="taskPV"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public static BusinessResult<TaskPV> GetTaskPVSetting(PVContextLevel level, TaskPV taskPV, ConnectBase connect)
        {
            // Resolves the setting of one task in place: result.Value is the caller's own TaskPV,
            // so ExecutionMode and IsAvailable may already have changed on that object when the
            // result reports a failure.
            ParameterHelper.CheckNullParameter(taskPV, "taskPV");

            string queryText;
            string queryThirdUpdateText;

            Guid currentThird;

            BusinessResult<TaskPV> result = new BusinessResult<TaskPV>();

            result.Value = taskPV;

            using (DataAccessSession<SqlDataExceptionHandlerTask> session = new DataAccessSession<SqlDataExceptionHandlerTask>(connect, result))
            {
                queryText = " SELECT PV.TaskPVSetting.TaskPVExecutionModeCode as TaskPVExecutionModeCode,\r\n                                                       PV.TaskPVSetting.IsAvailable as IsAvailable\r\n" +
                                                "                                                FROM PV.TaskPVSetting\r\n                                                WHERE PV.TaskPVSetting.TaskPVId = @TaskPVId\r\n                                                AND PV.TaskPVSetting.DomainId = @DomainId\r\n                                                AND PV.TaskPVSetting.ThirdId = @ThirdId";

                queryThirdUpdateText = " SELECT PV.TaskPVSetting.TaskPVExecutionModeCode as TaskPVExecutionModeCode,\r\n                                                         PV.TaskPVSetting.IsAvailable as IsAvailable\r\n" +
                                                      "                                                  FROM PV.TaskPVSetting\r\n                                                  WHERE PV.TaskPVSetting.TaskPVId = @TaskPVId\r\n                                                  AND PV.TaskPVSetting.DomainId = @DomainId\r\n                                                  AND PV.TaskPVSetting.ThirdId IS NULL";

                // Only the Collection level can use a third-specific row; every other level goes
                // straight to the domain-wide lookups below.
                if (level == PVContextLevel.Collection)
                {
                    // The third is read on the session's connection. On failure the method returns
                    // at once, leaving the using block without Complete.
                    currentThird = PVContextService.GetCurrentThird(session.Connection, result);
                    if (result.IsSuccess == false)
                    {
                        return result;
                    }
                    // With a null or empty third no third-specific row can apply, so this pass is
                    // skipped and the domain-wide pass below decides.
                    if (GuidHelper.IsNullOrEmpty(currentThird) == false)
                    {
                        //On interroge si la mutualisation est desactivée
                        using (DataAccessCommand command = session.CreateSqlCommand(queryText))
                        {
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            command.SetParam("@TaskPVId", taskPV.Id);
                            command.SetParam("@ThirdId", currentThird);

                            using (DataAccessReaderResult reader = command.ExecuteReader())
                            {
                                if (result.IsSuccess)
                                {
                                    while (reader.Read())
                                    {
                                        {
                                            string taskPVExecutionModeCode = reader.GetStringValue("TaskPVExecutionModeCode");
                                            // A row with a null or empty code is ignored, so
                                            // ExecutionMode stays None and the domain-wide pass
                                            // still runs. When several rows match, the last one
                                            // read wins.
                                            if (string.IsNullOrEmpty(taskPVExecutionModeCode) == false)
                                            {
                                                result.Value.ExecutionMode = EnumHelperPV.EnumValueOf<TaskPVExecutionMode>(taskPVExecutionModeCode);
                                                result.Value.IsAvailable = reader.GetValue<short>("IsAvailable");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The fallback is gated on ExecutionMode being None, so a TaskPV that arrives with
                // a mode already set at a non-Collection level reads nothing at all. Example: at
                // Collection level with no third row, a current-domain row with no third gives the
                // mode; without one, the Lanlavik domain's row is read; without that either,
                // ExecutionMode stays None.
                if (result.Value.ExecutionMode == TaskPVExecutionMode.None)
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(queryThirdUpdateText))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        command.SetParam("@TaskPVId", taskPV.Id);

                        using (DataAccessReaderResult reader = command.ExecuteReader())
                        {
                            if (result.IsSuccess)
                            {
                                while (reader.Read())
                                {
                                    {
                                        string taskPVExecutionModeCode = reader.GetStringValue("TaskPVExecutionModeCode");
                                        // Every matching row overwrites both fields; the query has
                                        // no ORDER BY, so with several rows the last one returned
                                        // decides.
                                        result.Value.ExecutionMode = EnumHelperPV.EnumValueOf<TaskPVExecutionMode>(taskPVExecutionModeCode);
                                        result.Value.IsAvailable = reader.GetValue<short>("IsAvailable");
                                    }
                                }
                            }
                        }

                        //si rien n'est trouvé en DomainId alors on cherche un réglagetablette par défaut 
                        if (result.Value.ExecutionMode == TaskPVExecutionMode.None)
                        {
                            // The same command text is run again with only the domain parameter
                            // swapped for the Lanlavik domain id. @ThirdId stays out because this
                            // query filters on ThirdId IS NULL.
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVId", taskPV.Id));
                            using (DataAccessReaderResult reader = command.ExecuteReader())
                            {
                                if (result.IsSuccess)
                                {
                                    while (reader.Read())
                                    {
                                        {
                                            // This is the last scope. If no row matches here, the
                                            // task comes back with ExecutionMode None and
                                            // IsAvailable as the caller passed it.
                                            string taskPVExecutionModeCode = reader.GetStringValue("TaskPVExecutionModeCode");
                                            result.Value.ExecutionMode = EnumHelperPV.EnumValueOf<TaskPVExecutionMode>(taskPVExecutionModeCode);
                                            result.Value.IsAvailable = reader.GetValue<short>("IsAvailable");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Complete is reached only when no pass reported an error into result.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }


        /// <summary>
        /// TaskPVSetting Get
        /// </summary>
        /// <param name="level"></param>
        /// <param name="taskPVs"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public static BusinessResult<List<TaskPV>> GetTaskPVSettings(PVContextLevel level, List<TaskPV> taskPVs, ConnectBase connect)
        {
            // Batch form of GetTaskPVSetting: every TaskPV in the list is updated in place, and
            // result.Value is the caller's own list.
            ParameterHelper.CheckNullParameter(taskPVs, "taskPVs");

            string queryText;
            string queryThirdUpdateText;

            Guid currentThird;
            TaskPV currentTaskPV;
            List<Guid> taskPVIds;

            BusinessResult<List<TaskPV>> result = new BusinessResult<List<TaskPV>>();

            result.Value = taskPVs;

            // Ids are collected once and sent to each pass as a table parameter, so the whole list
            // is resolved with at most three queries. Duplicate ids do no harm to the query, but
            // only the first item with a given id is ever filled.
            taskPVIds = taskPVs.Select(item => item.Id).ToList();

            using (DataAccessSession<SqlDataExceptionHandlerTask> session = new DataAccessSession<SqlDataExceptionHandlerTask>(connect, result))
            {
                queryText = " SELECT PV.TaskPVSetting.TaskPVExecutionModeCode as TaskPVExecutionModeCode,\r\n                                                       PV.TaskPVSetting.IsAvailable as IsAvailable,\r\n                                                       PV.TaskPVSetting.TaskPVId\r\n" +
                                                "                                                FROM PV.TaskPVSetting\r\n                                                WHERE PV.TaskPVSetting.TaskPVId IN (Select id FROM @TaskPVIds)\r\n                                                AND PV.TaskPVSetting.DomainId = @DomainId\r\n                                                AND PV.TaskPVSetting.ThirdId = @ThirdId";

                queryThirdUpdateText = " SELECT PV.TaskPVSetting.TaskPVExecutionModeCode as TaskPVExecutionModeCode,\r\n                                                         PV.TaskPVSetting.IsAvailable as IsAvailable,\r\n                                                         PV.TaskPVSetting.TaskPVId\r\n" +
                                                      "                                                  FROM PV.TaskPVSetting\r\n                                                  WHERE PV.TaskPVSetting.TaskPVId IN (Select id FROM @TaskPVIds)\r\n                                                  AND PV.TaskPVSetting.DomainId = @DomainId\r\n                                                  AND PV.TaskPVSetting.ThirdId IS NULL";


                if (level == PVContextLevel.Collection)
                {
                    // Same early return as the single-task method: a failed third lookup leaves
                    // the session without Complete.
                    currentThird = PVContextService.GetCurrentThird(session.Connection, result);
                    if (result.IsSuccess == false)
                    {
                        return result;
                    }

                    if (GuidHelper.IsNullOrEmpty(currentThird) == false)
                    {
                        //On interroge si la mutualisation est desactivée
                        using (DataAccessCommand command = session.CreateSqlCommand(queryText))
                        {
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@TaskPVIds", taskPVIds));
                            command.SetParam("@ThirdId", currentThird);

                            using (DataAccessReaderResult dataReader = command.ExecuteReader())
                            {
                                if (result.IsSuccess)
                                {
                                    while (dataReader.Read())
                                    {
                                        // Each row is matched back to its item by a linear search
                                        // of the list, with GetGuidValue read for every item
                                        // compared, so the cost grows with rows times items.
                                        currentTaskPV = taskPVs.Where(item => item.Id == dataReader.GetGuidValue("TaskPVId")).FirstOrDefault();
                                        // The None check makes the first value found win. An item
                                        // already set by the caller, by an earlier row, or by an
                                        // earlier pass is never overwritten, which gives the
                                        // third's row priority over the current domain and the
                                        // current domain over the Lanlavik domain.
                                        if ((currentTaskPV != null) && (currentTaskPV.ExecutionMode == TaskPVExecutionMode.None))
                                        {
                                            string taskPVExecutionModeCode = dataReader.GetStringValue("TaskPVExecutionModeCode");
                                            // A row with an empty code leaves the item at None, so
                                            // a later pass can still fill it.
                                            if (string.IsNullOrEmpty(taskPVExecutionModeCode) == false)
                                            {
                                                currentTaskPV.ExecutionMode = EnumHelperPV.EnumValueOf<TaskPVExecutionMode>(taskPVExecutionModeCode);
                                                currentTaskPV.IsAvailable = dataReader.GetValue<short>("IsAvailable");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                // Unlike the single-task method, this pass and the Lanlavik pass always run, even
                // when every item is already resolved; the per-row None check keeps the values
                // found earlier.
                using (DataAccessCommand command = session.CreateSqlCommand(queryThirdUpdateText))
                {
                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@TaskPVIds", taskPVIds));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        if (result.IsSuccess)
                        {
                            while (dataReader.Read())
                            {
                                currentTaskPV = taskPVs.Where(item => item.Id == dataReader.GetGuidValue("TaskPVId")).FirstOrDefault();
                                // Items resolved by the third pass are skipped here, so a
                                // domain-wide row never overrides a third's row.
                                if ((currentTaskPV != null) && (currentTaskPV.ExecutionMode == TaskPVExecutionMode.None))
                                {
                                    string taskPVExecutionModeCode = dataReader.GetStringValue("TaskPVExecutionModeCode");
                                    if (string.IsNullOrEmpty(taskPVExecutionModeCode) == false)
                                    {
                                        currentTaskPV.ExecutionMode = EnumHelperPV.EnumValueOf<TaskPVExecutionMode>(taskPVExecutionModeCode);
                                        currentTaskPV.IsAvailable = dataReader.GetValue<short>("IsAvailable");
                                    }
                                }
                            }
                        }
                    }

                    //si rien n'est trouvé en DomainId alors on cherche un réglagetablette par défaut 
                    command.Parameters.Clear();

                    // Third pass, over the Lanlavik domain's domain-wide rows. It fills only items
                    // still at None after the two earlier passes.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                    // The table parameter is added again because Clear above removed it along with
                    // the domain parameter.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@TaskPVIds", taskPVIds));
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        if (result.IsSuccess)
                        {
                            while (dataReader.Read())
                            {
                                currentTaskPV = taskPVs.Where(item => item.Id == dataReader.GetGuidValue("TaskPVId")).FirstOrDefault();
                                // Example: for tasks A and B, where A got a mode from its third
                                // row and B has no row in the current domain, only B can take a
                                // value from the Lanlavik domain here.
                                if ((currentTaskPV != null) && (currentTaskPV.ExecutionMode == TaskPVExecutionMode.None))
                                {
                                    string taskPVExecutionModeCode = dataReader.GetStringValue("TaskPVExecutionModeCode");
                                    if (string.IsNullOrEmpty(taskPVExecutionModeCode) == false)
                                    {
                                        currentTaskPV.ExecutionMode = EnumHelperPV.EnumValueOf<TaskPVExecutionMode>(taskPVExecutionModeCode);
                                        currentTaskPV.IsAvailable = dataReader.GetValue<short>("IsAvailable");
                                    }
                                }
                            }
                        }
                    }
                }
                // Complete is reached only when none of the passes reported an error.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }


        /// <summary>
        /// TaskPVSetting Update
        /// </summary>
        /// <param name="level"></param>
        /// <param name="taskPV"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult UpdateTaskPVSetting(PVContextLevel level, TaskPV taskPV, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(taskPV, "taskPV");

            string queryText = string.Empty;

            BusinessResult result = new BusinessResult();

            // Starts at -1, a count no UPDATE reports, so the insert branch below depends only on
            // the value the command returns.
            int nbLineUpdated = -1;

            Guid? currentThird = null;

            using (DataAccessSession<SqlDataExceptionHandlerTask> session = new DataAccessSession<SqlDataExceptionHandlerTask>(connect, result))
            {

                // The WHERE clause targets the same scope AddTaskPVSetting inserts into, so an
                // update that matches nothing can become an insert of that row.
                queryText = " UPDATE PV.TaskPVSetting\r\n" +
                                              "                                              SET PV.TaskPVSetting.TaskPVExecutionModeCode = @TaskPVExecutionModeCode,\r\n                                                  PV.TaskPVSetting.IsAvailable = @IsAvailable\r\n                                              WHERE PV.TaskPVSetting.TaskPVId = @TaskPVId\r\n                                              AND PV.TaskPVSetting.DomainId = @DomainId";

                if (level == PVContextLevel.Collection)
                {
                    // The Collection level updates only the current third's row.
                    queryText += " AND PV.TaskPVSetting.ThirdId = @ThirdId; ";
                }
                else
                {
                    // Every other level updates the domain-wide row, the one with no third.
                    queryText += " AND PV.TaskPVSetting.ThirdId IS NULL; ";
                }

                if (level == PVContextLevel.Collection)
                {
                    // The third is needed only for the Collection filter. On failure the method
                    // returns before running any command.
                    currentThird = PVContextService.GetCurrentThird(session.Connection, result);
                    if (result.IsSuccess == false)
                    {
                        return result;
                    }
                }

                using (DataAccessCommand command = session.CreateSqlCommand(queryText))
                {
                    command.Parameters.Clear();

                    // The Lanlavik level writes into the Lanlavik domain, which the getters read
                    // last; every other level writes into the current domain.
                    if (level != PVContextLevel.Lanlavik)
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                    }

                    command.SetParam("@TaskPVId", taskPV.Id);
                    // IsAvailable is sent as int, though the getters read it back as short. The
                    // mode is stored as its string code, the reverse of the EnumValueOf conversion
                    // the getters use.
                    command.SetParam("@IsAvailable", (int)taskPV.IsAvailable);
                    command.SetParam("@TaskPVExecutionModeCode", EnumHelperPV.StringValueOf(taskPV.ExecutionMode));

                    if (level == PVContextLevel.Collection)
                    {
                        // @ThirdId is set only at Collection level, the only case where the query
                        // text names it.
                        command.SetParam("@ThirdId", currentThird);
                    }

                    nbLineUpdated = command.ExecuteNonQuery().CommandResult;
                }


                // Zero rows means no setting exists yet in this scope, so one is inserted.
                // Example: a first Collection-level save for a third updates 0 rows, gets a fresh
                // TaskPVSettingId and inserts a row carrying that third; the next save updates
                // that row (1 row) and inserts nothing.
                if (result.IsSuccess && (nbLineUpdated == 0))
                {
                    //Il n'existe pas d'enregistrement encore pour le Tiers courant alors on passe en insert
                    taskPV.TaskPVSettingId = Guid.NewGuid();
                    // Add receives the session's connection, so the insert joins this session. It
                    // looks up the current third again on that connection.
                    BusinessResult addResult = AddTaskPVSetting(level, taskPV, session.Connection);
                    if (addResult.IsSuccess == false)
                    {
                        // A failed insert returns its own result and leaves this session without
                        // Complete; the update's result is not merged with it.
                        return addResult;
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
        /// Methode de verification de la possibilité de mettre à jour les référentiels depuis la PV.
        /// </summary>
        /// <returns>Booléen (Si : true alors en ne peut mettre à jour les référentiels en DELETE/INSERT,
        ///                     si false, il est nécessaire de faire un UPDATE pour mettre à jour les référentiels)</returns>
        public static BusinessResult<bool> IsReferentialUpdateTaskEnablable(ConnectBase connect)
        {
            // Defaults to true; any single row returned sets it to false, and further rows change
            // nothing.
            BusinessResult<bool> result = new BusinessResult<bool> { Value = true };


            using (DataAccessSession<SqlDataExceptionHandlerTask> session = new DataAccessSession<SqlDataExceptionHandlerTask>(connect, result))
            {
                // Looks for a user with login 'settings' in a domain whose name starts with
                // SETTING, since the LIKE pattern is a prefix match.
                string queryText = @"SELECT U.Id
FROM PV.Users U
INNER JOIN IP.Domain D ON D.Id = U.DomainId
WHERE U.Login = 'settings' AND D.Name like 'SETTING%'";

                // The query runs only while result is still successful after the session was
                // opened with it.
                if (result.IsSuccess)
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(queryText))
                    {
                        using (DataAccessReaderResult dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                result.Value = false;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// TaskPVSetting Add
        /// </summary>
        /// <param name="level"></param>
        /// <param name="taskPV"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult AddTaskPVSetting(PVContextLevel level, TaskPV taskPV, ConnectBase connect)
        {
            // The row id is taken from taskPV.TaskPVSettingId, which the caller must set
            // beforehand; UpdateTaskPVSetting assigns a new Guid just before calling here.
            ParameterHelper.CheckNullParameter(taskPV, "taskPV");

            string queryText = string.Empty;

            BusinessResult result = new BusinessResult();

            // Stays null except at Collection level, so rows added at other levels have no third,
            // which are the rows the getters' domain-wide queries read.
            Guid? currentThird = null;

            using (DataAccessSession<SqlDataExceptionHandlerTask> session = new DataAccessSession<SqlDataExceptionHandlerTask>(connect, result))
            {
                queryText = " INSERT INTO PV.TaskPVSetting(\r\n                                                                Id,\r\n                                                                TaskPVId,\r\n                                                                TaskPVExecutionModeCode,\r\n                                                                IsAvailable,\r\n                                                                DomainId,\r\n                                                                ThirdId)\r\n                                                            VALUES(\r\n                                                                @Id,\r\n                                                                @TaskPVId,\r\n                                                                @TaskPVExecutionModeCode,\r\n                                                                @IsAvailable,\r\n                                                                @DomainId,\r\n                                                                @ThirdId);";

                if (level == PVContextLevel.Collection)
                {
                    // The third comes from the connection's context. A failure returns before the
                    // INSERT is built.
                    currentThird = PVContextService.GetCurrentThird(session.Connection, result);
                    if (result.IsSuccess == false)
                    {
                        return result;
                    }
                }

                using (DataAccessCommand command = session.CreateSqlCommand(queryText))
                {
                    command.Parameters.Clear();

                    // The Lanlavik level writes into the Lanlavik domain, which is the last fallback
                    // scope read by the getters. Every other level writes into the current domain.
                    if (level != PVContextLevel.Lanlavik)
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                    }
                    command.SetParam("@Id", taskPV.TaskPVSettingId);
                    command.SetParam("@TaskPVId", taskPV.Id);
                    command.SetParam("@TaskPVExecutionModeCode", EnumHelperPV.StringValueOf(taskPV.ExecutionMode));
                    command.SetParam("@IsAvailable", (int)taskPV.IsAvailable);
                    // Set on every call, with null outside Collection level, because the INSERT
                    // names @ThirdId unconditionally.
                    command.SetParam("@ThirdId", currentThird);

                    // The return value is not used; failures reach result through the session it
                    // was built with.
                    command.ExecuteNonQuery();
                }

                // Complete is reached only when the insert reported no error.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
    }
}
