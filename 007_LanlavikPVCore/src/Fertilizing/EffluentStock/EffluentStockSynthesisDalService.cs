/*
 * Reads and writes rows of PV.EffluentStockSynthesis, each holding, per domain, farm and harvest
 * year, a realized comment, a planned comment and an inventory-change flag. Two call styles are
 * mixed here. Delete, SyncLoad, Save, Add, Update and TryInitialize run inside a DataAccessSession
 * that takes the BusinessResult, while DeleteFromFarmIds, DeleteFromHarvestYearIds and Load open a
 * TransactionScope around a local connection derived from the caller's Connect and turn any
 * SqlException into violations on the result. Every statement binds @DomainId through
 * CreateDomainIdParameter, so no method reads or changes rows of another domain. A session or
 * scope is completed only when the result still reports success, so its work commits only then.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    /// <summary>
    /// Stateless static helpers, each method building its own SQL text, parameters and session, so
    /// calls share nothing but the database.
    /// </summary>
    public static class EffluentStockSynthesisDalService
    {
        /// <summary>
        /// Removes synthesis rows by their own ids, limited to the current domain, with the sync
        /// context attached to the command.
        /// </summary>
        public static void Delete(List<Guid> effluentStockSynthesisIds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(effluentStockSynthesisIds, nameof(effluentStockSynthesisIds));
            // A null result is replaced by a local one so the session has somewhere to record
            // errors; the caller then receives no feedback from this call.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            string query = string.Empty;
            // An empty id list skips the session entirely, so no connection is opened and nothing
            // is executed.
            if (effluentStockSynthesisIds.Any())
            {
                query = @"  DELETE PV.EffluentStockSynthesis
                                                        FROM PV.EffluentStockSynthesis
                                                        WHERE PV.EffluentStockSynthesis.Id IN (SELECT Id FROM @EffluentStockSynthesisIds) 
                                                        AND DomainId = @DomainId;";

                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
                {
                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The ids travel as one table-valued parameter read by the IN subquery, so
                        // the SQL text and parameter count stay the same for one id or thousands.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EffluentStockSynthesisIds", effluentStockSynthesisIds));

                        // The sync concept and command are handed to UseContextInQuery before
                        // execution, as Add and Update also do for their writes.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.EffluentStockSynthesis, command);

                        command.ExecuteNonQuery();

                        // Complete is reached only if no exception left the block and the result
                        // is still successful; otherwise the session ends without completing.
                        if (businessResult.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Deletes every synthesis row of the listed farms, across all their harvest years, within
        /// the current domain, without touching the sync context.
        /// </summary>
        public static void DeleteFromFarmIds(List<Guid> farmIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmIds, nameof(farmIds));

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string query = string.Empty;

            // As in Delete, an empty farm list means no scope, no connection and no statement.
            if (farmIds.Any())
            {
                // The scope option is derived from the caller's Connect, and the local connection
                // is obtained inside the scope so the delete is part of the transaction that
                // Complete decides.
                using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    var connectLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        query = @"  DELETE PV.EffluentStockSynthesis
                                                        FROM PV.EffluentStockSynthesis
                                                        WHERE PV.EffluentStockSynthesis.FarmId IN (SELECT Id FROM @FarmIds) 
                                                        AND DomainId = @DomainId;";

                        using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                            command.ExecuteNonQuery();
                        }

                        // Nothing inside the try writes to businessResult, so this test reflects
                        // violations the caller already carried in; a result that arrived with
                        // violations stops the delete from committing.
                        if (!businessResult.HasViolations())
                        {
                            transactionScope.Complete();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // A SqlException is converted into business violations instead of being
                        // rethrown, and because Complete was skipped the scope is disposed
                        // uncompleted; other exception types still propagate.
                        new SqlDataExceptionHandlerEffluentStock().Analyze(ex, businessResult);
                    }
                    finally
                    {
                        // Both the local and the caller's Connect are passed so the helper can
                        // tell a connection created here from one the caller owns.
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }

        }
        /// <summary>
        /// Same shape as DeleteFromFarmIds but keyed on HarvestYearId, so it removes the rows of
        /// every farm for the listed harvest years.
        /// </summary>
        public static void DeleteFromHarvestYearIds(List<Guid> harvestYearIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(harvestYearIds, nameof(harvestYearIds));

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string query = string.Empty;


            if (harvestYearIds.Any())
            {
                using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    var connectLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        query = @"  DELETE PV.EffluentStockSynthesis
                                                        FROM PV.EffluentStockSynthesis
                                                        WHERE PV.EffluentStockSynthesis.HarvestYearId IN (SELECT Id FROM @HarvestYearIds) 
                                                        AND DomainId = @DomainId;";

                        using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));

                            command.ExecuteNonQuery();
                        }

                        if (!businessResult.HasViolations())
                        {
                            transactionScope.Complete();
                        }
                    }
                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandlerEffluentStock().Analyze(ex, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the single synthesis for the filter's farm and harvest year in the current
        /// domain, or null when no row exists or a SqlException was turned into violations.
        /// </summary>
        public static EffluentStockSynthesis Load(EffluentStockSynthesisFilter filter, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));

            // Stays null unless a row is read, which is how callers detect absence.
            EffluentStockSynthesis effluentStockSynthesis = null;

            string query = string.Empty;
            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                var connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {

                    query = @"SELECT 
                        PV.EffluentStockSynthesis.Id,
                        PV.EffluentStockSynthesis.DomainId,
                        PV.EffluentStockSynthesis.FarmId,
                        PV.EffluentStockSynthesis.HarvestYearId,
                        PV.EffluentStockSynthesis.RealizedComment,
                        PV.EffluentStockSynthesis.PlannedComment,
                        PV.EffluentStockSynthesis.IsCalculatedWithInventoryChange
                      FROM PV.EffluentStockSynthesis 
                      WHERE 
                            PV.EffluentStockSynthesis.DomainId = @DomainId
                            AND PV.EffluentStockSynthesis.FarmId = @FarmId
                            AND PV.EffluentStockSynthesis.HarvestYearId = @HarvestYearId ";
                    using (var command = connectLocal.CreateSqlCommand(query))
                    {
                        // Only FarmId and HarvestYearId of the filter are used; the filter's other
                        // members do not reach the query.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (var dataReader = command.ExecuteReader())
                        {
                            // At most one row is consumed; Save's MERGE keys on domain, farm and
                            // harvest year, so one row per pair is expected.
                            if (dataReader.Read())
                            {
                                effluentStockSynthesis = new EffluentStockSynthesis();
                                // DomainId is selected but never copied onto the object, so it
                                // keeps its default value.
                                effluentStockSynthesis.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                effluentStockSynthesis.HarvestYearId = SqlQueryService.GetGuidFromDataReader(dataReader, "HarvestYearId");
                                effluentStockSynthesis.FarmId = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmId");
                                effluentStockSynthesis.RealizedComment = SqlQueryService.GetStringFromDataReader(dataReader, "RealizedComment");
                                effluentStockSynthesis.PlannedComment = SqlQueryService.GetStringFromDataReader(dataReader, "PlannedComment");
                                effluentStockSynthesis.IsCalculatedWithInventoryChange = SqlQueryService.GetBoolFromDataReader(dataReader, "IsCalculatedWithInventoryChange");
                            }
                        }
                    }
                    // This method never adds violations itself; a null businessResult would fail
                    // here, while a SqlException leaves the result with violations and the scope
                    // uncompleted.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerEffluentStock().Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return effluentStockSynthesis;
        }

        /// <summary>
        /// Lists synthesis rows for synchronization, shaped by the current sync action and by the
        /// filter's SyncFilter.
        /// </summary>
        public static BusinessResult<List<EffluentStockSynthesis>> SyncLoad(FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            // The check is fed whether the filter asks for WithSyncInfo; SyncFilter is read below
            // without a null test.
            SyncSqlQueryService.CheckSyncNullParameter((filter.FilterInfoLevels & FilterInfoLevels.WithSyncInfo) == FilterInfoLevels.WithSyncInfo);

            // The action is read once and drives both the column list and the mapping, so the two
            // always agree.
            var action = SyncSqlQueryService.GetSyncAction();
            EffluentStockSynthesis effluentStockSynthesis = null;
            string query = string.Empty;

            // Value starts as an empty list, so a query with no matching rows still returns a
            // successful, non-null list.
            BusinessResult<List<EffluentStockSynthesis>> result = new BusinessResult<List<EffluentStockSynthesis>> { Value = new List<EffluentStockSynthesis>() };



            query = @"@SELECT 
                        PV.EffluentStockSynthesis.Id ";

            // For a removal only Id is selected, since the receiver needs nothing but the keys to
            // delete.
            if (action != SyncAction.Remove)
            {
                query += @" ,
                        PV.EffluentStockSynthesis.DomainId,
                        PV.EffluentStockSynthesis.FarmId,
                        PV.EffluentStockSynthesis.HarvestYearId,
                        PV.EffluentStockSynthesis.RealizedComment,
                        PV.EffluentStockSynthesis.PlannedComment,
                        PV.EffluentStockSynthesis.IsCalculatedWithInventoryChange ";
            }
            query += @"@FROM PV.EffluentStockSynthesis 
                        @WHERE PV.EffluentStockSynthesis.DomainId = @DomainId ";
            // A null or empty HarvestYearIds adds no clause, so every row of the domain is
            // eligible; the same rule applies to IdsToLoad below.
            if (filter.SyncFilter.HarvestYearIds != null && filter.SyncFilter.HarvestYearIds.Any())
            {
                query += " and PV.EffluentStockSynthesis.HarvestYearId in (select Id from @HarvestYearIds)";
            }

            if (filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Any())
            {
                query += " and PV.EffluentStockSynthesis.Id in (select Id from @Ids)";
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    // Parameters are added under exactly the same conditions as their clauses,
                    // keeping the SQL text and parameter list in step; for example, with harvest
                    // years but no ids only the HarvestYearIds table is bound.
                    if (filter.SyncFilter.HarvestYearIds != null && filter.SyncFilter.HarvestYearIds.Any())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("HarvestYearIds", filter.SyncFilter.HarvestYearIds));
                    }

                    if (filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Any())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("Ids", filter.SyncFilter.IdsToLoad));
                    }

                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // The command is passed with the table name, its key column and the whole
                    // filter before execution, so the text built above is not yet the final query.
                    SqlQueryService.CompleteQuery(command, "PV.EffluentStockSynthesis", "Id", filter);

                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // A new object per row; in Remove mode only Id is set and every other
                            // property keeps its default.
                            effluentStockSynthesis = new EffluentStockSynthesis();
                            effluentStockSynthesis.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                            if (action != SyncAction.Remove)
                            {
                                effluentStockSynthesis.HarvestYearId = SqlQueryService.GetGuidFromDataReader(dataReader, "HarvestYearId");
                                effluentStockSynthesis.FarmId = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmId");
                                effluentStockSynthesis.RealizedComment = SqlQueryService.GetStringFromDataReader(dataReader, "RealizedComment");
                                effluentStockSynthesis.PlannedComment = SqlQueryService.GetStringFromDataReader(dataReader, "PlannedComment");
                                effluentStockSynthesis.IsCalculatedWithInventoryChange = SqlQueryService.GetBoolFromDataReader(dataReader, "IsCalculatedWithInventoryChange");
                            }

                            result.Value.Add(effluentStockSynthesis);
                        }
                    }

                    // Complete depends on result, the same object the session was built with, so
                    // errors recorded by the session suppress it.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Upserts a whole collection in one round trip: each item becomes a row of a table
        /// variable, then one MERGE inserts or updates against the real table.
        /// </summary>
        public static void Save(EffluentStockSynthesisCollection effluentStockSynthesisCollection, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(effluentStockSynthesisCollection, nameof(effluentStockSynthesisCollection));

            // The table variable mirrors the MERGE key and the writable columns; Id is absent
            // because new ids are generated by the MERGE.
            var builder = new StringBuilder(" DECLARE @TmpTableEffluentStockSynthesis TABLE (DomainId int, FarmId uniqueidentifier, HarvestYearId uniqueidentifier, RealizedComment nvarchar(max), PlannedComment nvarchar(max), IsCalculatedWithInventoryChange bit) ");
            // Each item gets parameter names suffixed with its index; two items produce @FarmId0
            // and @FarmId1, @HarvestYearId0 and @HarvestYearId1, and so on, all sharing the one
            // @DomainId.
            for (int i = 0; i < effluentStockSynthesisCollection.Count; i++)
            {
                builder.AppendFormat(@"
                        INSERT INTO @TmpTableEffluentStockSynthesis (DomainId, FarmId, HarvestYearId, RealizedComment, PlannedComment, IsCalculatedWithInventoryChange) VALUES (@DomainId, @FarmId{0}, @HarvestYearId{0}, @RealizedComment{0}, @PlannedComment{0}, @IsCalculatedWithInventoryChange{0}) ", i);
            }

            // HOLDLOCK keeps the matched key range locked for the statement, so two concurrent
            // saves of the same farm and year cannot both take the insert branch. Matches use
            // domain, farm and harvest year; a match updates only the comments and the flag, a
            // miss inserts with NEWID().
            builder.Append(@" 
                        MERGE INTO
                            PV.EffluentStockSynthesis WITH (HOLDLOCK) ESS
                        USING @TmpTableEffluentStockSynthesis AS Source 
                        ON (Source.DomainId = ESS.DomainId AND Source.FarmId = ESS.FarmId AND Source.HarvestYearId = ESS.HarvestYearId)
                        WHEN NOT MATCHED THEN
                            INSERT (Id, DomainId, FarmId, HarvestYearId, RealizedComment, PlannedComment, IsCalculatedWithInventoryChange)
                            VALUES (NEWID(), DomainId, FarmId, HarvestYearId, RealizedComment, PlannedComment, IsCalculatedWithInventoryChange)
                        WHEN MATCHED THEN
                            UPDATE SET 
                                RealizedComment = Source.RealizedComment,
                                PlannedComment = Source.PlannedComment,
                                IsCalculatedWithInventoryChange = Source.IsCalculatedWithInventoryChange ;
                    ");

            // An empty collection still runs, declaring an empty table and merging nothing, so no
            // rows change.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (var command = session.CreateSqlCommand(builder.ToString()))
                {
                    // Five parameters per item plus one shared domain id; SQL Server accepts at
                    // most 2100 parameters per command, so 5n + 1 must stay at or below that,
                    // which allows up to 419 items.
                    for (int i = 0; i < effluentStockSynthesisCollection.Count; i++)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId" + i.ToString(), effluentStockSynthesisCollection[i].FarmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId" + i.ToString(), effluentStockSynthesisCollection[i].HarvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@RealizedComment" + i.ToString(), effluentStockSynthesisCollection[i].RealizedComment, false));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@PlannedComment" + i.ToString(), effluentStockSynthesisCollection[i].PlannedComment, false));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsCalculatedWithInventoryChange" + i.ToString(), effluentStockSynthesisCollection[i].IsCalculatedWithInventoryChange));
                    }
                    // The single domain parameter feeds every INSERT into the table variable, so
                    // all items are saved into the caller's domain.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    command.ExecuteNonQuery();
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }
        /// <summary>
        /// Inserts one row with the Id already set on the object, unlike Save and TryInitialize
        /// which let SQL Server generate it.
        /// </summary>
        public static void Add(EffluentStockSynthesis effluentStockSynthesis, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(effluentStockSynthesis, nameof(effluentStockSynthesis));


            string query = @" 
     INSERT INTO PV.EffluentStockSynthesis
           (Id
           ,DomainId
           ,HarvestYearId
           ,FarmId
           ,RealizedComment
           ,PlannedComment
           ,IsCalculatedWithInventoryChange)
     VALUES
           (@Id
           ,@DomainId
           ,@HarvestYearId
           ,@FarmId
           ,@RealizedComment
           ,@PlannedComment
           ,@IsCalculatedWithInventoryChange) ;
                    ";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    // The id is taken as given; a duplicate id surfaces as a database error
                    // handled by the session.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", effluentStockSynthesis.Id));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", effluentStockSynthesis.FarmId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", effluentStockSynthesis.HarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@RealizedComment", effluentStockSynthesis.RealizedComment, false));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@PlannedComment", effluentStockSynthesis.PlannedComment, false));
                    command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsCalculatedWithInventoryChange", effluentStockSynthesis.IsCalculatedWithInventoryChange));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The sync context is attached just before execution, as in Delete and Update.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.EffluentStockSynthesis, command);

                    command.ExecuteNonQuery();

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }
        /// <summary>
        /// Rewrites farm, harvest year, both comments and the flag of the row matched by Id within
        /// the current domain.
        /// </summary>
        public static void Update(EffluentStockSynthesis effluentStockSynthesis, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(effluentStockSynthesis, nameof(effluentStockSynthesis));

            // The WHERE uses only Id and DomainId, so farm and harvest year themselves can be
            // moved; an Id not present in the domain changes zero rows without raising an error.
            string query = @" 
            UPDATE PV.EffluentStockSynthesis
   SET HarvestYearId = @HarvestYearId
      ,FarmId = @FarmId
      ,RealizedComment = @RealizedComment
      ,PlannedComment = @PlannedComment
      ,IsCalculatedWithInventoryChange = @IsCalculatedWithInventoryChange
 WHERE Id = @Id AND DomainId = @DomainId ;
                    ";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", effluentStockSynthesis.Id));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", effluentStockSynthesis.FarmId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", effluentStockSynthesis.HarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@RealizedComment", effluentStockSynthesis.RealizedComment, false));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@PlannedComment", effluentStockSynthesis.PlannedComment, false));
                    command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsCalculatedWithInventoryChange", effluentStockSynthesis.IsCalculatedWithInventoryChange));

                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.EffluentStockSynthesis, command);

                    command.ExecuteNonQuery();

                    // Completion follows the same rule as the other session methods: only a
                    // still-successful result commits.
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the synthesis for a farm and harvest year on demand, copying the
        /// inventory-change flag from the same farm's previous campaign, and returns a fresh result
        /// describing the outcome.
        /// </summary>
        internal static BusinessResult TryInitialize(Guid farmId, Guid harvestYearId, Connect connect)
        {
            // The result is created here rather than passed in, so callers only see this call's
            // own violations.
            BusinessResult businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(farmId, nameof(farmId));
            ParameterHelper.CheckNullParameter(harvestYearId, nameof(harvestYearId));

            // Nothing happens if a row already exists for the three keys. Otherwise the harvest
            // year's YearId is looked up, and the same farm's row whose harvest year has YearId
            // one lower supplies the flag; for YearId 12 the source is the row tied to YearId 11.
            // If no such row exists, the harvest year is unknown, or the copied flag is null,
            // nothing is inserted. A created row leaves both comments unset.
            string query = @"    IF NOT EXISTS (
        SELECT 1
        FROM PV.EffluentStockSynthesis
        WHERE DomainId = @DomainId
        AND HarvestYearId = @HarvestYearId
        AND FarmId = @FarmId
    )
    BEGIN
        -- Valeur de la campagne de @HarvestYearId
        DECLARE @CurrentYear INT;
        SELECT @CurrentYear = YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId AND DomainId = @DomainId;

        -- Récupérer la valeur de IsCalculatedWithInventoryChange de la campagne précédente
        DECLARE @IsCalculatedWithInventoryChange BIT;
        SELECT @IsCalculatedWithInventoryChange = IsCalculatedWithInventoryChange
        FROM PV.EffluentStockSynthesis ESS
        INNER JOIN PV.HarvestYear HY ON HY.DomainId = ESS.DomainId AND HY.Id = ESS.HarvestYearId
        WHERE  HY.YearId = @CurrentYear - 1
            AND ESS.DomainId = @DomainId
            AND ESS.FarmId = @FarmId;

        -- Une valeur d'initialisation de IsCalculatedWithInventoryChange est trouvée
        IF @IsCalculatedWithInventoryChange IS NOT NULL
        BEGIN
	        -- Insérer le nouvel enregistrement
	        INSERT INTO PV.EffluentStockSynthesis (
		        Id,
		        DomainId,
		        HarvestYearId,
		        FarmId,
		        IsCalculatedWithInventoryChange
	        )
	        VALUES (
		        NEWID(),
		        @DomainId,
		        @HarvestYearId,
		        @FarmId,
		        @IsCalculatedWithInventoryChange
	        );
        END
    END";

            // This session is built with the caller's Connect, unlike the other session methods
            // here, so the insert can take part in the caller's connection.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    command.ExecuteNonQuery();

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            // Returned even on success, so callers can inspect it the same way whether or not a
            // row was created.
            return businessResult;
        }
    }

}
