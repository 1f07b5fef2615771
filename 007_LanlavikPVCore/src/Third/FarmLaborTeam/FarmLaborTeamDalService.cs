/*
 * Reads and writes work teams for farm groups through SQL, converting between the caller's
 * collection type and the data-access model with FarmLaborTeamRuleService. Each public or internal
 * entry point builds a query with FarmLaborTeamQueryBuilder and passes it to a private worker. The
 * query is either plain or bound to the current sync context id and sync domain id. Each worker
 * opens a DataAccessSession tied to a BusinessResult and calls session.Complete() only if that
 * result is still successful, so a failure on any team leaves the session uncompleted. The sync
 * load also records the last entity id against the team threshold.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.BasicConcept.FarmLaborTeam;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
    /// <summary>
    /// Classe de la couche DAL des Equipes de travail.
    /// </summary>
    public static class FarmLaborTeamDalService
    {
        /// <summary>
        /// Charger les équipes de travail (synchronisation)
        /// </summary>
        /// <param name="filter">Filtre de chargement</param>
        public static BusinessResult<FarmLaborTeamCollection> LoadSync(Common.BusinessFilter.FilterBase filter)
        {
            // The query is built with an "@" parameter prefix and no team filter, and the worker
            // sets threshold from the threshold service before the query runs.
            var br = Load(FarmLaborTeamQueryBuilder.Create()
                                                   .SetPrefix("@")
                                                   .LoadQuery(), filter, null, out int threshold);
            // The loaded team ids and that same threshold go to
            // SyncSqlQueryService.SaveLastEntityId, so this step must follow Load, which is what
            // sets threshold.
            SyncSqlQueryService.SaveLastEntityId(br.Value, item => item.Id, threshold);
            return br;
        }

        /// <summary>
        /// Charger une équipe de travail (synchronisation)
        /// </summary>
        /// <param name="id">Identifiant de l'équipe</param>
        internal static BusinessResult<Common.Third.FarmLaborTeam.FarmLaborTeam> Load(System.Guid id)
        {
            // Loading by a single Id uses the data access directly rather than the SQL worker
            // below, so no threshold or sync bookkeeping takes place.
            var br = new FarmLaborTeamDataAccess().Load(new FarmLaborTeamFilter()
            {
                Id = id
            });
            var result = new BusinessResult<Common.Third.FarmLaborTeam.FarmLaborTeam>();
            result.Merge(br);
            // Value stays null when the load fails or returns no list. If the converted list holds
            // several teams, only the first is kept, and an empty list gives null.
            if (br.IsSuccess && br.Value != null) result.Value = FarmLaborTeamRuleService.Convert(br.Value).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Charger les équipes de travail des groupes d'exploitations
        /// </summary>
        /// <param name="farmGroupIds">Identifiants des groupes d'exploitations</param>
        public static BusinessResult<FarmLaborTeamCollection> Load(HashSet<System.Guid> farmGroupIds)
        {
            var br = new FarmLaborTeamDataAccess().Load(new FarmLaborTeamFilter()
            {
                FarmGroupIds = farmGroupIds,
            });
            var result = new BusinessResult<FarmLaborTeamCollection>();
            result.Merge(br);
            // Errors are merged as in the single-id load, and Value is set only when the data
            // access succeeded with a non-null list.
            if (br.IsSuccess && br.Value != null) result.Value = FarmLaborTeamRuleService.Convert(br.Value);
            return result;
        }

        /// <summary>
        /// Shared worker for sync loads. threshold is an out value because LoadSync needs it
        /// afterwards for the last-id bookkeeping.
        /// </summary>
        private static BusinessResult<FarmLaborTeamCollection> Load(string query, Common.BusinessFilter.FilterBase filterBase, FarmLaborTeamFilter filter, out int threshold)
        {
            var result = new BusinessResult<FarmLaborTeamCollection>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The threshold is read on the session's own connection before the query runs. Any
                // error is already merged into result, so the early return leaves Value unset
                // while threshold keeps what GetThreshold returned.
                threshold = GetThreshold(result, session.Connection);
                if (!result.IsSuccess) return result;
                using (var cmd = session.CreateSqlCommand(query))
                {
                    // The domain id parameter is added first. CompleteQuery then extends the
                    // command for table PV.FarmLaborTeam with alias FLT and key column Id, using
                    // the threshold and the business filter.
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    SqlQueryService.CompleteQuery(cmd, "PV.FarmLaborTeam", "FLT", "Id", threshold, filterBase);
                    var parameters = new Dictionary<string, object>();
                    // The data access takes command text plus a name-to-value dictionary instead
                    // of the command, so the parameters are copied out. A duplicate parameter name
                    // would make Dictionary.Add throw.
                    foreach (SqlParameter item in cmd.Parameters) parameters.Add(item.ParameterName, item.Value);
                    // The last flag tells the data access whether the current sync action is
                    // SmartSync.
                    var item1 = FarmLaborTeamDataAccess.Load(cmd.CommandText, parameters, filter, SyncSqlQueryService.GetSyncAction() == SyncAction.SmartSync, session.Connection);
                    result.Merge(item1);
                    // Completion depends on the merged outcome of both the threshold read and the
                    // load.
                    if (result.IsSuccess) session.Complete();
                    // Convert turns a null or empty list into an empty collection, so Value is
                    // never null past this point.
                    result.Value = FarmLaborTeamRuleService.Convert(item1.Value);
                    return result;
                }
            }
        }

        /// <summary>
        /// Reads the FarmLaborTeam threshold into a separate result and merges it into br, so
        /// callers see any error through their own result.
        /// </summary>
        private static int GetThreshold(BusinessResult br, ConnectBase connect)
        {
            var br1 = new BusinessResult();
            var threshold = Common.Threshold.ThresholdService.GetThresholdValue(Common.Threshold.ThresholdConcept.FarmLaborTeam, connect, br1);
            br.Merge(br1);
            return threshold;
        }

        /// <summary>
        /// Ajouter les équipes de travail des utilisateurs (synchronisation)
        /// </summary>
        /// <param name="farmLaborTeams">Equipes de travail à ajouter</param>
        public static BusinessResult AddSync(FarmLaborTeamCollection farmLaborTeams)
        {
            // Both values come from SyncSqlQueryService.CurrentSyncContext and are bound into the
            // insert query through WithContext.
            var contextId = SyncSqlQueryService.CurrentSyncContext.ContextId;
            var syncDomainId = SyncSqlQueryService.CurrentSyncContext.SyncDomainId;
            var query = FarmLaborTeamQueryBuilder.Create()
                                                 .WithContext(contextId, syncDomainId)
                                                 .InsertQuery();
            return Add(farmLaborTeams, query);
        }

        /// <summary>
        /// Ajouter des équipes de travail
        /// </summary>
        /// <param name="farmLaborTeams">Equipes de travail à ajouter</param>
        internal static BusinessResult Add(FarmLaborTeamCollection farmLaborTeams)
        {
            // Builds the same insert query without a sync context, for callers outside
            // synchronisation.
            var query = FarmLaborTeamQueryBuilder.Create()
                                                 .InsertQuery();
            return Add(farmLaborTeams, query);
        }

        /// <summary>
        /// Writes every team through one session and one connection, so all the inserts share a
        /// single completion decision.
        /// </summary>
        private static BusinessResult Add(FarmLaborTeamCollection farmLaborTeams, string query)
        {
            var br = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                foreach (var item in FarmLaborTeamRuleService.Convert(farmLaborTeams))
                {
                    // Each write goes through ContinueIfSuccess on the shared result br and uses
                    // the same query text for every team.
                    br.ContinueIfSuccess(() => FarmLaborTeamDataAccess.Add(item, query, session.Connection));
                }
                // An empty collection converts to an empty list, so nothing is written and the
                // session is completed with a successful result.
                if (br.IsSuccess) session.Complete();
                return br;
            }
        }

        /// <summary>
        /// Mettre à jour les équipes de travail des utilisateurs (synchronisation)
        /// </summary>
        /// <param name="farmLaborTeams">Equipes de travail à mettre à jour</param>
        public static BusinessResult UpdateSync(FarmLaborTeamCollection farmLaborTeams)
        {
            var contextId = SyncSqlQueryService.CurrentSyncContext.ContextId;
            var syncDomainId = SyncSqlQueryService.CurrentSyncContext.SyncDomainId;
            var query = FarmLaborTeamQueryBuilder.Create()
                                                 .WithContext(contextId, syncDomainId)
                                                 .UpdateQuery();
            return Update(farmLaborTeams, query);
        }

        /// <summary>
        /// Mettre à jour une équipe de travail
        /// </summary>
        /// <param name="farmLaborTeam">Equipe de travail à mettre à jour</param>
        internal static BusinessResult Update(Common.Third.FarmLaborTeam.FarmLaborTeam farmLaborTeam)
        {
            var query = FarmLaborTeamQueryBuilder.Create()
                                                 .UpdateQuery();
            // The single team is wrapped in a collection so that it can reuse the batch update
            // path.
            var flts = new FarmLaborTeamCollection { farmLaborTeam };
            return Update(flts, query);
        }

        /// <summary>
        /// Works like Add but for updates: one session, each converted team updated with the same
        /// query, and completion only on success.
        /// </summary>
        private static BusinessResult Update(FarmLaborTeamCollection farmLaborTeams, string query)
        {
            var br = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                foreach (var item in FarmLaborTeamRuleService.Convert(farmLaborTeams))
                {
                    br.ContinueIfSuccess(() => FarmLaborTeamDataAccess.Update(item, query, session.Connection));
                }
                if (br.IsSuccess) session.Complete();
                return br;
            }
        }

        /// <summary>
        /// Supprimer les équipes de travail (synchronisation)
        /// </summary>
        /// <param name="farmLaborTeamIds">Identifiants des équipes de travail à supprimer</param>
        public static BusinessResult DeleteSync(List<System.Guid> farmLaborTeamIds)
        {
            // Binds the sync context the same way AddSync does, this time into the delete query.
            var contextId = SyncSqlQueryService.CurrentSyncContext.ContextId;
            var syncDomainId = SyncSqlQueryService.CurrentSyncContext.SyncDomainId;
            var query = FarmLaborTeamQueryBuilder.Create()
                                           .WithContext(contextId, syncDomainId)
                                           .DeleteQuery();
            return Delete(farmLaborTeamIds, query);
        }

        /// <summary>
        /// Supprimer une équipe de travail
        /// </summary>
        /// <param name="farmLaborTeamId">Identifiant de l'équipe de travail à supprimer</param>
        internal static BusinessResult Delete(System.Guid farmLaborTeamId)
        {
            var query = FarmLaborTeamQueryBuilder.Create().DeleteQuery();
            // The id is wrapped in a one-element list for the shared delete worker.
            return Delete([farmLaborTeamId], query);
        }

        public static BusinessResult Delete(List<System.Guid> farmGroupIdsToDelete)
        {
            var result = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The compositions query runs first and the team delete query second, and both use
                // the same id list.
                var query = FarmLaborTeamQueryBuilder.DeleteCompositionsByFarmGroupIdsQuery();
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIdsToDelete));
                    cmd.ExecuteNonQuery();
                }

                query = FarmLaborTeamQueryBuilder.Create().DeleteByFarmGroupIdsQuery();
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIdsToDelete));
                    cmd.ExecuteNonQuery();
                }

                // Completion depends on result as it stands after both commands have run.
                if (result.IsSuccess) session.Complete();
                return result;
            }
        }

        /// <summary>
        /// Supprimer des équipes de travail
        /// </summary>
        /// <param name="farmLaborTeamIds">Identifiants des équipes de travail à supprimer</param>
        private static BusinessResult Delete(List<System.Guid> farmLaborTeamIds, string query)
        {
            var result = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // ToHashSet drops duplicate ids, so [A, A, B] reaches the data access as two ids.
                var br = FarmLaborTeamDataAccess.Delete(farmLaborTeamIds.ToHashSet(), query, session.Connection);
                result.Merge(br);
                if (result.IsSuccess) session.Complete();
                return result;
            }
        }
    }
}
