/*
 * Reads task log entries of the business or synthetic kind from SQL Server and rebuilds them as
 * trees of BusinessLine objects, grouped into one BusinessLog per root entry. The public loaders
 * all go through the private LoadBusinessLogs. It picks a subquery that selects TaskPVLog ids,
 * either by one log id or by task kind and current third. It then runs a recursive CTE whose sort
 * key places every child after its parent, and walks the ordered rows with a depth-to-last-line
 * dictionary. For sync-receive logs it can also flag the matching device history as displayed, in
 * the same transaction. A static helper reads the root synthetic entry id and the highest order
 * number for a task instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using System.Globalization;
using Lanlavik.Progiciel.Data;
using System.Transactions;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.Report
{
    /// <summary>
    /// Derives from ServiceBase and implements IBusinessLogService. SQL errors are reported through
    /// BusinessResult messages instead of being thrown.
    /// </summary>
    public class BusinessLogService : ServiceBase, IBusinessLogService
    {

        #region public

        /// <summary>
        /// Loads every log of the given kind for the current third, with no log id. For SyncReceive
        /// with displayOnlyVisible set, it returns only logs not yet shown and then flags them as
        /// shown.
        /// </summary>
        public BusinessResult<List<BusinessLog>> LoadBusinessLogs(LogKinds logKind, bool displayOnlyVisible, TaskPVKind taskPVKind)
        {
            ParameterHelper.CheckNullParameter(taskPVKind, "taskPVKind");
            return LoadBusinessLogs(logKind, null, displayOnlyVisible, taskPVKind);
        }

        /// <summary>
        /// Loads the log tree for a single TaskPVLog id. Passing TaskPVKind.None has no effect on
        /// the query, because a non-empty id selects the id-only subquery, and no history update
        /// runs for that kind.
        /// </summary>
        public BusinessResult<BusinessLog> LoadBusinessLog(LogKinds logKind, Guid taskPVLogId)
        {
            ParameterHelper.CheckNullParameter(taskPVLogId, "taskPVLogId");
            var result = new BusinessResult<BusinessLog>();
            var searchResult = LoadBusinessLogs(logKind, taskPVLogId, true, TaskPVKind.None);
            // Returns null, not an empty result, when the query failed or found no rows. Otherwise
            // it returns the merged messages and the first log built.
            if (searchResult.Value != null && searchResult.Value.Any())
            {
                result.Merge(searchResult);
                // Only the first BusinessLog is kept. More than one exists only when the rows
                // contain several entries without ParentId.
                result.Value = searchResult.Value[0];
                return result;
            }
            return null;
        }

        /// <summary>
        /// Loads each id through its own query and its own transaction, then concatenates the logs
        /// in the order of the ids. An empty id list yields a result whose Value stays null.
        /// </summary>
        public BusinessResult<List<BusinessLog>> LoadBusinessLogs(LogKinds logKind, List<Guid> taskPVLogIds)
        {
            ParameterHelper.CheckNullParameter(taskPVLogIds, "taskPVLogIds");
            var result = new BusinessResult<List<BusinessLog>>();

            foreach (var id in taskPVLogIds)
            {
                var searchResult = LoadBusinessLogs(logKind, id, true, TaskPVKind.None);

                // One id with no rows makes the whole call return null, dropping the logs already
                // gathered for earlier ids.
                if (searchResult.Value != null && searchResult.Value.Any())
                {
                    // The list is created only on the first id that returns logs.
                    if (result.Value == null)
                        result.Value = new List<BusinessLog>();
                    result.Merge(searchResult);
                    result.Value.AddRange(searchResult.Value);
                }
                else
                    return null;
            }
            return result;
        }

        #endregion

        #region private

        /// <summary>
        /// Core loader. A non-empty taskPVLogId takes precedence over taskPVKind; otherwise
        /// taskPVKind selects which task logs are read. displayOnlyVisible only matters for the
        /// receive kinds, where it filters, and for SyncReceive, where it also triggers the update.
        /// </summary>
        private BusinessResult<List<BusinessLog>> LoadBusinessLogs(LogKinds logKind, Guid? taskPVLogId, bool displayOnlyVisible, TaskPVKind taskPVKind)
        {
            BusinessResult<List<BusinessLog>> result = new BusinessResult<List<BusinessLog>>();
            // The log that rows are currently appended to. It is replaced each time a root row
            // arrives.
            BusinessLog currentBusinessLog = null;
            BusinessLine line = null;
            var currentDepth = 0;
            var oldDepth = 0;
            // Maps a depth (InfoLevel) to the last line read at that depth, so a deeper row finds
            // its parent line without looking up ParentId.
            Dictionary<int, BusinessLine> dictDepth = new Dictionary<int, BusinessLine>();
            var thirdResult = new BusinessResult();
            // The current third is needed by the kind-based subqueries. If resolving it fails, the
            // method returns before opening a connection, with Value left null.
            var currentThirdId = PVContextService.GetCurrentThird(null, thirdResult);
            result.Merge(thirdResult);
            if (!result.IsSuccess)
                return result;

            // The read and the optional history update share one transaction, committed only by
            // scope.Complete().
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope())
            using (var connect = new Connect())
            {
                connect.Open();

                // whereTaskPvLogId is a subquery in parentheses that returns TaskPVLog ids. It is
                // pasted after IN at several places in the SQL below, so every variant must stay a
                // complete parenthesised SELECT.
                var whereTaskPvLogId = string.Empty;
                if (!GuidHelper.IsNullOrEmpty(taskPVLogId))
                    whereTaskPvLogId = @"(SELECT Id
                                                FROM PV.TaskPVLog
                                                WHERE Id = @TaskPVLogId
                                                AND DomainId = @DomainId)";
                else
                {
                    // Non-receive kinds: every log of tasks whose kind code matches, restricted to
                    // the current third and domain.
                    if (taskPVKind != TaskPVKind.SyncReceive && taskPVKind != TaskPVKind.AsynReceive)
                        whereTaskPvLogId = @"(SELECT PV.TaskPVLog.Id
                                                FROM PV.TaskPVLog
                                                INNER JOIN PV.TaskPVInstance ON PV.TaskPVInstance.Id = PV.TaskPVLog.TaskPVInstanceId 
                                                    AND PV.TaskPVInstance.DomainId = PV.TaskPVLog.DomainId
                                                INNER JOIN PV.TaskPV ON PV.TaskPV.Id = PV.TaskPVInstance.TaskPVId 
                                                    AND PV.TaskPV.DomainId = PV.TaskPVInstance.DomainId
                                                WHERE PV.TaskPV.TaskPVKindCode = @TaskPVKindCode
                                                AND PV.TaskPVLog.ThirdId = @ThirdId
                                                AND PV.TaskPVLog.DomainId = @DomainId)";
                    else
                    {
                        // Receive kinds also require a SyncDeviceHistory row for the task
                        // instance, which is what makes the HasBeenDisplay filter possible.
                        whereTaskPvLogId = @"(SELECT PV.TaskPVLog.Id
                                                FROM PV.TaskPVLog
                                                INNER JOIN PV.TaskPVInstance ON PV.TaskPVInstance.Id = PV.TaskPVLog.TaskPVInstanceId 
                                                    AND PV.TaskPVInstance.DomainId = PV.TaskPVLog.DomainId
                                                INNER JOIN PV.TaskPV ON PV.TaskPV.Id = PV.TaskPVInstance.TaskPVId 
                                                INNER JOIN PV.SyncDeviceHistory ON PV.SyncDeviceHistory.TaskPVInstanceId = PV.TaskPVInstance.Id
                                                    AND PV.SyncDeviceHistory.DomainId = PV.TaskPVInstance.DomainId
                                                WHERE PV.TaskPV.TaskPVKindCode = @TaskPVKindCode
                                                AND PV.TaskPVLog.ThirdId = @ThirdId ";
                        // With displayOnlyVisible set, only instances whose history has not yet
                        // been displayed are kept.
                        if (displayOnlyVisible)
                            whereTaskPvLogId += " AND PV.SyncDeviceHistory.HasBeenDisplay = 0 ";

                        // The subquery's closing parenthesis is appended here, after the optional
                        // filter.
                        whereTaskPvLogId += " AND PV.TaskPVLog.DomainId = @DomainId) ";
                    }
                }

                // {0} is the log table, {1} and {2} the column lists of the anchor and recursive
                // parts. @MinInfoLevel is the smallest InfoLevel among the selected logs, and rows
                // at that level are the roots. COMPTEUR is a text sort key. A root gets its
                // InfoLevel and its rank by Id, each padded to four digits: InfoLevel 1 and rank 3
                // give 0001.0003. A child appends its InfoLevel, OrderLog and rank, giving e.g.
                // 0001.0003.0002.0005.0001. Ordering by TaskPVLogId then COMPTEUR lists each
                // parent just before its descendants, which the reader loop depends on.
                var sql = @"DECLARE @MinInfoLevel int;
                                    SET @MinInfoLevel =
                                    (SELECT
                                        MIN(PV.{0}.InfoLevel)
                                    FROM
                                        PV.{0} 
                                        INNER JOIN PV.TaskPVLog  ON PV.TaskPVLog.Id = PV.{0}.TaskPVLogId
                                    WHERE
                                        PV.TaskPVLog.Id IN " + whereTaskPvLogId + @"
                                        AND
                                        PV.TaskPVLog.DomainId = @DomainId);
                                        
                                    WITH TaskTree
                                    AS
                                    (
                                        -- On récupère les données du 1er niveau
                                        SELECT
                                             {1}
                                             cast((RIGHT('0000' + (CAST(PV.{0}.InfoLevel as varchar(100))),4) + '.' + RIGHT('0000' + (cast((rank() over (order by PV.{0}.Id)) as varchar(100))),4)) as varchar(100)) AS COMPTEUR
                                        FROM
                                            PV.{0}
                                            INNER JOIN PV.TaskPVLog ON PV.TaskPVLog.Id = PV.{0}.TaskPVLogId
                                        WHERE
                                            PV.{0}.InfoLevel = @MinInfoLevel
                                            AND
                                            PV.TaskPVLog.Id IN " + whereTaskPvLogId + @"
                                            AND
                                            PV.TaskPVLog.DomainId = @DomainId

                                        UNION ALL
                                                                                    
                                            -- On récupère les données avec un parentId du 1er niveau
                                            SELECT
                                                {2}
                                                cast((COMPTEUR + '.' +    RIGHT('0000' + (CAST(Child.InfoLevel as varchar(100))), 4) + '.' + RIGHT('0000' + (CAST(Child.OrderLog as varchar(100))), 4) + '.' + RIGHT('0000' + (cast((rank() over (order by Child.Id)) as varchar(100))), 4)) as varchar(100)) AS COMPTEUR
                                            FROM
                                                PV.{0} AS Child  
                                                INNER JOIN TaskTree ON Child.ParentId = TaskTree.Id
                                                INNER JOIN PV.TaskPVLog ON PV.TaskPVLog.Id = TaskTree.TaskPVLogId
                                            WHERE
                                                PV.TaskPVLog.Id IN " + whereTaskPvLogId + @"
                                                AND
                                                PV.TaskPVLog.DomainId = @DomainId                                                                                
                                        )

                                        SELECT *
                                        FROM TaskTree
                                        ORDER by TaskPVLogId, COMPTEUR ";

                // These stay empty unless logKind is Business or Synthetic.
                var property1 = "";
                var property2 = "";
                var property3 = "";

                // Both column lists end with a comma because COMPTEUR follows them in the SELECT.
                if (logKind == LogKinds.Business)
                {
                    property1 = "TaskPVBusinessLog";
                    property2 = @"   PV.TaskPVBusinessLog.Id ,
                                            PV.TaskPVBusinessLog.Name,
                                            PV.TaskPVBusinessLog.TaskPVLogId,
                                            PV.TaskPVBusinessLog.OrderLog,
                                            PV.TaskPVBusinessLog.InfoLevel,
                                            PV.TaskPVBusinessLog.ParentId,
                                            PV.TaskPVBusinessLog.DomainId,";
                    property3 = @"   Child.Id,
                                            Child.Name,
                                            Child.TaskPVLogId,
                                            Child.OrderLog,
                                            Child.InfoLevel,
                                            Child.ParentId,
                                            Child.DomainId,";
                }

                // Synthetic logs add TaskPVTechnicalLogStateId, which is read back below to choose
                // an icon.
                if (logKind == LogKinds.Synthetic)
                {
                    property1 = "TaskPVBusinessSyntheticLog";
                    property2 = @"   PV.TaskPVBusinessSyntheticLog.Id ,
                                            PV.TaskPVBusinessSyntheticLog.Name,
                                            PV.TaskPVBusinessSyntheticLog.TaskPVLogId,
                                            PV.TaskPVBusinessSyntheticLog.OrderLog,
                                            PV.TaskPVBusinessSyntheticLog.InfoLevel,
                                            PV.TaskPVBusinessSyntheticLog.ParentId,
                                            PV.TaskPVBusinessSyntheticLog.TaskPVTechnicalLogStateId,
                                            PV.TaskPVBusinessSyntheticLog.DomainId,";
                    property3 = @"   Child.Id,
                                            Child.Name,
                                            Child.TaskPVLogId,
                                            Child.OrderLog,
                                            Child.InfoLevel,
                                            Child.ParentId,
                                            Child.TaskPVTechnicalLogStateId,
                                            Child.DomainId,";
                }

                // The subquery text is concatenated before string.Format runs, so it must contain
                // no braces.
                sql = string.Format(CultureInfo.InvariantCulture, sql, property1, property2, property3);

                try
                {
                    using (var command = connect.CreateSqlCommand(sql))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // Parameters match the subquery variant. The id variant needs only
                        // @TaskPVLogId, the kind variants need @TaskPVKindCode and @ThirdId, and
                        // all variants use @DomainId.
                        if (!GuidHelper.IsNullOrEmpty(taskPVLogId))
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVLogId", taskPVLogId.Value));
                        else
                        {
                            // The kind is compared as its string code against
                            // PV.TaskPV.TaskPVKindCode.
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@TaskPVKindCode", EnumHelperPV.StringValueOf(taskPVKind), false));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", currentThirdId));
                        }

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            // Value becomes an empty list once the query has run, so a query with
                            // no rows gives an empty list rather than null.
                            result.Value = new List<BusinessLog>();
                            while (reader.Read())
                            {
                                line = new BusinessLine();
                                line.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                line.ParentId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ParentId");
                                line.TaskPVLogId = SqlQueryService.GetGuidFromDataReader(reader, "TaskPVLogId");
                                line.Text = SqlQueryService.GetStringFromDataReader(reader, "Name");

                                // Synthetic rows carry a technical state that is turned into an
                                // icon name. Business rows leave TechnicalLogState and Image
                                // unset.
                                if (logKind == LogKinds.Synthetic)
                                {
                                    line.TechnicalLogState = EnumHelper.GetValueOfEnum<TaskPVTechnicalLogState>(SqlQueryService.GetIntFromDataReader(reader, "TaskPVTechnicalLogStateId"));
                                    line.Image = GetImageName(line.TechnicalLogState);
                                }

                                // A row without ParentId starts a new BusinessLog, and depth
                                // tracking is reset so lines never attach across logs. The first
                                // row always starts one.
                                if (currentBusinessLog == null || GuidHelper.IsNullOrEmpty(line.ParentId))
                                {
                                    currentBusinessLog = new BusinessLog();
                                    currentBusinessLog.ManageIndent = true;
                                    currentBusinessLog.TaskPVLogId = line.TaskPVLogId;
                                    currentBusinessLog.Lines = new List<BusinessLine>();
                                    if (logKind == LogKinds.Synthetic)
                                    {
                                        line.TechnicalLogState = EnumHelper.GetValueOfEnum<TaskPVTechnicalLogState>(SqlQueryService.GetIntFromDataReader(reader, "TaskPVTechnicalLogStateId"));
                                        line.Image = GetImageName(line.TechnicalLogState);
                                    }
                                    result.Value.Add(currentBusinessLog);
                                    dictDepth = new Dictionary<int, BusinessLine>();
                                    currentDepth = 0;
                                    oldDepth = 0;
                                }

                                // InfoLevel is used directly as the line's depth in the tree.
                                currentDepth = SqlQueryService.GetIntFromDataReader(reader, "InfoLevel");

                                if (currentDepth < oldDepth)
                                {
                                    for (int i = oldDepth + 1; i <= currentDepth; i++)
                                        dictDepth.Remove(i);
                                }

                                // Lines at depth 1 go straight into the log's Lines.
                                if (currentDepth == 1)
                                {
                                    currentBusinessLog.Lines.Add(line);
                                    dictDepth.Add(currentDepth, line);
                                    oldDepth = currentDepth;
                                }
                                else
                                {
                                    // A deeper line is attached to the last line read one level
                                    // up, which the COMPTEUR order makes its parent. Example:
                                    // depths 1 A, 2 B, 3 C, 2 D give A→B→C and A→D, and D replaces
                                    // B as the depth-2 entry.
                                    if (dictDepth[currentDepth - 1].Lines == null)
                                        dictDepth[currentDepth - 1].Lines = new List<BusinessLine>();
                                    // Replacing the entry keeps dictDepth at this depth pointing
                                    // to the most recent line, which later deeper rows attach to.
                                    if (dictDepth.ContainsKey(currentDepth))
                                        dictDepth.Remove(currentDepth);
                                    dictDepth[currentDepth - 1].Lines.Add(line);
                                    dictDepth.Add(currentDepth, line);
                                    oldDepth = currentDepth;
                                }
                            }
                        }
                        // Only for SyncReceive with displayOnlyVisible set: the device history
                        // rows behind the logs just read get HasBeenDisplay = 1, so the next such
                        // call skips them. The update reuses the same subquery and therefore the
                        // same parameters. It runs before Complete, so it commits or rolls back
                        // together with the read.
                        if (taskPVKind == TaskPVKind.SyncReceive && displayOnlyVisible)
                        {
                            var sqlUpdateSynchroHistory = @"UPDATE PV.SyncDeviceHistory 
                                                            SET HasBeenDisplay = 1 FROM PV.SyncDeviceHistory
                                                            INNER JOIN PV.TaskPVLog ON PV.TaskPVLog.TaskPVInstanceId = PV.SyncDeviceHistory.TaskPVInstanceId
                                                                                   AND PV.TaskPVLog.DomainId = PV.SyncDeviceHistory.DomainId
                                                            WHERE PV.TaskPVLog.Id IN " + whereTaskPvLogId + @" 
                                                            AND PV.SyncDeviceHistory.DomainId = @DomainId";
                            using (var commandSynchroHistory = connect.CreateSqlCommand(sqlUpdateSynchroHistory))
                            {
                                commandSynchroHistory.Parameters.Clear();
                                commandSynchroHistory.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                commandSynchroHistory.Parameters.Add(SqlQueryService.CreateStringParameter("@TaskPVKindCode", EnumHelperPV.StringValueOf(taskPVKind), false));
                                commandSynchroHistory.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", currentThirdId));
                                commandSynchroHistory.ExecuteNonQuery();
                            }

                        }
                        // Reached only when both commands succeeded. Otherwise the scope is
                        // disposed without Complete and the transaction rolls back.
                        scope.Complete();
                    }
                }
                catch (SqlException sqlEx)
                {
                    // The SQL error is recorded in result instead of being thrown. Value may then
                    // be null or partly filled.
                    new SqlDataExceptionHandler<object>().Analyze(sqlEx, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Maps a technical state to an icon resource name. Any state other than Valid, Warning or
        /// Cancel gives null.
        /// </summary>
        private static string GetImageName(TaskPVTechnicalLogState technicalLogState)
        {
            switch (technicalLogState)
            {
                case TaskPVTechnicalLogState.Valid:
                    return "IconeValide";
                case TaskPVTechnicalLogState.Warning:
                    return "IconeAvertissement";
                case TaskPVTechnicalLogState.Cancel:
                    return "IconeAnnuler";
                default:
                    return null;
            }
        }

        #endregion

        #region Partie thématique Humidimetrie

        /*
         * Récupère l'identifiant du titre du synthétique et le dernier ordre utilisé
         */
        public static BusinessResult<SyntheticLogInfo> GetSyntheticLogInfo(Guid taskPVInstanceId, Connect connect)
        {
            // Uses the caller's connection when one is given, otherwise a local one from
            // DalHelper. The transaction scope option is also taken from DalHelper based on
            // connect.
            BusinessResult<SyntheticLogInfo> searchResultInfo = null;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = null;
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    searchResultInfo = new BusinessResult<SyntheticLogInfo> { Value = new SyntheticLogInfo() };

                    // The title is the synthetic entry without ParentId for the task instance.
                    // Only the first row read is used, and TitleId keeps its default when there is
                    // no such row.
                    var getTitleSynthetic = @"SELECT PV.TaskPVBusinessSyntheticLog.Id AS TitleId
                                        FROM PV.TaskPVBusinessSyntheticLog
                                        INNER JOIN PV.TaskPVLog ON PV.TaskPVLog.Id = PV.TaskPVBusinessSyntheticLog.TaskPVLogId
                                                                        AND PV.TaskPVLog.DomainId = PV.TaskPVBusinessSyntheticLog.DomainId
                                        WHERE PV.TaskPVBusinessSyntheticLog.DomainId = @DomainId
                                        AND PV.TaskPVLog.TaskPVInstanceId = @TaskPVInstanceId
                                        AND PV.TaskPVBusinessSyntheticLog.ParentId IS NULL;";

                    using (var command = connectLocal.CreateSqlCommand(getTitleSynthetic))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstanceId));
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                searchResultInfo.Value.TitleId = SqlQueryService.GetGuidFromDataReader(reader, "TitleId");
                            }
                        }
                    }

                    // Highest OrderLog among the instance's synthetic entries, so a caller can
                    // number new entries after it.
                    var sqlServerDateTimeNow = @"  SELECT MAX(PV.TaskPVBusinessSyntheticLog.OrderLog) AS LastOrder
                                            FROM PV.TaskPVBusinessSyntheticLog
                                            INNER JOIN PV.TaskPVLog ON PV.TaskPVLog.Id = PV.TaskPVBusinessSyntheticLog.TaskPVLogId
                                                                        AND PV.TaskPVLog.DomainId = PV.TaskPVBusinessSyntheticLog.DomainId
                                            WHERE PV.TaskPVBusinessSyntheticLog.DomainId = @DomainId
                                            AND PV.TaskPVLog.TaskPVInstanceId = @TaskPVInstanceId";

                    using (var command = connectLocal.CreateSqlCommand(sqlServerDateTimeNow))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVInstanceId", taskPVInstanceId));
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                searchResultInfo.Value.LastOrder = SqlQueryService.GetIntFromDataReader(reader, "LastOrder");
                            }
                        }
                    }
                    // Commits only if no error was recorded. A SqlException skips this line and
                    // the scope rolls back.
                    if (searchResultInfo.IsSuccess)
                        scope.Complete();
                }
                catch (SqlException sqlEx)
                {
                    // The error is recorded in searchResultInfo rather than thrown.
                    new SqlDataExceptionHandler<object>().Analyze(sqlEx, searchResultInfo);
                }
                finally
                {
                    // DalHelper is given both connections and decides whether connectLocal is
                    // disposed, depending on whether the caller supplied one.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            return searchResultInfo;
        }

        /// <summary>
        /// Instance entry point that passes no connection, so the static method opens and disposes
        /// its own. The Guid is passed on as the task instance id.
        /// </summary>
        public BusinessResult<SyntheticLogInfo> GetSyntheticLogInfo(Guid taskPVLogId)
        {
            return GetSyntheticLogInfo(taskPVLogId, null);
        }

        #endregion
    }
}
