/*
 * Collects, per sync context, the primary keys of rows to synchronise into SQL Server temporary
 * tables (one per action), reads package ids back from them, drops them, and manages the
 * "ChangeTrackingContext" update triggers that the incremental queries rely on.
 * CreateSyncTrackingTable walks tables, versions and actions, and calls Execute for each
 * combination. Execute first runs the guarded CREATE TABLE built by
 * GetChangeTrackingTemporaryTableQuery and then the fill built by
 * GetChangeTrackingTemporaryTableDataQuery. Both statements go through ExecuteQuery, which binds
 * one shared parameter set, including the list of change tracking contexts to skip. Row counts
 * from the fills are summed, and every step's outcome is merged into one BusinessResult. The
 * trigger methods create, drop and check triggers whose names all start with the shared
 * CTTriggerName prefix.
 */
namespace Lanlavik.PV.Common.Sync
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.Database;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Sync;

    /// <summary>Sync Tracking service</summary>
    public static class SyncTrackingService
    {
        /// <summary>
        /// Prefix shared by trigger creation, dropping and lookup; each trigger is named
        /// "&lt;prefix&gt;_&lt;table&gt;" in schema PV, and the lookups match on the prefix
        /// followed by "_".
        /// </summary>
        private const string CTTriggerName = "ChangeTrackingContextTrigger";

        /// <summary>Create the SyncTracking table for the given syncContexts</summary>
        /// <param name="syncContext">Sync Context</param>
        /// <param name="addjoinCTTableQuery">Additional Join Ct Table Query</param>
        /// <param name="addfilterCTTableQueries">Additional filter Ct Table Queries</param>
        /// <param name="syncActions">Sync Actions</param>
        /// <returns>Number of lines inserted in the temp tables</returns>
        public static BusinessResult<int> CreateSyncTrackingTable(SyncContext syncContext, string addjoinCTTableQuery, Dictionary<SyncVersion, string> addfilterCTTableQueries, HashSet<SyncAction> syncActions)
        {
            // Running sum of the row counts reported by every fill statement, returned as the
            // result value.
            var totalTempLineCount = 0;
            BusinessResult<int> result = new BusinessResult<int>();
            BusinessResult<int> tempResult = null;
            IEnumerable<SyncVersion> localSyncVersions = null;
            SyncVersion newLocalSyncVersion = null;
            // Delete is kept out of the per-version loop because it runs once per table with a
            // merged version below; e.g. {Insert, Update, Delete} gives {Insert, Update} here.
            var syncActionsWithoutDelete = new HashSet<SyncAction>(syncActions.Where(x => x == SyncAction.Insert || x == SyncAction.Update));

            // With no table descriptions or no last versions nothing runs, and the result is a
            // success with value 0.
            if (syncContext.TableDescriptions != null && syncContext.LastVersions.Any())
            {
                foreach (TableDescription tableDescription in syncContext.TableDescriptions)
                {
                    foreach (SyncVersion syncVersion in syncContext.LastVersions)
                    {
                        // One Execute per table, version and action; e.g. 2 tables, 3 versions and
                        // Insert+Update give 12 create-then-fill calls.
                        foreach (var syncAction in syncActionsWithoutDelete)
                        {
                            tempResult = Execute(syncContext, syncAction, tableDescription, syncVersion, addjoinCTTableQuery, addfilterCTTableQueries);
                            // The loop carries on after a failing step; its outcome is folded into
                            // result and its count is still added.
                            result.Merge(tempResult);
                            totalTempLineCount += tempResult.Value;
                        }
                    }

                    // The delete pass runs once per table, whatever the number of last versions.
                    if (syncActions.Contains(SyncAction.Delete))
                    {
                        // Only incremental versions take part in working out the delete range.
                        localSyncVersions = syncContext.LastVersions.Where(item => item.SyncLoadingMode == SyncLoadingMode.Incremental);

                        if (localSyncVersions.Any())
                        {
                            // Uses the oldest starting version and the end version of the first
                            // entry carrying it; e.g. entries (40, end 90) and (25, end 60) give
                            // Version 25 and EndVersion 60.
                            var version = localSyncVersions.Min(item => item.Version);
                            var endVersion = localSyncVersions.First(item => item.Version == version).EndVersion;

                            newLocalSyncVersion = new SyncVersion()
                                                      {
                                                          Version = version,
                                                          EndVersion = endVersion,
                                                          SyncLoadingMode = SyncLoadingMode.Incremental
                                                      };
                        }
                        else
                        {
                            // With no incremental version the delete fill adds no statement for
                            // this mode, so only the delete temp table gets created.
                            newLocalSyncVersion = new SyncVersion()
                            {
                                SyncLoadingMode = SyncLoadingMode.TableReloading
                            };
                        }

                        // The delete pass goes through the same create-then-fill path as insert
                        // and update.
                        tempResult = Execute(syncContext, SyncAction.Delete, tableDescription, newLocalSyncVersion, addjoinCTTableQuery, addfilterCTTableQueries); ;
                        result.Merge(tempResult);
                        totalTempLineCount += tempResult.Value;
                    }
                }
            }

            // Set after all merges so the value is the total of every fill, not the last step's
            // value.
            result.Value = totalTempLineCount;
            return result;
        }

        /// <summary>Create the package Ids for the given syncContext</summary>
        /// <param name="syncContext">Sync Context</param>
        /// <param name="syncAction">Sync Action</param>
        /// <param name="query">Sql query</param>
        /// <returns>Hash of package Ids</returns>
        public static BusinessResult<HashSet<int>> CreatePackages(SyncContext syncContext, SyncAction syncAction, string query)
        {
            // An empty set is returned when the query is blank, and no database call is made then.
            var result = new BusinessResult<HashSet<int>>();
            result.Value = new HashSet<int>();

            // The caller's SQL runs first in the same batch, and the DISTINCT select then reads
            // the temp table it may have filled.
            if (!string.IsNullOrWhiteSpace(query))
            {
                // Same temp table name that the fill methods use for this context and action.
                var tempSyncTableName = SyncSqlQueryService.GetTempCTTable(syncContext, syncAction);

                query += string.Format(
                    CultureInfo.InvariantCulture,
                    @"
                SELECT DISTINCT PackageId 
                FROM {0}
                ",
                    tempSyncTableName);

                using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
                {
                    using (var cmd = scope.CreateSqlCommand(query))
                    {
                        // Only @DomainId is bound, so the caller's SQL may use that parameter but
                        // no other.
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", syncContext.SyncDomainId));

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The HashSet also drops any repeated id.
                                result.Value.Add(reader.GetValue<int>("PackageId"));
                            }
                        }
                    }

                    // The session is completed only when no error has been recorded on the result.
                    if (result.IsSuccess)
                    {
                        scope.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>Execute the query for creation of temp table</summary>
        /// <param name="syncContext">Sync Context</param>
        /// <param name="syncAction">Sync Action</param>
        /// <param name="tableDescription">Table Description</param>
        /// <param name="syncVersion">Sync Version</param>
        /// <param name="addjoinCTTableQuery">Additional Join Ct Table Query</param>
        /// <param name="addfilterCTTableQueries">Additional filter Ct Table Queries</param>
        /// <returns>Execute query result</returns>
        private static BusinessResult<int> Execute(SyncContext syncContext, SyncAction syncAction, TableDescription tableDescription, SyncVersion syncVersion, string addjoinCTTableQuery, Dictionary<SyncVersion, string> addfilterCTTableQueries)
        {
            BusinessResult<int> result = new BusinessResult<int>();
            // The table must exist before the INSERT of the fill can run, so the fill is attempted
            // only if creation succeeded.
            result.Merge(CreateChangeTrackingTemporaryTableQuery(syncContext, syncAction, tableDescription, syncVersion));

            if (result.IsSuccess)
            {
                BusinessResult<int> tempResult = FillChangeTrackingTemporaryTableQuery(syncContext, syncAction, tableDescription, syncVersion, addjoinCTTableQuery, addfilterCTTableQueries);
                result.Merge(tempResult);
                // The value comes from the fill alone; the creation statement's count is dropped.
                result.Value = tempResult.Value;
            }

            return result;
        }

        /// <summary>Creation of Change Tracking temporary table query</summary>
        /// <param name="syncContext">Sync Context</param>
        /// <param name="syncAction">Sync Action</param>
        /// <param name="tableDescription">Table Description</param>
        /// <param name="syncVersion">Sync version</param>
        /// <returns>Creation query result</returns>
        private static BusinessResult<int> CreateChangeTrackingTemporaryTableQuery(SyncContext syncContext, SyncAction syncAction, TableDescription tableDescription, SyncVersion syncVersion)
        {
            // Creation goes through ExecuteQuery so it gets the same session, error capture and
            // parameter set as the fill.
            return ExecuteQuery(GetChangeTrackingTemporaryTableQuery(syncContext, syncAction, tableDescription), syncContext, syncVersion, syncAction);
        }

        /// <summary>Fill "fill" Change Tracking temporary table query</summary>
        /// <param name="syncContext">Sync Context</param>
        /// <param name="syncAction">Sync Action</param>
        /// <param name="tableDescription">Table Description</param>
        /// <param name="syncVersion">Sync Version</param>
        /// <param name="addjoinCTTableQuery">Additional Join Ct Table Query</param>
        /// <param name="addfilterCTTableQueries">Additional filter Ct Table Queries</param>
        /// <returns>Execute query result</returns>
        private static BusinessResult<int> FillChangeTrackingTemporaryTableQuery(SyncContext syncContext, SyncAction syncAction, TableDescription tableDescription, SyncVersion syncVersion, string addjoinCTTableQuery, Dictionary<SyncVersion, string> addfilterCTTableQueries)
        {
            var finalResult = new BusinessResult<int>();

            // For concepts where IsNotDeletedSync holds, the delete temp table stays empty:
            // success with value 0 and no fill statement.
            if (SyncHelper.IsNotDeletedSync(syncContext.SyncConcept) && (syncAction == SyncAction.Delete))
            {
                return finalResult;
            }

            string addfilterCTTableQuery = null;
            string tempSyncTableName = SyncSqlQueryService.GetTempCTTable(syncContext, syncAction);
            string createVersionColumn;
            // Appended to each data statement so that SQL Server runs it with a degree of
            // parallelism of 1.
            string maxDopOption = " OPTION(MAXDOP 1)";

            // Inserts are bounded by the version at which a row was created, other actions by its
            // last change; e.g. a row created at 50 and updated at 80 is tested with 50 for Insert
            // and 80 for Update.
            if (syncAction == SyncAction.Insert)
            {
                createVersionColumn = "SYS_CHANGE_CREATION_VERSION";
            }
            else
            {
                createVersionColumn = "SYS_CHANGE_VERSION";
            }

            if (addfilterCTTableQueries != null)
            {
                // Matched on Id rather than on dictionary key equality, so a different SyncVersion
                // instance with the same Id still finds its filter; the first match wins.
                var key = addfilterCTTableQueries.Keys.FirstOrDefault(item => item.Id == syncVersion.Id);

                if (key != null)
                {
                    addfilterCTTableQuery = addfilterCTTableQueries[key];
                }
            }

            var tempResult = ExecuteQuery(GetChangeTrackingTemporaryTableDataQuery(syncAction, tableDescription, syncVersion, addjoinCTTableQuery, addfilterCTTableQuery, createVersionColumn, tempSyncTableName, maxDopOption), syncContext, syncVersion, syncAction);
            finalResult.Merge(tempResult);
            finalResult.Value = tempResult.Value;
            return finalResult;
        }

        /// <summary>Return Change Tracking temporary table query</summary>
        /// <param name="syncContext">Sync Context</param>
        /// <param name="syncAction">Sync Action</param>
        /// <param name="tableDescription">Table Description</param>
        /// <returns>Query</returns>
        private static string GetChangeTrackingTemporaryTableQuery(SyncContext syncContext, SyncAction syncAction, TableDescription tableDescription)
        {
            var tempSyncTableName = SyncSqlQueryService.GetTempCTTable(syncContext, syncAction);
            // Column definitions of the key columns, used as the temp table's key part.
            var primaryColumnsQuery = SqlQueryService.GetColumnIdsQuery(tableDescription.PrimaryColumns(), false);

            // With more than one key column besides DomainId, an identity ordering column goes
            // first; e.g. keys (DomainId, OrderId, LineNo) count 2 and get it, (DomainId, Id)
            // count 1 and do not.
            if (tableDescription.PrimaryColumns().Count(item => item.ColumnName != "DomainId") > 1)
            {
                primaryColumnsQuery = SqlQueryService.SyncOrderIdField + " int identity, " + primaryColumnsQuery;
            }

            // The temp table name depends only on context and action, so the OBJECT_ID guard keeps
            // an existing table and later tables and versions reuse it; the concept and context
            // info only appear inside the SQL comment.
            return string.Format(
            CultureInfo.InvariantCulture,
            @"
/* 
TABLE_SYNCHRO_TEMPORAIRE_[{1}]_COM 
{4} 
*/
IF OBJECT_ID('{0}') IS NULL 
CREATE TABLE {0}
(
    PackageId int NOT NULL,
    {2},
    DomainId int NOT NULL,
    PRIMARY KEY (PackageId, DomainId, {3})
) 
",
            tempSyncTableName,
            syncContext.SyncConcept,
            primaryColumnsQuery,
            SqlQueryService.GetSeparatedIdsQuery(tableDescription.PrimaryColumns().Select(item => item.ColumnName), false),
            SqlQueryService.AddContextInfo());
        }

        /// <summary>Return Change Tracking temporary table query</summary>
        /// <param name="syncAction">Sync Action</param>
        /// <param name="tableDescription">Table Description</param>
        /// <param name="syncVersion">Sync Version</param>
        /// <param name="addjoinCTTableQuery">Additional Join Ct Table Query</param>
        /// <param name="addfilterCTTableQuery">Additional filter Ct Table Queries</param>
        /// <param name="changeVersionColumn">Change Version Column</param>
        /// <param name="tempSyncTableName">Temp Sync Table Name</param>
        /// <param name="maxDopOption">Max Degree Of Parallelism option</param>
        /// <returns>Query</returns>
        private static string GetChangeTrackingTemporaryTableDataQuery(SyncAction syncAction, TableDescription tableDescription, SyncVersion syncVersion, string addjoinCTTableQuery, string addfilterCTTableQuery, string changeVersionColumn, string tempSyncTableName, string maxDopOption)
        {
            // Each branch below appends to this string, and a combination that matches no branch
            // leaves it empty.
            string result = string.Empty;

            // If the last version is 0 then we download all datas
            // If the local sync version is 0 then we download all datas too
            if (syncVersion.SyncLoadingMode == SyncLoadingMode.TableReloading || !tableDescription.IsChangeTrackingActivated)
            {
                // On a full reload only Insert produces rows, so the whole table lands in the
                // insert temp table, and Update and Delete add nothing here.
                if (syncAction == SyncAction.Insert)
                {
                    // Copies the key columns of every row of the domain, narrowed by the caller's
                    // optional join and filter; @PackageId is bound to 0 in ExecuteQuery.
                    result = string.Format(
                        CultureInfo.InvariantCulture,
                        @"INSERT INTO {0}
                    SELECT 
                        @PackageId, 
                        {2}, 
                        {1}.DomainId 
                    FROM {1}
                    {3}
                    WHERE {1}.DomainId = @DomainId 
                    {4}
                    {5}
                    ",
                        tempSyncTableName,
                        tableDescription.Name,
                        SqlQueryService.GetSeparatedIdsQuery(tableDescription.PrimaryColumns().Select(item => item.ColumnName), tableDescription.Name, false),
                        addjoinCTTableQuery,
                        addfilterCTTableQuery,
                        maxDopOption);

                    // If change tracking is active, there are already downloaded Add and deleted data
                    // so we must delete them from the temp table
                    if (tableDescription.IsChangeTrackingActivated)
                    {
                        // Removes rows that CHANGETABLE reports as changed after @CurrentVersion
                        // with the operation code bound for this action, matching each temp row to
                        // its change through the key columns.
                        result += string.Format(
                        CultureInfo.InvariantCulture,
                        @"
                        DELETE CTTemp FROM {0} CTTemp
                        INNER JOIN CHANGETABLE(CHANGES {1}, @CurrentVersion) CT 
                        ON ({2})
                        WHERE CTTemp.DomainId = @DomainId
                        AND CT.SYS_CHANGE_OPERATION = @OperationId 
                        {3}
                        ",
                        tempSyncTableName,
                        tableDescription.Name,
                        SqlQueryService.GetJoinIdsQuery(tableDescription.PrimaryColumns().Select(item => item.ColumnName), "CTTemp", "CT"),
                        maxDopOption);
                    }
                }
            }

            // Incremental insert and update read the keys from change tracking, then join back to
            // the source table.
            if (syncVersion.SyncLoadingMode == SyncLoadingMode.Incremental && tableDescription.IsChangeTrackingActivated && syncAction != SyncAction.Delete)
            {
                var additionalOperationIdCondition = string.Empty;
                if (syncAction == SyncAction.Insert)
                {
                    // With @LastSyncVersion 100, a row reported as an update whose creation
                    // version is 120 is also taken as an insert.
                    additionalOperationIdCondition = @" OR (CT.SYS_CHANGE_OPERATION = @UpdateOperationId AND CT.SYS_CHANGE_CREATION_VERSION > @LastSyncVersion) ";
                }
                else if (syncAction == SyncAction.Update)
                {
                    // The counterpart of the insert rule: the same row created at 120 is not
                    // listed as an update, while a row created at 90 is.
                    additionalOperationIdCondition = @" AND (CT.SYS_CHANGE_CREATION_VERSION IS NULL OR CT.SYS_CHANGE_CREATION_VERSION <= @LastSyncVersion) ";
                }

                // Keys that pass the version bound, the context exclusion and the operation test
                // go into a table variable; the INNER JOIN to the source table then drops rows
                // that no longer exist and applies the caller's join and filter before the insert.
                result += string.Format(
                    CultureInfo.InvariantCulture,
                    @"   
                        DECLARE @TableIdsFromCt AS TABLE({8});
                        INSERT INTO @TableIdsFromCt
                        SELECT {9} FROM CHANGETABLE(CHANGES {1}, @LastSyncVersion) CT
                        WHERE (CT.{5} IS NULL OR CT.{5} <= @CurrentVersion)
                        AND (CT.SYS_CHANGE_CONTEXT IS NULL OR CAST(CT.SYS_CHANGE_CONTEXT AS nvarchar(200)) NOT IN (SELECT code FROM @changeTrackinContexts))
                        AND (CT.SYS_CHANGE_OPERATION = @OperationId {7})
                        INSERT INTO {0}
                        SELECT @PackageId, {2}, {1}.DomainId FROM {1}
                        {3}
                        INNER JOIN @TableIdsFromCt AS IdsCt ON ({10})
                        WHERE {1}.DomainId = @DomainId
                        {4}
                        {6}
                        ",
                    tempSyncTableName,
                    tableDescription.Name,
                    SqlQueryService.GetSeparatedIdsQuery(tableDescription.PrimaryColumns().Select(item => item.ColumnName), tableDescription.Name, false),
                    addjoinCTTableQuery,
                    addfilterCTTableQuery,
                    changeVersionColumn,
                    maxDopOption,
                    additionalOperationIdCondition,
                    SqlQueryService.GetPrimaryColumsDefinition(tableDescription.PrimaryColumns()),
                    SqlQueryService.GetSeparatedIdsQuery(tableDescription.PrimaryColumns().Select(item => item.ColumnName), "CT", true),
                    SqlQueryService.GetJoinIdsQuery(tableDescription.PrimaryColumns().Select(item => item.ColumnName), "IdsCt", tableDescription.Name));
            }

            // Deleted rows are gone from the source table, so their keys come straight from
            // CHANGETABLE, and the caller's join and filter are not applied.
            if (syncVersion.SyncLoadingMode == SyncLoadingMode.Incremental && tableDescription.IsChangeTrackingActivated && syncAction == SyncAction.Delete)
            {
                // @EndSyncVersion 0 removes the upper bound; with EndVersion 60, deletes of rows
                // created at 60 or earlier, or with no known creation version, are kept.
                string additionalEndSyncVersionCondition = "AND (CT.SYS_CHANGE_CREATION_VERSION IS NULL OR @EndSyncVersion = 0 OR CT.SYS_CHANGE_CREATION_VERSION <= @EndSyncVersion)";
                // When DomainId is a key column, CHANGETABLE exposes it, so a change with no
                // context can be matched on its own domain.
                bool managecolumnHvar = tableDescription.Columns.Any(item => item.IsPrimaryKey && string.Equals(item.ColumnName, "DomainId", StringComparison.OrdinalIgnoreCase));
                // The CASE works out a deleted row's domain: with no context it uses CT.DomainId
                // or @DomainId; an excluded context gives -1; a context text longer than 37
                // characters gives its tail from the 38th character, which is compared to the int
                // @DomainId; anything else gives -1.
                result += string.Format(
                        CultureInfo.InvariantCulture,
                         @" 
                            INSERT INTO {0}
                            SELECT @PackageId, {2}, @DomainId FROM CHANGETABLE(CHANGES {1}, @LastSyncVersion) CT
                            WHERE (CT.{3} IS NULL OR CT.{3} <= @CurrentVersion)

                            AND (
                                CASE  
                                    WHEN CT.SYS_CHANGE_CONTEXT IS NULL THEN {6}
                                    WHEN CAST(CT.SYS_CHANGE_CONTEXT AS nvarchar(200)) IN (SELECT code FROM @changeTrackinContexts) THEN -1
                                    WHEN LEN(CAST(CT.SYS_CHANGE_CONTEXT AS nvarchar(200))) > 37 THEN 
                                        SUBSTRING(CAST(CT.SYS_CHANGE_CONTEXT AS nvarchar(200)), 38, LEN(CAST(CT.SYS_CHANGE_CONTEXT AS nvarchar(200))) - 37)
                                    ELSE -1
                                END
                                ) = @DomainId

                            AND CT.SYS_CHANGE_OPERATION = @OperationId 
                            {4}
                            {5}
                            ",
                        tempSyncTableName,
                        tableDescription.Name,
                        SqlQueryService.GetSeparatedIdsQuery(tableDescription.PrimaryColumns().Select(item => item.ColumnName), "CT", false),
                        changeVersionColumn,
                        additionalEndSyncVersionCondition,
                        maxDopOption,
                        managecolumnHvar ? "CT.DomainId" : "@DomainId");
            }

            // Ends the batch; when no branch applied, the statement is just this terminator.
            result += ";";

            return result;
        }

        /// <summary>Execute the query</summary>
        /// <param name="query">Query</param>
        /// <param name="syncContext">Sync Context</param>
        /// <param name="syncVersion">Sync Version</param>
        /// <param name="syncAction">Sync Action</param>
        /// <param name="connect">Connect</param>
        /// <returns>Query Result</returns>
        private static BusinessResult<int> ExecuteQuery(string query, SyncContext syncContext, SyncVersion syncVersion, SyncAction syncAction, ConnectBase connect = null)
        {
            BusinessResult<int> result = new BusinessResult<int>();
            DataAccessNonQueryResult res;

            // The exclusion list holds every name of SyncChangeTrackingContext plus an id built
            // from this context and the current domain; changes stamped with any of these are
            // skipped by the incremental queries.
            List<string> context = new List<string>();
            context.AddRange(Enum.GetNames(typeof(SyncChangeTrackingContext)));
            context.Add(SyncSqlQueryService.GetContextId(syncContext.ContextId, SqlQueryService.GetCurrentDomainId(true)));

            // Each statement runs in its own session, so the creation and the fill are completed
            // separately; a null connect is handed on as is.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    // Every statement gets the full parameter set, even the CREATE TABLE that uses
                    // none of it; a null version binds 0.
                    command.Parameters.Add(SqlQueryService.CreateLongParameter("@LastSyncVersion", syncVersion != null ? syncVersion.Version : 0));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@CurrentVersion", syncContext.CurrentVersion));
                    command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@changeTrackinContexts", context));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", syncContext.SyncDomainId));
                    // Every row written by these statements is tagged with package 0.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PackageId", 0));
                    // The action's data value is compared with SYS_CHANGE_OPERATION in the
                    // queries.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@OperationId", EnumHelper.GetDataValue(syncAction)));
                    command.Parameters.Add(SqlQueryService.CreateLongParameter("@EndSyncVersion", syncVersion != null ? syncVersion.EndVersion : 0));

                    if (syncAction == SyncAction.Insert)
                    {
                        // Only the insert query has the extra OR branch that tests the update
                        // operation code.
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@UpdateOperationId", EnumHelper.GetDataValue(SyncAction.Update)));
                    }

                    // Bound only when the statement text mentions it, so only caller-supplied
                    // filters that refer to it cause the table parameter to be built.
                    if (query.Contains("@FarmGroupIds") && syncVersion != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", syncVersion.FarmGroupIds.Select(item => item.Value).ToList()));
                    }

                    // 1200 seconds.
                    command.TimeOut = 1200; // 20 mn
                    res = command.ExecuteNonQuery();
                    // A zero or negative count from the command is stored as 0, so the totals
                    // upstream never decrease.
                    result.Value = res.CommandResult > 0 ? res.CommandResult : 0;
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Delete the temp Change Tracking tables
        /// </summary>
        /// <param name="syncConcept">Synchronization concept</param>
        /// <param name="tempId">temporary id</param>
        /// <param name="syncActions">Actions appliquées pour le sync</param>
        /// <returns>Execution business result</returns>
        public static BusinessResult DeleteTempCTTable(SyncConcept syncConcept, Guid tempId, HashSet<SyncAction> syncActions)
        {
            var result = new BusinessResult();
            var sql = string.Empty;

            // One guarded DROP per action, each in its own session; the name is built from the
            // concept, the action and tempId rather than from a SyncContext.
            foreach (SyncAction syncAction in syncActions)
            {
                string tempCTTable = SyncSqlQueryService.GetTempCTTable(syncConcept, syncAction, tempId);
                sql =
                    string.Format(
            CultureInfo.InvariantCulture,
            @"
/*
SUPPRESSION_TABLE_TEMP_{0}
{1}
*/
IF OBJECT_ID('{0}') IS NOT NULL 
DROP TABLE {0}
",
            tempCTTable,
            SqlQueryService.AddContextInfo());
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
                {
                    using (var command = session.CreateSqlCommand(sql))
                    {
                        command.ExecuteNonQuery();
                    }

                    // The session is completed only when no error has been recorded on the shared
                    // result.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Check that no ChangeTrackingContext trigger remains
        /// </summary>
        /// <returns>Execution business result</returns>
        public static BusinessResult CheckDeletedCTContextTriggers()
        {
            var result = new BusinessResult();
            // Looks for trigger objects ('TR') whose parent table is in schema PV and whose name
            // starts with the prefix.
            string sql = string.Format(
                CultureInfo.InvariantCulture,
                @"
            SELECT 1
                FROM sysobjects 
            INNER JOIN sys.tables t ON sysobjects.parent_obj = t.object_id 
            INNER JOIN sys.schemas s ON t.schema_id = s.schema_id 
            WHERE sysobjects.type = 'TR'
                AND s.name = 'PV'
                AND sysobjects.name LIKE '{0}_%'
            ",
                CTTriggerName);

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var command = session.CreateSqlCommand(sql))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        // A single row is enough to report the failure.
                        if (reader.Read())
                        {
                            // Adding the error also keeps the session below from being completed.
                            result.AddError(BusinessErrorKindsPV.SQL.NobodyDeleted, "Core.Sync.Message.UpgradeTriggerNotDeleted");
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
        /// Delete the trigger ChangeTrackingContext
        /// </summary>
        /// <returns>Execution business result</returns>
        public static BusinessResult DeleteChangeTrackingContextTriggers()
        {
            var result = new BusinessResult();
            // Reads the matching trigger names from sys.triggers.
            string sql = string.Format(CultureInfo.InvariantCulture, @"
SELECT name
FROM sys.triggers
WHERE name LIKE '{0}_%';", CTTriggerName);

            StringBuilder deleteTriggerCommandSB = new StringBuilder();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var command = session.CreateSqlCommand(sql))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // All DROP statements are collected into one batch, which runs after
                            // the reader is closed.
                            deleteTriggerCommandSB.AppendLine();
                            deleteTriggerCommandSB.AppendFormat(CultureInfo.InvariantCulture, "DROP TRIGGER [PV].[{0}];", reader.GetString(0));
                        }
                    }
                }

                // The second command is skipped when no trigger was found.
                if (deleteTriggerCommandSB.Length > 0)
                {
                    using (var command = session.CreateSqlCommand(deleteTriggerCommandSB.ToString()))
                    {
                        command.ExecuteNonQuery();
                    }
                }

                // The session is completed only when no error has been recorded on the result.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Drop the change tracking context triggers created for a sync contexts.
        /// </summary>
        /// <param name="syncContexts">Sync contexts.</param>
        /// <returns>Business result.</returns>
        public static BusinessResult DropChangeTrackingContextTriggers(List<SyncContext> syncContexts)
        {
            var result = new BusinessResult();
            var dropTriggerCommandSB = new StringBuilder();

            // A null or empty list returns success without opening a session.
            if (syncContexts != null && syncContexts.Any())
            {
                foreach (var syncContext in syncContexts)
                {
                    foreach (var tableDescription in syncContext.TableDescriptions)
                    {
                        // Only tables with change tracking get triggers from
                        // CreateChangeTrackingContextTriggers, so only those are dropped here.
                        if (tableDescription.IsChangeTrackingActivated)
                        {
                            // The IF EXISTS guard makes each drop a no-op when the trigger is
                            // already gone, so a table listed in several contexts is harmless.
                            dropTriggerCommandSB.AppendLine(string.Format(CultureInfo.InvariantCulture, @"
                        IF EXISTS (SELECT 1 FROM sys.triggers WHERE object_id = OBJECT_ID(N'[PV].[{0}_{1}]'))
                        DROP TRIGGER [PV].[{0}_{1}]
                        ", CTTriggerName, tableDescription.Name));
                        }
                    }
                }

                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
                {
                    if (dropTriggerCommandSB.Length > 0)
                    {
                        using (var command = session.CreateSqlCommand(dropTriggerCommandSB.ToString()))
                        {
                            command.ExecuteNonQuery();
                        }
                    }

                    // The session is completed only when no error has been recorded on the result.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Create the change tracking context triggers for a list of sync contexts.
        /// </summary>
        /// <param name="contextName">Context name set by application binaries.</param>
        /// <param name="syncContexts">Sync contexts.</param>
        /// <returns>Business result.</returns>
        public static BusinessResult CreateChangeTrackingContextTriggers(string contextName, List<SyncContext> syncContexts)
        {
            var result = new BusinessResult();
            var commands = new List<string>();
            // Distinct table names across all contexts; each name is removed after its first
            // occurrence, so at most one trigger is built per table.
            var managedTables = syncContexts.SelectMany(x => x.TableDescriptions).GroupBy(x => x.Name).Select(x => x.First().Name).ToList();
            // Single quotes are doubled so the name can sit inside the N'...' literal in the
            // trigger body.
            var escapedContextName = contextName?.Replace("'", "''");

            foreach (var syncContext in syncContexts)
            {
                foreach (var tableDescription in syncContext.TableDescriptions)
                {
                    // Only the first description carrying a given name decides: its name is
                    // removed below even when no trigger was built for it.
                    if (tableDescription.IsChangeTrackingActivated && managedTables.Contains(tableDescription.Name))
                    {
                        // The trigger body runs only while both the insert and the update temp
                        // tables of this context exist.
                        string addedTempTableName = SyncSqlQueryService.GetTempCTTable(syncContext, SyncAction.Insert);
                        string updatedTempTableName = SyncSqlQueryService.GetTempCTTable(syncContext, SyncAction.Update);
                        // Uses the first non-key column as the one the trigger sets again, or the
                        // key columns when the table has no other column.
                        var columnNames = tableDescription.OtherColumns().Take(1).Select(item => item.ColumnName);
                        if (!columnNames.Any())
                        {
                            columnNames = tableDescription.PrimaryColumns().Select(item => item.ColumnName);
                        }

                        // After any update, the trigger updates the same rows again under
                        // CHANGE_TRACKING_CONTEXT set to the context name. It only touches rows
                        // whose keys are in neither temp table, meaning every key column comes
                        // back NULL from both LEFT JOINs, so those changes carry that context.
                        commands.Add(string.Format(CultureInfo.InvariantCulture, @"
                        CREATE TRIGGER [PV].[{11}_{0}]
                        ON {0}
                        AFTER UPDATE
                        AS 
                        BEGIN
                            --Execution du trigger de mise en place de contexte auto
                            IF OBJECT_ID('{1}') IS NOT NULL AND OBJECT_ID('{2}') IS NOT NULL
                            BEGIN
                                DECLARE @originator_id varbinary(128)
                                SET @originator_id = CAST(N'{10}' AS varbinary(128));
                                WITH CHANGE_TRACKING_CONTEXT (@originator_id)

                                UPDATE {0}
                                SET {7}
                                FROM {0}
                                    INNER JOIN INSERTED ON {3}
                                    INNER JOIN DELETED ON {4}
                                    LEFT OUTER JOIN {1} ON {5}
                                    LEFT OUTER JOIN {2} ON {6}
                                WHERE ({8}) AND ({9})
                            END
                        END
                        ", tableDescription.Name, addedTempTableName, updatedTempTableName, SqlQueryService.GetJoinIdsQuery(tableDescription.PrimaryColumns().Select(item => item.ColumnName), tableDescription.Name, "INSERTED"), SqlQueryService.GetJoinIdsQuery(tableDescription.PrimaryColumns().Select(item => item.ColumnName), tableDescription.Name, "DELETED"), SqlQueryService.GetJoinIdsQuery(tableDescription.PrimaryColumns().Select(item => item.ColumnName), tableDescription.Name, addedTempTableName), SqlQueryService.GetJoinIdsQuery(tableDescription.PrimaryColumns().Select(item => item.ColumnName), tableDescription.Name, updatedTempTableName), SqlQueryService.GetUpdateSetColumnsQuery(columnNames, tableDescription.Name), string.Join(" AND ", tableDescription.PrimaryColumns().Select(item => item.ColumnName).Select(columnName => string.Format(CultureInfo.InvariantCulture, "{0}.{1} IS NULL ", addedTempTableName, columnName))), string.Join(" AND ", tableDescription.PrimaryColumns().Select(item => item.ColumnName).Select(columnName => string.Format(CultureInfo.InvariantCulture, "{0}.{1} IS NULL ", updatedTempTableName, columnName))), escapedContextName, CTTriggerName));
                    }

                    // Marks the table as handled whether or not a trigger was built for it.
                    managedTables.RemoveAll(x => string.Equals(x, tableDescription.Name));
                }
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                foreach (string command in commands)
                {
                    // After the first failure the remaining CREATE TRIGGER statements are skipped,
                    // and the session below is not completed.
                    if (result.IsSuccess)
                    {
                        using (var cmd = session.CreateSqlCommand(command))
                        {
                            cmd.ExecuteNonQuery();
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
    }
}
