/*
 * Reads and writes the per-concept synchronisation version rows and a sync server's context id
 * through SQL commands run in data access sessions. Every method records errors in a
 * BusinessResult it hands to its session, and it calls Complete only when that result still
 * reports success. The version reads all go through LoadSyncVersions, and the per-row writes go
 * through WriteSyncVersions. The task-kind updates go through ExecuteForTaskKind, which joins
 * version rows to the synchronisations and tasks of their server. Rows are matched on server,
 * domain and concept, and each concept is split further by nullable farm group, with null standing
 * for the common data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// The versions synchronised so far, per sync server, domain, concept and farm group (PV.ConceptLastSyncVersions:
    /// the first commit's SQL names its SyncServerId, DomainId, ConceptId, FarmGroupId, LastClientSyncVersion and
    /// LastServerSyncVersion; the end versions' columns are named here after <see cref="SyncVersions"/>), and the
    /// context id of a sync server (PV.SyncServer.ContextId).
    /// </summary>
    public partial class SynchroDalService
    {
        private const string FarmGroupCondition = "((@FarmGroupId IS NULL AND FarmGroupId IS NULL) OR FarmGroupId = @FarmGroupId)";

        /// <summary>The versions each task of a synchronisation synchronised so far, by task id.</summary>
        public BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetLastSynchronizationVersions(Synchronization synchronization, SyncFilter syncFilter)
        {
            // Both the synchronisation and its task list are checked before the loop. This is
            // because every task is read through them.
            ParameterHelper.CheckNullParameter(synchronization, "synchronization");
            ParameterHelper.CheckNullParameter(synchronization.Tasks, "synchronization.Tasks");
            BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> result = new BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>>();
            result.Value = new Dictionary<Guid, HashSet<SyncVersions>>();
            // No connection is passed here. Each LoadSyncVersions call then gets this session's
            // connection, so all the task reads share it.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            {
                foreach (SyncTask task in synchronization.Tasks)
                {
                    // The domain is taken per task from SyncHelper, so tasks of one
                    // synchronisation may read different domains. The indexer overwrites on a
                    // repeated task id, so the last task with that id wins.
                    result.Value[task.Id] = LoadSyncVersions(synchronization.SyncServerId, SyncHelper.GetSyncDomainId(synchronization, task), task.Concept, session.Connection, result);
                }
                // The loop runs for every task even after a read has recorded a failure in the
                // shared result. Any failure at all leaves the session uncompleted, while the
                // dictionary still holds sets for every task.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>Splits versions of a concept into those a row holds already (by farm group) and the others.</summary>
        public static BusinessResult<GetExistingSynchronizationVersionsResult> GetExistingSynchronizationVersions(Guid syncServerId, SyncConcept concept, HashSet<SyncVersions> syncVersions, ConnectBase connect)
        {
            BusinessResult<GetExistingSynchronizationVersionsResult> result = new BusinessResult<GetExistingSynchronizationVersionsResult>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // Unlike GetLastSynchronizationVersions, this read always uses the current domain
                // id rather than a task's domain.
                HashSet<SyncVersions> stored = LoadSyncVersions(syncServerId, SqlQueryService.GetCurrentDomainId(true), concept, session.Connection, result);
                // Only farm groups are compared, not version numbers. For example, stored farm
                // groups {null, A} and input {null, B} give Existing [null] and NotExisting [B].
                HashSet<Guid?> storedFarmGroupIds = new HashSet<Guid?>(stored.Select(item => item.FarmGroupId));
                // The split keys on farm group alone, which is the same key the UPDATE below uses
                // in its FarmGroupCondition. An input entry in Existing therefore has a row that
                // the UPDATE can reach.
                result.Value = new GetExistingSynchronizationVersionsResult
                {
                    ExistingSyncVersions = syncVersions.Where(item => storedFarmGroupIds.Contains(item.FarmGroupId)).ToList(),
                    NotExistingSyncVersions = syncVersions.Where(item => !storedFarmGroupIds.Contains(item.FarmGroupId)).ToList()
                };
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>Writes the versions of a concept's rows already kept.</summary>
        public static BusinessResult UpdateSynchronizationVersions(Guid syncServerId, SyncConcept concept, List<SyncVersions> syncVersions, ConnectBase connect)
        {
            // One UPDATE runs per list entry, matched on server, domain, concept and farm group.
            // An entry with no matching row changes nothing.
            return WriteSyncVersions(@"UPDATE PV.ConceptLastSyncVersions
SET LastClientSyncVersion = @LastClientSyncVersion, EndClientSyncVersion = @EndClientSyncVersion,
    LastServerSyncVersion = @LastServerSyncVersion, EndServerSyncVersion = @EndServerSyncVersion
WHERE SyncServerId = @SyncServerId AND DomainId = @DomainId AND ConceptId = @ConceptId AND " + FarmGroupCondition + ";",
                syncServerId, concept, syncVersions, connect);
        }

        /// <summary>Adds the rows of a concept's versions not kept yet.</summary>
        public static BusinessResult AddSynchronizationVersions(Guid syncServerId, SyncConcept concept, List<SyncVersions> syncVersions, ConnectBase connect)
        {
            // Each entry becomes one new row, with all four versions taken from the entry. The
            // server, domain and concept are the same for every row.
            return WriteSyncVersions(@"INSERT INTO PV.ConceptLastSyncVersions
    (SyncServerId, DomainId, ConceptId, FarmGroupId, LastClientSyncVersion, EndClientSyncVersion, LastServerSyncVersion, EndServerSyncVersion)
VALUES (@SyncServerId, @DomainId, @ConceptId, @FarmGroupId, @LastClientSyncVersion, @EndClientSyncVersion, @LastServerSyncVersion, @EndServerSyncVersion);",
                syncServerId, concept, syncVersions, connect);
        }

        /// <summary>The context id a sync server's writes are made under (empty when it has none yet).</summary>
        public BusinessResult<Guid> GetContextId(Guid syncServerId)
        {
            // The row is looked up in the domain that CreateDomainIdParameter supplies for
            // @DomainId.
            BusinessResult<Guid> result = new BusinessResult<Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            using (DataAccessCommand command = session.CreateSqlCommand("SELECT ContextId FROM PV.SyncServer WHERE Id = @SyncServerId AND DomainId = @DomainId;"))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncServerId", syncServerId));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                using (DataAccessScalarResult value = command.ExecuteScalar())
                {
                    // When the server has no row in that domain, or its ContextId is NULL, the
                    // result is Guid.Empty rather than null.
                    result.Value = value.CommandResultAsGuid ?? Guid.Empty;
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>Keeps the context id of a sync server.</summary>
        public BusinessResult UpdateContextId(Guid syncServerId, Guid contextId)
        {
            BusinessResult result = new BusinessResult();
            // Only the row of the given server in the domain that @DomainId supplies is changed.
            // When no such row exists, nothing is written.
            SqlQueryService.ExecuteNonQuery("UPDATE PV.SyncServer SET ContextId = @ContextId WHERE Id = @SyncServerId AND DomainId = @DomainId;", null, result,
                SqlQueryService.CreateGuidParameter("@ContextId", contextId),
                SqlQueryService.CreateGuidParameter("@SyncServerId", syncServerId),
                SqlQueryService.CreateDomainIdParameter());
            return result;
        }

        /// <summary>The last server version a concept of a farm group (null: the common data) was synchronised to, whatever the server.</summary>
        public static BusinessResult<long?> GetServerSyncVersion(int conceptId, Guid? farmGroupId, ConnectBase connect)
        {
            BusinessResult<long?> result = new BusinessResult<long?>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            using (DataAccessCommand command = session.CreateSqlCommand("SELECT MAX(LastServerSyncVersion) FROM PV.ConceptLastSyncVersions WHERE DomainId = @DomainId AND ConceptId = @ConceptId AND " + FarmGroupCondition + ";"))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", conceptId));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", farmGroupId));
                using (DataAccessScalarResult value = command.ExecuteScalar())
                {
                    // MAX yields NULL when no row matches. The value is kept nullable rather than
                    // defaulted to 0, unlike GetLastServerSynchronizationVersion.
                    result.Value = value.CommandResultAsLong;
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>The last server version a concept was synchronised to by the synchronisations of a task kind (0 when none).</summary>
        public static BusinessResult<int> GetLastServerSynchronizationVersion(TaskPVKind taskPVKind, SyncConcept concept)
        {
            BusinessResult<int> result = new BusinessResult<int>();
            // A version row counts only when its server has a synchronisation whose task, of the
            // same id, has the given kind code. Farm groups are not filtered, so the maximum spans
            // all of them.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            using (DataAccessCommand command = session.CreateSqlCommand(@"SELECT MAX(CLSV.LastServerSyncVersion)
FROM PV.ConceptLastSyncVersions CLSV" + TaskKindJoin + @"
WHERE CLSV.DomainId = @DomainId AND CLSV.ConceptId = @ConceptId AND T.TaskPVKindCode = @TaskPVKindCode;"))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", (int)concept));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@TaskPVKindCode", taskPVKind.GetDataValue()));
                using (DataAccessScalarResult value = command.ExecuteScalar())
                {
                    // With no matching row, MAX gives NULL, which becomes 0 here. For example, a
                    // concept never synchronised by tasks of that kind reads as 0.
                    result.Value = value.CommandResultAsInt ?? 0;
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>Sets the server version a concept of a farm group (null: the common data) is synchronised to, for the synchronisations of a task kind.</summary>
        public static BusinessResult UpdateServerSyncVersion(int conceptId, Guid? farmGroupId, long serverSyncVersion, string taskPVKindCode, ConnectBase connect)
        {
            // Every server with a synchronisation of this task kind has its row for this concept
            // and farm group set to the same version. Unlike the per-server writes above, this
            // update is not limited to one server.
            return ExecuteForTaskKind(@"UPDATE CLSV SET LastServerSyncVersion = @Version
FROM PV.ConceptLastSyncVersions CLSV" + TaskKindJoin + @"
WHERE CLSV.DomainId = @DomainId AND T.TaskPVKindCode = @TaskPVKindCode AND CLSV.ConceptId = @ConceptId
    AND ((@FarmGroupId IS NULL AND CLSV.FarmGroupId IS NULL) OR CLSV.FarmGroupId = @FarmGroupId);", taskPVKindCode, connect,
                SqlQueryService.CreateLongParameter("@Version", serverSyncVersion),
                SqlQueryService.CreateIntParameter("@ConceptId", conceptId),
                SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", farmGroupId));
        }

        /// <summary>Sets the client version every concept of the synchronisations of a task kind is synchronised to.</summary>
        public static BusinessResult UpdateClientSyncVersions(long clientSyncVersion, string taskPVKindCode, ConnectBase connect)
        {
            // No concept or farm group filter is applied here. Every version row of every server
            // reached through the task-kind join takes the same client version.
            return ExecuteForTaskKind(@"UPDATE CLSV SET LastClientSyncVersion = @Version
FROM PV.ConceptLastSyncVersions CLSV" + TaskKindJoin + @"
WHERE CLSV.DomainId = @DomainId AND T.TaskPVKindCode = @TaskPVKindCode;", taskPVKindCode, connect,
                SqlQueryService.CreateLongParameter("@Version", clientSyncVersion));
        }

        /// <summary>Sets the end versions (server and client) of every concept of the synchronisations of a task kind.</summary>
        public static BusinessResult UpdateEndSyncVersions(long endServerSyncVersion, long endClientSyncVersion, string taskPVKindCode, ConnectBase connect)
        {
            // Both end versions are written in one statement, across every concept and farm group
            // of the servers reached through the join.
            return ExecuteForTaskKind(@"UPDATE CLSV SET EndServerSyncVersion = @EndServerSyncVersion, EndClientSyncVersion = @EndClientSyncVersion
FROM PV.ConceptLastSyncVersions CLSV" + TaskKindJoin + @"
WHERE CLSV.DomainId = @DomainId AND T.TaskPVKindCode = @TaskPVKindCode;", taskPVKindCode, connect,
                SqlQueryService.CreateLongParameter("@EndServerSyncVersion", endServerSyncVersion),
                SqlQueryService.CreateLongParameter("@EndClientSyncVersion", endClientSyncVersion));
        }

        /// <summary>The synchronisations (PV.Synchronization, whose id is its task's) and their tasks, joined to the versions of their server.</summary>
        private const string TaskKindJoin = @"
INNER JOIN PV.Synchronization S ON (S.SyncServerId = CLSV.SyncServerId AND S.DomainId = CLSV.DomainId)
INNER JOIN PV.TaskPV T ON (T.Id = S.Id AND T.DomainId = S.DomainId)";

        private static BusinessResult ExecuteForTaskKind(string query, string taskPVKindCode, ConnectBase connect, params SqlParameter[] parameters)
        {
            BusinessResult result = new BusinessResult();
            SqlQueryService.ExecuteNonQuery(query, connect, result, new[]
            {
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateStringParameter("@TaskPVKindCode", taskPVKindCode)
            }.Concat(parameters).ToArray());
            return result;
        }

        /// <summary>
        /// Returns the set even on failure, possibly partly filled or empty. The caller must check
        /// the result it passed in, which shares this method's error state.
        /// </summary>
        private static HashSet<SyncVersions> LoadSyncVersions(Guid syncServerId, int syncDomainId, SyncConcept concept, ConnectBase connect, BusinessResult result)
        {
            HashSet<SyncVersions> versions = new HashSet<SyncVersions>();
            // The caller's connection and result are reused, so a failure here shows up in the
            // caller's result as well. This nested session completes only while that result still
            // reports success.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // The domain is bound as @SyncDomainId from the argument rather than through
                // CreateDomainIdParameter. This lets a task's own domain be read instead of the
                // one @DomainId would supply.
                using (DataAccessCommand command = session.CreateSqlCommand(@"SELECT FarmGroupId, LastClientSyncVersion, EndClientSyncVersion, LastServerSyncVersion, EndServerSyncVersion
FROM PV.ConceptLastSyncVersions
WHERE SyncServerId = @SyncServerId AND DomainId = @SyncDomainId AND ConceptId = @ConceptId;"))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncServerId", syncServerId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@SyncDomainId", syncDomainId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", (int)concept));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            versions.Add(new SyncVersions
                            {
                                FarmGroupId = reader.GetNullableGuidFromDataReader("FarmGroupId"),
                                LastClientSyncVersion = reader.GetValue<long>("LastClientSyncVersion"),
                                EndClientSyncVersion = reader.GetValue<long>("EndClientSyncVersion"),
                                LastServerSyncVersion = reader.GetValue<long>("LastServerSyncVersion"),
                                EndServerSyncVersion = reader.GetValue<long>("EndServerSyncVersion")
                            });
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return versions;
        }

        /// <summary>
        /// Runs the given query once per entry, binding the same eight parameter names each time.
        /// Both the INSERT and the UPDATE query must therefore use exactly those names.
        /// </summary>
        private static BusinessResult WriteSyncVersions(string query, Guid syncServerId, SyncConcept concept, List<SyncVersions> syncVersions, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // With an empty list, no command runs, the result stays successful and the session
                // is completed.
                foreach (SyncVersions versions in syncVersions)
                {
                    // A fresh command is built for every entry, so no parameters carry over from
                    // one row to the next.
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncServerId", syncServerId));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", (int)concept));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", versions.FarmGroupId));
                        command.Parameters.Add(SqlQueryService.CreateLongParameter("@LastClientSyncVersion", versions.LastClientSyncVersion));
                        command.Parameters.Add(SqlQueryService.CreateLongParameter("@EndClientSyncVersion", versions.EndClientSyncVersion));
                        command.Parameters.Add(SqlQueryService.CreateLongParameter("@LastServerSyncVersion", versions.LastServerSyncVersion));
                        command.Parameters.Add(SqlQueryService.CreateLongParameter("@EndServerSyncVersion", versions.EndServerSyncVersion));
                        command.ExecuteNonQuery();
                    }
                    // The loop stops at the first entry whose command recorded a failure. Entries
                    // written before it were still sent within the uncompleted session.
                    if (!result.IsSuccess)
                    {
                        break;
                    }
                }
                // Complete is reached only when every entry succeeded, so a single failed row
                // leaves the whole batch uncompleted.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }
    }
}
