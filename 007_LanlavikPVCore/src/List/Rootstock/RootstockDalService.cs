/*
 * Reads and writes PV.Rootstock rows for the current domain. Each public method opens its own
 * DataAccessSession and completes it only when the shared BusinessResult holds no violations; for
 * deletion, UsingError violations do not count. Adding inserts a linked aspect row for each
 * rootstock before the rootstock row. Deleting hides rootstocks still referenced by
 * PV.PlantedGrape and removes the rest together with their aspects. Updating rewrites the scalar
 * columns but not the aspect link. Every statement that changes PV.Rootstock goes through
 * SyncSqlQueryService.UseContextInQuery, and SqlException is turned into violations by
 * SqlDataExceptionHandler.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.List.Rootstock
{
    public static class RootstockDalService
    {
        /// <summary>
        /// Sync concept passed to UseContextInQuery by every command here that inserts, updates or
        /// deletes PV.Rootstock rows.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.Rootstock;

        /// <summary>
        /// Create a new rootstock
        /// </summary>
        /// <param name="rootstockFilter">Filter to specify what info to add </param>
        /// <param name="rootstocks">Rootstocks to add</param>
        /// <param name="businessResult">Business result that aggregate all the result of the operations in this mathod, it can be null</param>
        public static void AddRootstocks(FilterBase rootstockFilter, RootstockCollection rootstocks, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(rootstocks, "rootstocks");
            ParameterHelper.CheckNullParameter(rootstockFilter, "rootstockFilter");
            // The flag passed is true only when the filter level is exactly Sync, not when Sync is
            // combined with other flags.
            SyncSqlQueryService.CheckSyncNullParameter(rootstockFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            // A null result is replaced by a local one, so violations still drive the break and
            // Complete decisions below but never reach the caller.
            if (businessResult is null)
                businessResult = new BusinessResult();

            string query = @"INSERT INTO PV.Rootstock (Id, NationalId, DomainId, Name, IsVisible, AspectId, EDICode)
                                        VALUES(@RootstockId, @NationalId, @DomainId, @Name, @IsVisible, @AspectId, @EDICode)";

            // The session is opened on the caller's connection, and the aspect inserts below reuse
            // dal.Connection, so aspects and rootstocks are written through the same session.
            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>> dal = new DataAccessSession<SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>>(connect, businessResult))
            {
                using (DataAccessCommand cmd = dal.CreateSqlCommand(query))
                {
                    // Null entries are skipped. The loop stops after the first rootstock whose
                    // processing leaves businessResult with any violation, even one merged from
                    // the aspect insert or one present before this call, so later rootstocks are
                    // not inserted.
                    foreach (var rootstock in rootstocks)
                    {
                        if (rootstock != null)
                        {
                            try
                            {
                                // A missing aspect, or one without an Id, is replaced by a new
                                // random polygon aspect, so each new rootstock gets an aspect row
                                // with a valid Id.
                                if (rootstock.Aspect == null || rootstock.Aspect.Id == System.Guid.Empty)
                                    rootstock.Aspect = AspectRule.GetRandomAspect(System.Guid.NewGuid(), 
                                        Lanlavik.IC.Core.Geometries.GeometryType.Polygon);

                                AspectDalService aspectDalService = new AspectDalService();
                                // Yield wraps the single aspect as a sequence. The aspect row is
                                // inserted before the rootstock row that points to it, and its
                                // result is merged, so an aspect failure ends the loop after this
                                // rootstock's insert and blocks Complete.
                                businessResult.Merge(aspectDalService.AddAspects(rootstock.Aspect.Yield(), dal.Connection));

                                // A new command is built from the same INSERT text for each
                                // rootstock, so every row gets its own parameter set.
                                using (DataAccessCommand cmdSubQuery = dal.CreateSqlCommand(query))
                                {
                                    cmdSubQuery.Parameters.Clear();
                                    cmdSubQuery.Parameters.Add(SqlQueryService.CreateGuidParameter("@RootstockId", rootstock.Id));
                                    // DomainId is not taken from the rootstock;
                                    // CreateDomainIdParameter supplies it, as for every query in
                                    // this class.
                                    cmdSubQuery.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmdSubQuery.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", rootstock.NationalId));
                                    cmdSubQuery.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", rootstock.Name));
                                    cmdSubQuery.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)rootstock.IsVisible));

                                    if (rootstock.Aspect != null && rootstock.Aspect.Id != System.Guid.Empty)
                                        cmdSubQuery.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@AspectId", rootstock.Aspect.Id));
                                    else
                                        cmdSubQuery.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@AspectId", null));

                                    cmdSubQuery.Parameters.Add(SqlQueryService.CreateStringParameter("@EDICode", rootstock.CodeEDI));

                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmdSubQuery);

                                    cmdSubQuery.ExecuteNonQuery();

                                    if (businessResult.HasViolations())
                                        break;
                                }
                            }
                            catch (SqlException ex)
                            {
                                // The SQL error is recorded without the failing entity, unlike in
                                // UpdateRootstocks, which passes the rootstock; the loop then
                                // stops.
                                SqlDataExceptionHandler<Common.List.Rootstock.Rootstock> expHandler = new SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>();
                                expHandler.Analyze(ex, businessResult);
                                break;
                            }
                        }
                    }

                    // Complete runs only when no violations exist, so one failing rootstock leaves
                    // the whole batch, aspects included, uncompleted.
                    if (!businessResult.HasViolations())
                        dal.Complete();
                }
            }
        }

        /// <summary>
        /// Loads a list of all rootstocks
        /// </summary>
        /// <param name="rootstockFilter">Filter to specify what info to load </param>
        /// <param name="businessResult">Business result that aggregate all the result of the operations in this mathod, it can be null</param>
        /// <returns>The list of rootstocks loaded</returns>
        public static RootstockCollection LoadRootstocks(FilterBase rootstockFilter, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(rootstockFilter, "rootstockFilter");
            // As in the other methods, the flag is true only for a level that is exactly Sync.
            SyncSqlQueryService.CheckSyncNullParameter(rootstockFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            // A null DefaultFilterSettings is allowed when we use Sync.
            if (rootstockFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                ParameterHelper.CheckNullParameter(rootstockFilter.DefaultFilterSettings, "DefaultFilterSettings");

            RootstockCollection rootstocks = new RootstockCollection();
            // The sync action is read once before the query; when it is Delete, each row below is
            // filled with its Id only.
            var action = SyncSqlQueryService.GetSyncAction();

            if (businessResult is null)
                businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>> dal = new DataAccessSession<SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>>(connect, businessResult))
            {
                // The @SELECT, @FROM and @WHERE markers are not plain SQL; the text is passed
                // through SqlQueryService.CompleteQuery with the table name, key column and filter
                // before it runs.
                string query = @"@SELECT 
                                            PV.Rootstock.Id,
                                            PV.Rootstock.NationalId,
                                            PV.Rootstock.Name,
                                            PV.Rootstock.IsVisible,
                                            PV.Rootstock.EDICode,
                                            PV.Rootstock.AspectId
                                            @FROM PV.Rootstock
                                            @WHERE PV.Rootstock.DomainId = @DomainId";

                // The Ids restriction is added only when the Sync flag is set, alone or with other
                // flags, and IdsToLoad has items; the parameter block below tests the same
                // condition, so @Ids is declared exactly when the text uses it. Example: Sync with
                // IdsToLoad {A, B} appends the IN clause plus a two-row Guid table parameter,
                // while an empty IdsToLoad loads every row of the domain.
                if (rootstockFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync))
                    if (rootstockFilter.SyncFilter.IdsToLoad != null && rootstockFilter.SyncFilter.IdsToLoad.Any())
                        query += " AND PV.Rootstock.Id IN (SELECT Id FROM @Ids)";

                // The visible-only restriction applies when DisplayOnlyVisibleInList is true,
                // except when the level is exactly Sync, so a sync load also returns rootstocks
                // hidden by DeleteRootstocks.
                if (rootstockFilter.DefaultFilterSettings != null
                    && rootstockFilter.DefaultFilterSettings.DisplayOnlyVisibleInList == true
                    && rootstockFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                    query += " AND PV.Rootstock.IsVisible = 1";

                query += " ; ";
                
                try
                {
                    using (DataAccessCommand cmd = dal.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        
                        if (rootstockFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Sync))
                            if (rootstockFilter.SyncFilter.IdsToLoad != null && rootstockFilter.SyncFilter.IdsToLoad.Any())
                                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", rootstockFilter.SyncFilter.IdsToLoad));

                        // Called after all parameters are added and before ExecuteReader, since
                        // the command text still carries the markers.
                        SqlQueryService.CompleteQuery(cmd, "PV.Rootstock", "Id", rootstockFilter);

                        using (DataAccessReaderResult dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Common.List.Rootstock.Rootstock rootstock = new Common.List.Rootstock.Rootstock();

                                rootstock.Id = dr.GetGuidValue("Id");

                                if (action != SyncAction.Delete)
                                {
                                    rootstock.NationalId = dr.GetNullableValue<System.Guid>("NationalId");
                                    rootstock.Name = dr.GetStringValue("Name");
                                    // IsVisible is read as a short; Add and Update cast it to int
                                    // when building their parameters.
                                    rootstock.IsVisible = dr.GetValue<short>("IsVisible");
                                    // Only the aspect Id is loaded; the Aspect object carries no
                                    // other aspect data.
                                    rootstock.Aspect = new Aspect();
                                    rootstock.Aspect.Id = dr.GetGuidValue("AspectId");
                                    rootstock.CodeEDI = dr.GetStringValue("EDICode");
                                }

                                rootstocks.Add(rootstock);
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // On a SQL error the violation is recorded and the rootstocks read so far are
                    // still returned.
                    SqlDataExceptionHandler<Common.List.Rootstock.Rootstock> expHandler = new SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>();
                    expHandler.Analyze(ex, businessResult);
                }

                if (!businessResult.HasViolations())
                    dal.Complete();
            }
            // The collection is returned even when violations occurred, so callers must check the
            // BusinessResult rather than rely on an empty list.
            return rootstocks;
        }

        /// <summary>
        /// Delete rootstocks
        /// </summary>
        /// <param name="rootstockFilter">Filter to specify what info to add </param>
        /// <param name="rootstockIds">List of rootstockIds to delete</param>
        /// <param name="businessResult">Business result that aggregate all the result of the operations in this mathod, it can be null</param>
        public static void DeleteRootstocks(FilterBase rootstockFilter, List<System.Guid> rootstockIds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(rootstockIds, "rootstockIds");
            ParameterHelper.CheckNullParameter(rootstockFilter, "rootstockFilter");
            SyncSqlQueryService.CheckSyncNullParameter(rootstockFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            if (businessResult is null)
                businessResult = new BusinessResult();

            // An empty id list returns at once without opening a session.
            if (rootstockIds.Count > 0)
            {
                // Unlike Add and Load, this session is created without a connection argument.
                using (DataAccessSession<SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>> dal = new DataAccessSession<SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>>(businessResult))
                {
                    try
                    {
                        // Finds which requested rootstocks are still referenced by planted grapes
                        // of the domain; a rootstock used by several PlantedGrape rows comes back
                        // once per row.
                        string query = @"SELECT RootstockId
                                                                FROM PV.PlantedGrape
                                                                WHERE PV.PlantedGrape.RootstockId IN (SELECT Id FROM @rootstockIds)
                                                                AND PV.PlantedGrape.DomainId = @DomainId";

                        List<System.Guid> usedRostockId = new List<System.Guid>();
                        using (DataAccessCommand cmd = dal.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@rootstockIds", rootstockIds));

                            using (DataAccessReaderResult dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    Common.List.Rootstock.Rootstock rootstock = new Common.List.Rootstock.Rootstock();
                                    rootstock.Id = dr.GetGuidValue("RootstockId");

                                    // A UsingError is added on a new Rootstock holding only the
                                    // Id, once per returned row, while usedRostockId keeps each Id
                                    // once. Example: ids {A, B, C} with A planted twice runs
                                    // Violations.Add twice for A and gives usedRostockId = {A}.
                                    businessResult.EntitiesRef[rootstock].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError);

                                    if (!usedRostockId.Contains(rootstock.Id))
                                        usedRostockId.Add(rootstock.Id);
                                }
                            }
                        }

                        // Referenced rootstocks are hidden by setting IsVisible to 0 instead of
                        // being deleted, so their PlantedGrape rows still point to an existing
                        // rootstock.
                        if (usedRostockId.Count > 0)
                        {
                            string updateUsedRootstock = @"UPDATE PV.Rootstock
                                                            SET PV.Rootstock.IsVisible = 0
                                                            WHERE PV.Rootstock.Id IN (SELECT Id FROM @usedRootstocks)
                                                            AND PV.Rootstock.DomainId = @DomainId;";

                            using (DataAccessCommand cmd = dal.CreateSqlCommand(updateUsedRootstock))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedRootstocks", usedRostockId));
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                cmd.ExecuteNonQuery();
                            }
                        }

                        // Except also drops duplicate ids from rootstockIds; continuing the
                        // example, unusedRootstocks = {B, C}.
                        var unusedRootstocks = rootstockIds.Except(usedRostockId).ToList();

                        if (unusedRootstocks.Count > 0)
                        {
                            // Aspect ids must be read before the DELETE, because they are taken
                            // from the rootstock rows it removes.
                            var aspectIds = GetAspectIds(unusedRootstocks, dal);

                            // Aspect deletion reports into its own result, which is merged into
                            // businessResult afterward.
                            BusinessResult localBSR = new BusinessResult();

                            string deleteUnusedRootstock = @"DELETE Rootstock
                                                                FROM PV.Rootstock
                                                                WHERE PV.Rootstock.Id IN (SELECT Id FROM @unusedRootstocks)
                                                                AND PV.Rootstock.DomainId = @DomainId";

                            using (DataAccessCommand cmd = dal.CreateSqlCommand(deleteUnusedRootstock))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedRootstocks", unusedRootstocks));
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                cmd.ExecuteNonQuery();
                            }

                            // Aspects are deleted after their rootstocks, through the same
                            // session's connection.
                            AspectDalService.DeleteAspects(aspectIds.ToList(), dal.Connection as Progiciel.Data.Connect, localBSR);

                            businessResult.Merge(localBSR);
                        }

                        // UsingError entries do not block Complete, so the hide and delete steps
                        // are completed while the caller still receives those entries. Any other
                        // violation, including one present before the call, keeps the session
                        // uncompleted.
                        if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                            dal.Complete();
                    }
                    catch (SqlException ex)
                    {
                        // A SQL error from any step, GetAspectIds included, skips Complete for all
                        // hide and delete steps of this call.
                        SqlDataExceptionHandler<Common.List.Rootstock.Rootstock> expHandler = new SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>();
                        expHandler.Analyze(ex, businessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the aspect ids of the given rootstocks in the domain through the caller's
        /// session; the HashSet keeps an aspect shared by several rootstocks only once.
        /// </summary>
        private static HashSet<Guid> GetAspectIds(List<Guid> rootstockIds, DataAccessSession<SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>> session)
        {
            HashSet<Guid> results = new HashSet<Guid>();

            string query = @"   SELECT AspectId
                                FROM PV.RootStock
                                WHERE PV.RootStock.Id IN (SELECT Id FROM @rootstockIds)
                                AND PV.RootStock.DomainId = @DomainId";

            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@rootstockIds", rootstockIds));

                using (DataAccessReaderResult dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        results.Add(dr.GetGuidValue("AspectId"));
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Update rootstocks
        /// </summary>
        /// <param name="rootstockFilter">Filter to specify what info to add </param>
        /// <param name="rootstocks">List of rootstock to update</param>
        /// <param name="businessResult">Business result that aggregate all the result of the operations in this mathod, it can be null</param>
        public static void UpdateRootstocks(FilterBase rootstockFilter, RootstockCollection rootstocks, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(rootstocks, "rootstocks");
            ParameterHelper.CheckNullParameter(rootstockFilter, "rootstockFilter");
            SyncSqlQueryService.CheckSyncNullParameter(rootstockFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            if (businessResult is null)
                businessResult = new BusinessResult();

            // Only NationalId, Name, IsVisible and EDICode change; the AspectId set at insertion
            // is left as it is.
            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>> dal = new DataAccessSession<SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>>(businessResult))
            {
                string query = @"UPDATE PV.Rootstock
                                                SET 
                                                NationalId = @NationalId,
                                                Name = @Name,
                                                IsVisible = @IsVisible,
                                                EDICode = @EDICode
                                                WHERE Id = @Id AND DomainId = @DomainId;";

                // Each non-null rootstock gets its own command. The loop stops at the first
                // rootstock after which businessResult has a violation, and later ones are not
                // updated.
                foreach (var rootstock in rootstocks)
                {
                    if (rootstock != null)
                    {
                        try
                        {
                            using (DataAccessCommand cmd = dal.CreateSqlCommand(query))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", rootstock.Id));
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", rootstock.NationalId));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", rootstock.Name));
                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)rootstock.IsVisible));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@EDICode", rootstock.CodeEDI));
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                                // ExecuteUpdateQuery receives businessResult, so any violation it
                                // records there ends the loop below.
                                SqlQueryService.ExecuteUpdateQuery(cmd, businessResult);

                                if (businessResult.HasViolations())
                                    break;
                            }
                        }
                        catch (SqlException ex)
                        {
                            SqlDataExceptionHandler<Common.List.Rootstock.Rootstock> expHandler = new SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>();
                            // The failing rootstock is passed to the handler, so the violation is
                            // tied to that entity.
                            expHandler.Analyze(ex, rootstock, businessResult);
                            break;
                        }
                    }
                }
                // As in Add, a single violation leaves every update of the batch uncompleted.
                if (!businessResult.HasViolations())
                    dal.Complete();
            }
        }
    }
}
