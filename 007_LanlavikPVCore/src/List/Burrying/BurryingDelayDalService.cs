/*
 * Reads and writes PV.BurryingDelay rows for the current domain with ADO.NET commands, and records
 * business problems in a BusinessResult instead of throwing them. Insert and update run one
 * parameterized statement per item inside a new transaction scope, which commits only when no
 * violation was recorded. Loading builds its query from the filter, binds the domain and an
 * optional id list, and reads a threshold first when needed. ReadBurryingDelay maps each row.
 * Deletion splits ids into shared rows (Lanlavik domain) and local rows: shared rows go only when
 * no local row points to them, and local rows still used by operations or actions are hidden
 * instead.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Stateless apart from the static SyncConcept, so one instance can serve any number of calls;
    /// each public method opens and disposes its own connection and transaction.
    /// </summary>
    public class BurryingDelayDalService
    {
        #region Properties

        /// <summary>
        /// Handed to SyncSqlQueryService.UseContextInQuery on every INSERT, UPDATE and DELETE
        /// command in this class; the load path does not use it.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.BurryingDelay;

        #endregion

        #region Methods
        #region Public

        /// <summary>
        /// Inserts each item of burryingDelays into the current domain as one all-or-nothing batch:
        /// either every insert commits or none does.
        /// </summary>
        public void AddBurryingDelays(BurryingDelayFilter burryingDelayFilter, BurryingDelayCollection burryingDelays, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(burryingDelays, "burryingDelays");
            ParameterHelper.CheckNullParameter(burryingDelayFilter, "burryingDelayFilter");
            // The argument passed is whether the filter carries the Sync flag, so the sync-related
            // null check depends on how the caller set FilterInfoLevels.
            SyncSqlQueryService.CheckSyncNullParameter((burryingDelayFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync);

            // A locally created result is not visible to the caller; it only decides whether the
            // transaction commits.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // RequiresNew gives this batch its own transaction, so it commits or rolls back
            // independently of any ambient transaction the caller holds.
            using (var ts = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            using (var cnx = new Connect())
            {
                cnx.Open();

                string sqlQuery = @"INSERT INTO PV.BurryingDelay (Id,Name,NationalId,IsVisible,DomainId)
                                            VALUES (@BurryingDelayId,@Name,@NationalId,@IsVisible,@DomainId);";

                foreach (BurryingDelay burryingDelay in burryingDelays)
                {
                    // Null entries are skipped silently and neither fail nor roll back the batch.
                    if (burryingDelay == null) continue;

                    try
                    {
                        using (SqlCommand cmd = cnx.CreateSqlCommand(sqlQuery))
                        {
                            // Each command is freshly created, so Clear only guarantees an empty
                            // parameter set before the five values are bound.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@BurryingDelayId", burryingDelay.Id));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", burryingDelay.Name, false));
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", burryingDelay.NationalId));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)burryingDelay.IsVisible));

                            SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The exception is turned into violations on businessResult for this item,
                        // and the loop stops, so later items are never attempted.
                        new SqlDataExceptionHandlerBurryingDelay().Analyze(ex, burryingDelay, businessResult);
                        break;
                    }
                }

                // Any violation, including one already present in a businessResult the caller
                // passed in, skips Complete; disposing the scope then rolls back every insert made
                // so far.
                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }
            }
        }

        /// <summary>
        /// Returns the delays visible under the filter. With RespectThreshold set and no Sync flag,
        /// the result is emptied and a HasTooManyItems warning is added once the row count passes
        /// the threshold.
        /// </summary>
        public BurryingDelayCollection LoadBurryingDelays(BurryingDelayFilter burryingDelayFilter, BusinessResult businessResult)
        {
            BurryingDelayCollection burryingDelays = new BurryingDelayCollection();
            // Stays 0 unless the Sync flag or RespectThreshold asks for a stored threshold; with
            // neither set, the threshold test below never limits rows.
            int threshold = 0;

            ParameterHelper.CheckNullParameter(burryingDelayFilter, nameof(burryingDelayFilter));
            SyncSqlQueryService.CheckSyncNullParameter(burryingDelayFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync));
            // Read once before the query, so the same action decides for every row whether
            // ReadBurryingDelay fills more than the Id.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (DataAccessSession<SqlDataExceptionHandlerBurryingDelay> session = new DataAccessSession<SqlDataExceptionHandlerBurryingDelay>(null, businessResult))
            using (DataAccessCommand cmd = session.CreateSqlCommand(GetLoadBurryingDelaysQuery(burryingDelayFilter)))
            {
                if (burryingDelayFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync) || burryingDelayFilter.RespectThreshold)
                {
                    BusinessResult busResult = new BusinessResult();
                    // Read on the session's own connection into a separate result, then merged, so
                    // a failed threshold lookup shows up in the caller's result.
                    threshold = Lanlavik.PV.Common.Threshold.ThresholdService.GetThresholdValue(Lanlavik.PV.Common.Threshold.ThresholdConcept.BurryingDelaySynchro, session.Connection, busResult);
                    businessResult.Merge(busResult);

                    // Returns an empty collection without calling session.Complete when the
                    // threshold could not be read.
                    if (!businessResult.IsSuccess) return burryingDelays;
                }

                // SharedOnly binds @DomainId to the Lanlavik domain, so the same query text
                // returns shared rows instead of the current domain's rows.
                if (burryingDelayFilter.DataKinds == DataKinds.SharedOnly)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                }
                else
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                }

                // Must match the condition in GetLoadBurryingDelaysQuery that appends the @Ids
                // clause; otherwise the query would reference an unbound parameter, or a table
                // parameter would go unused.
                if (burryingDelayFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync) && burryingDelayFilter.SyncFilter.IdsToLoad != null && burryingDelayFilter.SyncFilter.IdsToLoad.Any())
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", burryingDelayFilter.SyncFilter.IdsToLoad));
                }

                // The query text carries @SELECT, @FROM and @WHERE markers; CompleteQuery receives
                // the command along with the table name, key column and threshold before
                // execution.
                SqlQueryService.CompleteQuery(cmd, "PV.BurryingDelay", "Id", threshold, null);

                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // && binds before ||, so a row is kept when the Sync flag is present, or
                        // when the level is not exactly Sync and the threshold is off or not yet
                        // exceeded. Count is checked before Add: with threshold 2, rows 1 to 3 are
                        // kept (counts 0, 1, 2), and row 4 lands in the else branch.
                        if (burryingDelayFilter.FilterInfoLevels != FilterInfoLevels.Sync &&
                        (!burryingDelayFilter.RespectThreshold || burryingDelays.Count <= threshold)
                        || burryingDelayFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync))
                        {
                            burryingDelays.Add(ReadBurryingDelay(syncAction, reader));
                        }
                        else if (burryingDelayFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                        {
                            // The partial list is dropped and a warning, not an error, is
                            // recorded, so the caller sees an empty result and a reason for it.
                            burryingDelays.Clear();
                            businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.WarningOnly);
                        }
                    }

                    // Only a pure Sync load records the last entity id, using the loaded items'
                    // Ids and the same threshold the query was completed with.
                    if (burryingDelayFilter.FilterInfoLevels == FilterInfoLevels.Sync)
                    {
                        SyncSqlQueryService.SaveLastEntityId(burryingDelays, (BurryingDelay item) => item.Id, threshold);
                    }
                }

                // A failed load leaves the session uncompleted; the collection read so far is
                // still returned.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return burryingDelays;
        }

        /// <summary>
        /// Always sets Id. For a Delete sync action, NationalId, Name and IsVisible keep their
        /// defaults, because a deleted entity only needs its key.
        /// </summary>
        private static BurryingDelay ReadBurryingDelay(SyncAction syncAction, DataAccessReaderResult reader)
        {
            BurryingDelay item = new BurryingDelay();

            item.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");

            if (syncAction != SyncAction.Delete)
            {
                item.NationalId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NationalId");
                item.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                item.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
            }

            return item;
        }

        /// <summary>
        /// Builds the SELECT text from the filter; parameter values are bound separately by
        /// LoadBurryingDelays.
        /// </summary>
        private static string GetLoadBurryingDelaysQuery(BurryingDelayFilter burryingDelayFilter)
        {
            string query = @"@SELECT 
                                                    PV.BurryingDelay.Id,
                                                    PV.BurryingDelay.Name,
                                                    PV.BurryingDelay.NationalId,
                                                    PV.BurryingDelay.IsVisible
                                            @FROM PV.BurryingDelay 
                                            @WHERE PV.BurryingDelay.DomainId = @DomainId";

            // Restricts a sync load to the requested ids only when there are any. A sync load with
            // a null or empty id list returns all rows of the bound domain.
            if ((burryingDelayFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync
                && burryingDelayFilter.SyncFilter.IdsToLoad != null
                && burryingDelayFilter.SyncFilter.IdsToLoad.Any())
            {
                query += " and PV.BurryingDelay.Id IN (SELECT Id FROM @Ids)";
            }

            // Compares FilterInfoLevels with exactly Sync, so a pure sync load returns hidden rows
            // as well, while a combined level that includes Sync can still be filtered to visible
            // rows.
            if (burryingDelayFilter.DefaultFilterSettings != null
                && burryingDelayFilter.DefaultFilterSettings.DisplayOnlyVisibleInList
                && burryingDelayFilter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                query += " AND PV.BurryingDelay.IsVisible = 1 ";
            }

            // The terminator is appended last, after any optional clauses.
            query += " ; ";

            return query;
        }

        /// <summary>
        /// Updates each item in place, as one all-or-nothing batch with the same commit and
        /// rollback rules as AddBurryingDelays.
        /// </summary>
        public void UpdateBurryingDelays(BurryingDelayFilter burryingDelayFilter, BurryingDelayCollection burryingDelays, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(burryingDelays, "burryingDelays");
            ParameterHelper.CheckNullParameter(burryingDelayFilter, "burryingDelayFilter");
            SyncSqlQueryService.CheckSyncNullParameter((burryingDelayFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // RequiresNew isolates this batch from any ambient transaction, so a rollback here
            // does not touch the caller's other work.
            using (var ts = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            using (var cnx = new Connect())
            {
                cnx.Open();
                // The DomainId condition limits the update to rows owned by the current domain, so
                // an Id that belongs to the shared Lanlavik domain matches nothing.
                string sqlQuery = @"UPDATE PV.BurryingDelay
                                                    SET 
                                                        Name = @Name,
                                                        NationalId = @NationalId,
                                                        IsVisible = @IsVisible
                                                    WHERE Id = @BurryingDelayId AND DomainId = @DomainId;";

                foreach (BurryingDelay burryingDelay in burryingDelays)
                {
                    if (burryingDelay == null) continue;

                    try
                    {
                        using (SqlCommand cmd = cnx.CreateSqlCommand(sqlQuery))
                        {
                            // Parameters are bound by name, so their order differs from
                            // AddBurryingDelays without effect.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@BurryingDelayId", burryingDelay.Id));
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", burryingDelay.NationalId));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", burryingDelay.Name, false));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)burryingDelay.IsVisible));

                            SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                            // Runs through ExecuteUpdateQuery, which also receives businessResult,
                            // instead of a bare ExecuteNonQuery.
                            SqlQueryService.ExecuteUpdateQuery(cmd, businessResult);
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The first SQL failure records its violations and ends the loop. Because
                        // a violation now exists, Complete is skipped and earlier updates roll
                        // back.
                        new SqlDataExceptionHandlerBurryingDelay().Analyze(ex, burryingDelay, businessResult);
                        break;
                    }
                }

                // Commits only when neither this batch nor a caller-supplied result holds
                // violations.
                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the given ids inside one transaction. The burryingDelayIds list is changed in
        /// place: shared ids are removed from it during the first query.
        /// </summary>
        public void DeleteBurryingDelays(BurryingDelayFilter burryingDelayFilter, List<Guid> burryingDelayIds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(burryingDelayIds, "burryingDelayIds");
            ParameterHelper.CheckNullParameter(burryingDelayFilter, "burryingDelayFilter");
            SyncSqlQueryService.CheckSyncNullParameter((burryingDelayFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync);

            List<Guid> nationalBurryingDelayIds = null;
            List<Guid> usedNationalBurryingDelays = null;
            List<Guid> unusedNationalBurryingDelays = null;
            List<Guid> usedBurryingDelays = null;
            List<Guid> unusedBurryingDelays = null;
            BurryingDelay burryingDelay = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty id list does nothing: no connection and no transaction are opened.
            if (burryingDelayIds.Count > 0)
            {
                using (var ts = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
                {
                    using (var cnx = new Connect())
                    {
                        try
                        {
                            cnx.Open();
                            string sqlQuery;

                            // Looks the requested ids up in both the current and the shared
                            // domain, to tell which of them are shared rows. Ids found in neither
                            // domain stay in burryingDelayIds and go on to the local steps.
                            sqlQuery = @"SELECT Id, DomainId
                                                            FROM PV.BurryingDelay
                                                            WHERE (PV.BurryingDelay.DomainId = @DomainId OR PV.BurryingDelay.DomainId = @LanlavikDomainId) 
                                                            AND PV.BurryingDelay.Id IN (SELECT Id FROM @burryingDelayIds);";
                            using (SqlCommand cmd = cnx.CreateSqlCommand(sqlQuery))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@burryingDelayIds", burryingDelayIds));

                                nationalBurryingDelayIds = new List<Guid>();

                                using (SqlDataReader dr = cmd.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        int domainId = SqlQueryService.GetIntFromDataReader(dr, "DomainId");
                                        Guid guid = SqlQueryService.GetGuidFromDataReader(dr, "Id");
                                        // The shared domain id is fetched again for every row, and
                                        // the row's domain is compared with it.
                                        if (domainId == PVContextService.GetLanlavikDomain(out _))
                                        {
                                            // The Contains check keeps nationalBurryingDelayIds
                                            // free of duplicates.
                                            if (!nationalBurryingDelayIds.Contains(guid))
                                            {
                                                nationalBurryingDelayIds.Add(guid);
                                            }

                                            // List.Remove drops only the first match, so an id
                                            // passed twice stays in the local list once more.
                                            if (burryingDelayIds.Contains(guid))
                                            {
                                                burryingDelayIds.Remove(guid);
                                            }
                                        }
                                    }
                                }
                            }

                            // Shared ids are handled apart from local ones: a shared row may only
                            // be deleted when no row of the current domain points to it through
                            // NationalId.
                            if (nationalBurryingDelayIds.IsNotNullOrEmpty())
                            {
                                sqlQuery = @"  SELECT NationalId
                                                                            FROM PV.BurryingDelay
                                                                            WHERE PV.BurryingDelay.NationalId IN (SELECT Id FROM @nationalBurryingDelayIds)
                                                                            AND PV.BurryingDelay.DomainId = @DomainId;";
                                using (SqlCommand cmd = cnx.CreateSqlCommand(sqlQuery))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@nationalBurryingDelayIds", nationalBurryingDelayIds));
                                    // Collects each referenced shared id once. A shared id that is
                                    // in use is neither deleted nor reported.
                                    usedNationalBurryingDelays = new List<Guid>();

                                    using (SqlDataReader dr = cmd.ExecuteReader())
                                    {
                                        while (dr.Read())
                                        {
                                            Guid guid = SqlQueryService.GetGuidFromDataReader(dr, "NationalId");
                                            if (!usedNationalBurryingDelays.Contains(guid))
                                            {
                                                usedNationalBurryingDelays.Add(guid);
                                            }
                                        }
                                    }
                                }

                                // Example: shared ids {A, B}, and a current-domain row has
                                // NationalId A. Then used is {A}, unused is {B}, and only B is
                                // deleted.
                                unusedNationalBurryingDelays = nationalBurryingDelayIds.Except(usedNationalBurryingDelays).ToList();
                                if (unusedNationalBurryingDelays.Count > 0)
                                {
                                    // The shared row itself is deleted; the domain test allows
                                    // either the current or the Lanlavik domain.
                                    sqlQuery = @"  DELETE BurryingDelay 
                                                                            FROM PV.BurryingDelay 
                                                                            WHERE (PV.BurryingDelay.DomainId = @DomainId OR PV.BurryingDelay.DomainId = @LanlavikDomainId) 
                                                                            AND PV.BurryingDelay.Id IN (SELECT Id FROM @unusedNationalBurryingDelays);";
                                    using (SqlCommand cmd = cnx.CreateSqlCommand(sqlQuery))
                                    {
                                        cmd.Parameters.Clear();
                                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedNationalBurryingDelays", unusedNationalBurryingDelays));

                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }

                            // The local ids left over must be checked against PV.Operation and
                            // PV.Action in the current domain before they can be removed.
                            if (burryingDelayIds.IsNotNullOrEmpty())
                            {
                                // UNION removes duplicate ids across the two tables, though the
                                // loop below still checks Contains.
                                sqlQuery = @"SELECT BurryingDelayId
                                                                FROM PV.Operation
                                                                WHERE PV.Operation.BurryingDelayId IN (SELECT Id FROM @burryingDelayIds)
                                                                AND PV.Operation.DomainId = @DomainId

                                                                UNION

                                                                SELECT BurryingDelayId
                                                                FROM PV.Action
                                                                WHERE PV.Action.BurryingDelayId IN (SELECT Id FROM @burryingDelayIds)
                                                                AND PV.Action.DomainId = @DomainId";
                                using (SqlCommand cmd = cnx.CreateSqlCommand(sqlQuery))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@burryingDelayIds", burryingDelayIds));

                                    usedBurryingDelays = new List<Guid>();

                                    using (SqlDataReader dr = cmd.ExecuteReader())
                                    {
                                        while (dr.Read())
                                        {
                                            burryingDelay = new BurryingDelay();
                                            burryingDelay.Id = SqlQueryService.GetGuidFromDataReader(dr, "BurryingDelayId");
                                            // Each referencing row adds a UsingError violation
                                            // keyed by a new BurryingDelay carrying only the Id.
                                            // The commit test below ignores this kind, so it
                                            // reports the id without blocking the transaction.
                                            businessResult.EntitiesRef[burryingDelay].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.ErrorInRule);
                                            if (!usedBurryingDelays.Contains(burryingDelay.Id))
                                            {
                                                usedBurryingDelays.Add(burryingDelay.Id);
                                            }
                                        }
                                    }

                                    // Ids still in use are hidden by setting IsVisible to 0
                                    // instead of being deleted, so the Operation and Action rows
                                    // keep a valid target.
                                    if (usedBurryingDelays.Count > 0)
                                    {
                                        using (SqlCommand updateCmd = cnx.CreateSqlCommand(@"UPDATE PV.BurryingDelay
                                                                                                        SET PV.BurryingDelay.IsVisible = 0
                                                                                                        WHERE PV.BurryingDelay.Id IN (SELECT Id FROM @usedBurryingDelays)
                                                                                                        AND PV.BurryingDelay.DomainId = @DomainId;"))
                                        {
                                            updateCmd.Parameters.Clear();
                                            updateCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedBurryingDelays", usedBurryingDelays));
                                            updateCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());


                                            SyncSqlQueryService.UseContextInQuery(SyncConcept, updateCmd);

                                            updateCmd.ExecuteNonQuery();
                                        }
                                    }
                                }

                                // Local ids without any reference are deleted, and only within the
                                // current domain.
                                unusedBurryingDelays = burryingDelayIds.Except(usedBurryingDelays).ToList();
                                if (unusedBurryingDelays.Count > 0)
                                {
                                    sqlQuery = @"DELETE BurryingDelay 
                                                                FROM PV.BurryingDelay
                                                                WHERE PV.BurryingDelay.Id IN (SELECT Id FROM @unusedBurryingDelaysList)
                                                                AND PV.BurryingDelay.DomainId = @DomainId;";
                                    using (SqlCommand cmd = cnx.CreateSqlCommand(sqlQuery))
                                    {
                                        cmd.Parameters.Clear();
                                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedBurryingDelaysList", unusedBurryingDelays));
                                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                        cmd.ExecuteNonQuery();
                                    }

                                }
                            }

                            // UsingError violations are tolerated, so hiding and deleting still
                            // commit. Any other violation, including one present before the call,
                            // rolls back every step: the shared deletes, the hides and the local
                            // deletes.
                            if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                            {
                                ts.Complete();
                            }
                        }
                        catch (SqlException ex)
                        {
                            // No Complete runs after a SQL failure, so disposing the scope undoes
                            // every earlier step of this call, and the analyzed error goes into
                            // businessResult instead of propagating.
                            new SqlDataExceptionHandlerBurryingDelay().Analyze(ex, businessResult);
                        }
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
