/*
 * Reads the current domain's synchronisations with their tasks, and writes back the versions a
 * finished synchronisation reached. Loading runs two queries in one session: first the
 * synchronisations, then the tasks of only the ids found, which are grouped back onto each
 * synchronisation in memory. The collection overload wraps the list overload. Saving copies each
 * task's end versions onto its last versions and hands them over, task by task, on the session's
 * connection, stopping at the first failure.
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
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// The synchronisations set up in the domain (PV.Synchronization, whose id is its PV task's: SyncServerId,
    /// SyncDomainId, ReferentialDomainId; the task's name and kind) and their tasks (PV.SyncTask: Id, SynchronizationId, ConceptId, DataKindId;
    /// the columns past the first commit's are named here), and the end of a synchronisation, written on its versions.
    /// </summary>
    public class InputSyncService : ServiceBase, IInputSyncService
    {
        /// <summary>
        /// The synchronisations of the given ids (null: every synchronisation of the domain), with their tasks; the
        /// violations in <paramref name="result"/>.
        /// </summary>
        public List<Synchronization> LoadSynchronizations(List<Guid> synchronizationIds, out BusinessResult<Synchronization> result)
        {
            // The result is made before the session and passed to it and to both queries, so one
            // object gathers every failure and decides completion at the end.
            result = new BusinessResult<Synchronization>();
            List<Synchronization> synchronizations = new List<Synchronization>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            {
                // With null ids the filter is left out and the whole domain is read; an empty list
                // keeps the filter, so the IN matches nothing and an empty list comes back.
                string idCondition = synchronizationIds == null ? string.Empty : " AND S.Id IN (SELECT id FROM @SynchronizationIds)";
                List<SqlParameter> parameters = new List<SqlParameter> { SqlQueryService.CreateDomainIdParameter() };
                if (synchronizationIds != null)
                {
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@SynchronizationIds", synchronizationIds));
                }
                // Each row is paired with its id so that tasks can be matched back to it later;
                // the kind is the TaskPV row's code, converted by EnumHelper to TaskPVKind.
                List<KeyValuePair<Guid, Synchronization>> rows = SqlQueryService.ExecuteReader(@"SELECT S.Id, S.SyncServerId, S.SyncDomainId, S.ReferentialDomainId, S.ClientSyncManagerContract, S.ServerSyncManagerContract, T.Name, T.TaskPVKindCode
FROM PV.Synchronization S
INNER JOIN PV.TaskPV T ON T.Id = S.Id
WHERE S.DomainId = @DomainId" + idCondition + ";",
                    reader => new KeyValuePair<Guid, Synchronization>(reader.GetGuidValue("Id"), new Synchronization
                    {
                        Id = reader.GetGuidValue("Id"),
                        Name = reader.GetStringValue("Name"),
                        Kind = EnumHelper.GetValueOfEnum<TaskPVKind>(reader.GetStringValue("TaskPVKindCode")),
                        ClientSyncManagerContract = reader.GetStringValue("ClientSyncManagerContract"),
                        ServerSyncManagerContract = reader.GetStringValue("ServerSyncManagerContract"),
                        SyncServerId = reader.GetGuidValue("SyncServerId"),
                        SyncDomainId = reader.GetValue<int>("SyncDomainId"),
                        ReferentialDomainId = reader.GetValue<int>("ReferentialDomainId")
                    }),
                    session.Connection, result, parameters);

                // The task query is skipped when nothing was found or the first query failed, so
                // it never runs with an empty id table.
                if (result.IsSuccess && rows.Count > 0)
                {
                    // Tasks are fetched for the ids actually returned, not the requested ones, and
                    // sorted by concept so that each synchronisation's Tasks list keeps concept
                    // order.
                    List<KeyValuePair<Guid, SyncTask>> tasks = SqlQueryService.ExecuteReader(@"SELECT ST.SynchronizationId, ST.Id, ST.ConceptId, ST.DataKindId
FROM PV.SyncTask ST
WHERE ST.DomainId = @DomainId AND ST.SynchronizationId IN (SELECT id FROM @SynchronizationIds)
ORDER BY ST.ConceptId;",
                        reader => new KeyValuePair<Guid, SyncTask>(reader.GetGuidValue("SynchronizationId"), new SyncTask
                        {
                            Id = reader.GetGuidValue("Id"),
                            Concept = (SyncConcept)reader.GetValue<int>("ConceptId"),
                            DataKind = (DataKinds)reader.GetValue<int>("DataKindId")
                        }),
                        session.Connection, result,
                        SqlQueryService.CreateDomainIdParameter(),
                        SqlQueryService.CreateGuidTableParameter("@SynchronizationIds", rows.Select(row => row.Key)));

                    // Where preserves the query's order: if synchronisation A has concepts 3 and 1
                    // and B has concept 2, the rows come back as A1, B2, A3, giving A the list [1,
                    // 3] and B the list [2].
                    foreach (KeyValuePair<Guid, Synchronization> row in rows)
                    {
                        row.Value.Tasks = tasks.Where(task => task.Key == row.Key).Select(task => task.Value).ToList();
                        synchronizations.Add(row.Value);
                    }
                }

                // A failed first query leaves the list empty; Complete is called only while no
                // step has failed.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return synchronizations;
        }

        /// <summary>
        /// The synchronisations of the given ids (null: every synchronisation of the domain), with their tasks, as the
        /// client loads them; the violations in <paramref name="result"/>.
        /// </summary>
        public SynchronizationCollection LoadSynchronizations(List<Guid> synchronizationIds, out BusinessResult result)
        {
            // Delegates to the list overload; its typed result goes out through the untyped
            // parameter, since BusinessResult<Synchronization> is assignable to BusinessResult.
            BusinessResult<Synchronization> loadResult;
            SynchronizationCollection synchronizations = new SynchronizationCollection(LoadSynchronizations(synchronizationIds, out loadResult));
            result = loadResult;
            return synchronizations;
        }

        /// <summary>
        /// Ends a synchronisation: the versions its tasks reached (their end versions, where set) become the last
        /// versions synchronised, written for its sync server (kept rows updated, new ones added).
        /// </summary>
        public BusinessResult UpdateSynchronizationState(Synchronization synchronization)
        {
            ParameterHelper.CheckNullParameter(synchronization, "synchronization");
            ParameterHelper.CheckNullParameter(synchronization.Tasks, "synchronization.Tasks");
            BusinessResult result = new BusinessResult();
            SyncManagerService syncManagerService = new SyncManagerService();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            {
                // Tasks with null or empty versions are skipped and write nothing.
                foreach (SyncTask task in synchronization.Tasks.Where(item => item.LastSyncVersions != null && item.LastSyncVersions.Count > 0))
                {
                    foreach (SyncVersions versions in task.LastSyncVersions)
                    {
                        // A zero end version counts as unset and keeps the last version: end
                        // client 0 and end server 120 leave the last client version as it was and
                        // set the last server version to 120. The objects change in place, so the
                        // caller sees the new values whatever the write's outcome.
                        if (versions.EndClientSyncVersion != 0)
                        {
                            versions.LastClientSyncVersion = versions.EndClientSyncVersion;
                        }
                        if (versions.EndServerSyncVersion != 0)
                        {
                            versions.LastServerSyncVersion = versions.EndServerSyncVersion;
                        }
                    }
                    // The domain id comes per task from SyncHelper.GetSyncDomainId, with an empty
                    // SyncFilter; versions equal under SyncVersions' equality collapse to one in
                    // the new HashSet.
                    result.Merge(syncManagerService.AddAndUpdateSynchronizationVersions(synchronization.SyncServerId, SyncHelper.GetSyncDomainId(synchronization, task),
                        task.Concept, new HashSet<SyncVersions>(task.LastSyncVersions), new SyncFilter(), session.Connection));
                    // The first failure stops the loop, so later tasks keep their old last
                    // versions and are not written.
                    if (!result.IsSuccess)
                    {
                        break;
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
