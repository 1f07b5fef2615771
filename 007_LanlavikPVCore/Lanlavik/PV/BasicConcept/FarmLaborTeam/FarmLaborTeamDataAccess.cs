/*
 * Loads farm labor teams with their per-harvest-year compositions and writes them back, all
 * through DataAccessSession over T-SQL built by FarmLaborTeamQueryBuilder. The instance Load
 * assembles the filter conditions and parameters, then hands them to the static Load, which reads
 * the team rows and then fills their compositions with a second query. The static Add, Update and
 * Delete take a ready query and a connection. Every write goes through Execute, which always binds
 * the domain and also binds a context id when the text names @ContextId. Each method completes its
 * session only when its BusinessResult is still successful after every step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.FarmLaborTeam;

namespace Lanlavik.PV.BasicConcept.FarmLaborTeam
{
    /// <summary>
    /// Reads and writes the farm labor teams and their compositions with the T-SQL of
    /// <see cref="FarmLaborTeamQueryBuilder"/>, on the connection it is given or in a session of its own.
    /// </summary>
    public class FarmLaborTeamDataAccess
    {
        /// <summary>The teams (with their compositions) the filter selects: by Id, by FarmGroupIds, else all of the domain.</summary>
        public BusinessResult<List<FarmLaborTeam>> Load(FarmLaborTeamFilter filter)
        {
            // Value starts as an empty list, so a null filter or a failed query still returns a
            // list rather than null.
            var result = new BusinessResult<List<FarmLaborTeam>> { Value = new List<FarmLaborTeam>() };
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The extra conditions are appended with AND, so the text that LoadQuery returns
                // must end inside a WHERE clause.
                string query = FarmLaborTeamQueryBuilder.Create().LoadQuery();
                var parameters = new Dictionary<string, object>();
                // Null-conditional access: a null filter adds no condition and loads every team of
                // the domain.
                if (filter?.Id != null)
                {
                    query += " AND FLT.Id = @Id";
                    parameters.Add("@Id", filter.Id.Value);
                }
                // An empty but non-null FarmGroupIds still adds the IN clause over an empty table,
                // so it returns no teams rather than all of them.
                if (filter?.FarmGroupIds != null)
                {
                    query += " AND FLT.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                    // The SqlParameter itself is stored as the value; the static Load recognises
                    // that type and adds it to the command whole.
                    parameters.Add("@FarmGroupIds", SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.FarmGroupIds));
                }
                // Only the bare value of the domain parameter is stored, so the static Load binds
                // it by name, like @Id.
                parameters.Add("@DomainId", SqlQueryService.CreateDomainIdParameter().Value);
                // Runs on this session's connection, with smart sync off for this path.
                var br = Load(query, parameters, filter, false, session.Connection);
                // Value is taken from the inner result only when this result is still successful
                // after the merge; otherwise the empty list stays.
                result.Merge(br);
                if (result.IsSuccess)
                {
                    result.Value = br.Value;
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Runs a team query already completed (its text and parameters) on the connection, then reads the
        /// compositions of the teams it returned. Under smart sync the query holds the sync parts, so the rows are
        /// read by column name.
        /// </summary>
        public static BusinessResult<List<FarmLaborTeam>> Load(string commandText, Dictionary<string, object> parameters, FarmLaborTeamFilter filter, bool smartSync, ConnectBase connection)
        {
            var result = new BusinessResult<List<FarmLaborTeam>> { Value = new List<FarmLaborTeam>() };
            // This session is built on the caller's connection, unlike the instance Load, which
            // opens a session of its own.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connection, result))
            {
                using (var cmd = session.CreateSqlCommand(commandText))
                {
                    foreach (var parameter in parameters)
                    {
                        // A table parameter is passed whole (its type name with it); a plain value is bound by name.
                        if (parameter.Value is Microsoft.Data.SqlClient.SqlParameter sqlParameter) cmd.Parameters.Add(sqlParameter);
                        else cmd.SetParam(parameter.Key, parameter.Value ?? DBNull.Value);
                    }
                    using (var reader = cmd.ExecuteReader())
                    {
                        // A null reader or a failure during execution returns at once with an
                        // empty list; compositions are skipped and the session is left
                        // uncompleted.
                        if (reader == null || !result.IsSuccess) return result;
                        while (reader.Read())
                        {
                            // Columns are read by name, so their order in the query does not
                            // matter. Name and Comment become null for DBNull through the as cast.
                            // IsVisible goes through Convert.ToBoolean, so either a bit or a
                            // numeric column works.
                            result.Value.Add(new FarmLaborTeam
                            {
                                Id = (Guid)reader["Id"],
                                Name = reader["Name"] as string,
                                Comment = reader["Comment"] as string,
                                IsVisible = Convert.ToBoolean(reader["IsVisible"]),
                                FarmGroupId = (Guid)reader["FarmGroupId"],
                            });
                        }
                    }
                }
                // Compositions are read only after the team reader's using block has closed it,
                // and an empty team list skips that second query entirely.
                if (result.Value.Count > 0) LoadCompositions(result.Value, session, result);
                if (result.IsSuccess) session.Complete();
            }
            return result;
        }

        /// <summary>
        /// Adds to each team one FarmLaborTeamComposition per harvest year, filled with that year's
        /// third ids, using one query over all the teams' ids. Example: rows (T1, Y1, A), (T1, Y1,
        /// B), (T1, Y2, C) give T1 two compositions, Y1 with A and B, and Y2 with C. A failure is
        /// left in result for the caller to check.
        /// </summary>
        private static void LoadCompositions(List<FarmLaborTeam> teams, DataAccessSession<SqlDataExceptionHandler<object>> session, BusinessResult result)
        {
            // GroupBy before ToDictionary keeps the first team of each id, so a list holding the
            // same id twice does not throw on a duplicate key; the later copy receives no
            // compositions.
            var teamsById = teams.GroupBy(team => team.Id).ToDictionary(group => group.Key, group => group.First());
            using (var cmd = session.CreateSqlCommand(FarmLaborTeamQueryBuilder.Create().LoadCompositionsQuery()))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The dictionary's keys are bound, so each team id is sent once.
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmLaborTeamIds", teamsById.Keys));
                using (var reader = cmd.ExecuteReader())
                {
                    // Returns without adding anything when execution failed or produced no reader.
                    if (reader == null || !result.IsSuccess) return;
                    while (reader.Read())
                    {
                        // The indexer expects each row's team id to be one of the ids bound above;
                        // an id outside them would throw KeyNotFoundException.
                        var team = teamsById[(Guid)reader["FarmLaborTeamId"]];
                        var harvestYearId = (Guid)reader["HarvestYearId"];
                        // Rows of one year need not be adjacent: an existing composition for that
                        // year is found and extended, and a new one is created only for a year not
                        // seen yet for this team.
                        var composition = team.Compositions.FirstOrDefault(item => item.HarvestYearId == harvestYearId);
                        if (composition == null)
                        {
                            composition = new FarmLaborTeamComposition { HarvestYearId = harvestYearId };
                            team.Compositions.Add(composition);
                        }
                        // Third ids are appended as they are read, so a repeated row adds the same
                        // id twice.
                        composition.ThirdIds.Add((Guid)reader["ThirdId"]);
                    }
                }
            }
        }

        /// <summary>True when another team of the same farm group already has the team's name.</summary>
        public BusinessResult<bool> CheckName(FarmLaborTeam farmLaborTeam)
        {
            // Value defaults to false, which is also what the caller gets when the count could not
            // be read.
            var result = new BusinessResult<bool>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // Id <> @Id leaves the team itself out, so saving a team under its own unchanged
                // name is not a clash. For a team not yet stored, any team of that farm group with
                // the name counts.
                using (var cmd = session.CreateSqlCommand(@"SELECT COUNT(*)
FROM PV.FarmLaborTeam
WHERE DomainId = @DomainId AND FarmGroupId = @FarmGroupId AND Name = @Name AND Id <> @Id"))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmLaborTeam.FarmGroupId));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", farmLaborTeam.Name));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farmLaborTeam.Id));
                    using (var scalar = cmd.ExecuteScalar())
                    {
                        // Any count above zero means at least one other team has the name; a null
                        // scalar or a failure leaves false.
                        if (scalar != null && result.IsSuccess) result.Value = scalar.CommandResultAsInt > 0;
                    }
                }
                if (result.IsSuccess) session.Complete();
            }
            return result;
        }

        /// <summary>Inserts the team with <paramref name="query"/> (an insert of <see cref="FarmLaborTeamQueryBuilder"/>), then its compositions.</summary>
        public static BusinessResult Add(FarmLaborTeam farmLaborTeam, string query, ConnectBase connection)
        {
            var result = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connection, result))
            {
                // The team row is written before its compositions, and each later step runs only
                // while the result is still successful, so a failed insert writes no composition.
                Execute(session, query, cmd => AddTeamParameters(cmd, farmLaborTeam));
                if (result.IsSuccess) AddCompositions(session, farmLaborTeam, query);
                if (result.IsSuccess) session.Complete();
            }
            return result;
        }

        /// <summary>Updates the team with <paramref name="query"/>, then writes its compositions again.</summary>
        public static BusinessResult Update(FarmLaborTeam farmLaborTeam, string query, ConnectBase connection)
        {
            var result = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connection, result))
            {
                // The team row is updated, then every stored composition of the team is deleted
                // and the current ones are inserted. The stored set is replaced, not merged, so a
                // year or third dropped from the object is removed.
                Execute(session, query, cmd => AddTeamParameters(cmd, farmLaborTeam));
                if (result.IsSuccess)
                {
                    // BuilderLike gives this delete the same sync context as the update query. The
                    // team id goes in a one-item table parameter, the same parameter shape that
                    // Delete uses for many ids.
                    Execute(session, BuilderLike(query).DeleteCompositionsQuery(), cmd =>
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmLaborTeamIds", new[] { farmLaborTeam.Id })));
                }
                if (result.IsSuccess) AddCompositions(session, farmLaborTeam, query);
                if (result.IsSuccess) session.Complete();
            }
            return result;
        }

        /// <summary>Deletes the teams (and their compositions) with <paramref name="query"/>, a delete of <see cref="FarmLaborTeamQueryBuilder"/>.</summary>
        public static BusinessResult Delete(HashSet<Guid> farmLaborTeamIds, string query, ConnectBase connection)
        {
            var result = new BusinessResult();
            // A null or empty set returns a successful result without opening a session or running
            // any command.
            if (farmLaborTeamIds == null || farmLaborTeamIds.Count == 0) return result;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connection, result))
            {
                // All ids travel in one table parameter, so any number of teams is deleted by a
                // single command.
                Execute(session, query, cmd => cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmLaborTeamIds", farmLaborTeamIds)));
                if (result.IsSuccess) session.Complete();
            }
            return result;
        }

        /// <summary>A builder writing under the sync context when <paramref name="query"/> does.</summary>
        private static FarmLaborTeamQueryBuilder BuilderLike(string query)
        {
            var builder = FarmLaborTeamQueryBuilder.Create();
            var syncContext = SyncSqlQueryService.CurrentSyncContext;
            // The context is applied only when the given query uses @ContextId and a sync context
            // is current; otherwise a builder with no context is returned. Example: an update text
            // containing @ContextId under an active context makes the composition queries carry
            // that same context.
            if (query.Contains("@ContextId") && syncContext != null) builder.WithContext(syncContext.ContextId, syncContext.SyncDomainId);
            return builder;
        }

        private static void AddCompositions(DataAccessSession<SqlDataExceptionHandler<object>> session, FarmLaborTeam farmLaborTeam, string query)
        {
            // The insert text is built once and reused for every composition row.
            string insert = BuilderLike(query).InsertCompositionQuery();
            // A null Compositions or ThirdIds counts as empty, so nothing is inserted for it.
            foreach (var composition in farmLaborTeam.Compositions ?? new List<FarmLaborTeamComposition>())
            {
                // Distinct keeps one insert per third within a composition: ThirdIds [A, A, B] run
                // two inserts, A then B. Two compositions with the same HarvestYearId are not
                // merged.
                foreach (var thirdId in (composition.ThirdIds ?? new List<Guid>()).Distinct())
                {
                    // One command runs per third id, each through Execute, so each also gets the
                    // domain and, where named, the context parameter.
                    Execute(session, insert, cmd =>
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmLaborTeamId", farmLaborTeam.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", composition.HarvestYearId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                    });
                }
            }
        }

        /// <summary>
        /// Binds the five team columns used by the team insert and the team update; both query
        /// texts must use these parameter names.
        /// </summary>
        private static void AddTeamParameters(DataAccessCommand cmd, FarmLaborTeam farmLaborTeam)
        {
            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farmLaborTeam.Id));
            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", farmLaborTeam.Name));
            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", farmLaborTeam.Comment, true));
            cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsVisible", farmLaborTeam.IsVisible));
            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmLaborTeam.FarmGroupId));
        }

        /// <summary>Runs one write with the domain (and, under a sync context, the context id) bound.</summary>
        private static void Execute(DataAccessSession<SqlDataExceptionHandler<object>> session, string query, Action<DataAccessCommand> setParameters)
        {
            using (var cmd = session.CreateSqlCommand(query))
            {
                // The domain id is bound on every write, whatever the query text is.
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                var syncContext = SyncSqlQueryService.CurrentSyncContext;
                // Detected by text search, so @ContextId is bound only when it appears in the
                // query. Without a current sync context, the id is built from Guid.Empty and the
                // current domain id.
                if (query.Contains("@ContextId"))
                {
                    cmd.SetParam("@ContextId", syncContext != null ? SyncSqlQueryService.GetContextId(syncContext.ContextId, syncContext.SyncDomainId) : SyncSqlQueryService.GetContextId(Guid.Empty, SqlQueryService.GetCurrentDomainId(true)));
                }
                // The caller's parameters are added after the shared ones.
                setParameters(cmd);
                // The disposable returned by ExecuteNonQuery is released at once, and its row
                // count is not read.
                using (cmd.ExecuteNonQuery()) { }
            }
        }
    }
}
