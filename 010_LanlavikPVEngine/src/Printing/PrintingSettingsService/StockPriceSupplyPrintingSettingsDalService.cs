/*
 * Reads and writes stock price supply print settings in the PV.StockPriceSupplyPrintingSettings
 * table, where rows are keyed by domain, an optional third and a document. The public LoadSettings
 * and SaveSettings overloads store the document id in an instance field and then call the base
 * class. The single-row database overrides read that field instead of taking a document argument,
 * so the overloads must run first on the same instance. The client-level methods read all of a
 * domain's rows for one third together with its rows that have no third, and write batches
 * according to the current sync action. Each database method apart from Delete runs in a
 * transaction scope that completes only when the business result has no violations, and records
 * SqlException errors in that result instead of throwing them.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.Sync;
using System.Collections.Generic;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Settings DAL for one table, built on SettingsBaseDalService; the instance keeps the current
    /// document id between calls, so an instance should not be shared by calls for different
    /// documents at the same time.
    /// </summary>
    public class StockPriceSupplyPrintingSettingsDalService : SettingsBaseDalService
    {
        #region Fields
        /// <summary>
        /// Document filter used by LoadDataBaseSettings and SaveDataBaseSettings. It starts as
        /// Guid.Empty and keeps the last value set, so a call that bypasses the overloads below
        /// uses the previous document.
        /// </summary>
        private Guid _documentId = Guid.Empty;

        #endregion
        /// <summary>
        /// Concept passed to SyncSqlQueryService.UseContextInQuery by the client-level save; being
        /// static, it is the same for every instance.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.PrintingSettingsStockPriceSupply;

        /// <summary>
        /// Stores the document id before the base load, which has no document parameter, so
        /// LoadDataBaseSettings filters on this document; the base result is returned as is.
        /// </summary>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            _documentId = documentId;
            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Stores the document id before the base save, so SaveDataBaseSettings writes the row of
        /// this document.
        /// </summary>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            _documentId = documentId;
            base.SaveSettings(settings, level, out businessResult);
        }

        #region SettingsBaseDalService Members

        /// <summary>
        /// Loads engine print settings on server database
        /// </summary>
        /// <param name="level">Associated context level</param>
        /// <param name="thirdId">Id of related context object</param>
        /// <param name="domainId">Work domain id</param>
        /// <param name="connect">Connect object</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>Print settings of requested context level</returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {


            // A new result is created first so the out parameter is assigned on every path,
            // including the null return after a SqlException.
            businessResult = new BusinessResult();
            StockPriceSupplyPrintingSettings settings = null;
            // The scope option is derived from the incoming connect, so the read can join the
            // caller's transaction; the local connection obtained in the try is released in the
            // finally even when reading fails.
            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = null;
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    var query = @"SELECT
                                            Id,
                                            PeriodKindId,
                                            StartingDate,
                                            EndingDate
                                        ,IsPlannedAction
                                        ,IsRealizedAction
                                    FROM PV.StockPriceSupplyPrintingSettings
                                    WHERE DomainId = @DomainId ";
                    // The third filter applies only when the level is Third and an id is given;
                    // any other level, or Third without an id, matches rows with no third.
                    // Example: level Third with thirdId T adds ThirdId = @ThirdId, while Third
                    // with a null thirdId falls back to ThirdId IS NULL.
                    if (level == PVContextLevel.Third && thirdId.HasValue)
                    {
                        query += " AND ThirdId = @ThirdId ";
                    }
                    else
                    {
                        query += " AND ThirdId IS NULL ";
                    }
                    // The document filter is always appended, so every load is limited to the
                    // document last stored in _documentId.
                    query += " AND DocumentId = @DocumentId ";
                    using (var sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        // @ThirdId is added under the same condition that added its clause; the
                        // two tests must stay in step, otherwise the command would refer to an
                        // undeclared parameter.
                        if (level == PVContextLevel.Third && thirdId.HasValue)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        using (var dataReader = sqlCommand.ExecuteReader())
                        {
                            // Each row replaces settings, so if several rows match, only the last
                            // one read is returned; with no matching row the method returns null.
                            while (dataReader.Read())
                            {
                                settings = new StockPriceSupplyPrintingSettings();
                                settings.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                // DocumentId is not selected, so it is copied from the field,
                                // which equals the filter value.
                                settings.DocumentId = _documentId;
                                settings.PeriodKindId = SqlQueryService.GetIntFromDataReader(dataReader, "PeriodKindId");
                                settings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "StartingDate");
                                settings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "EndingDate");
                                settings.IsPlannedAction = SqlQueryService.GetBoolFromDataReader(dataReader, "IsPlannedAction");
                                settings.IsRealizedAction = SqlQueryService.GetBoolFromDataReader(dataReader, "IsRealizedAction");
                            }
                        }
                    }
                    // With a violation the scope is left uncompleted and its work is rolled back
                    // when the using block disposes it.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e) { new SqlDataExceptionHandler<StockPriceSupplyPrintingSettings>().Analyze(e, businessResult); return null; }
                finally { DalHelper.DisposeConnectLocal(connectLocal, connect); }
            }
            // Null here means no row matched; a SqlException also yields null, through the early
            // return in the catch.
            return settings;
        }

        /// <summary>
        /// Save engine print settings on server database
        /// </summary>
        /// <param name="level">Associated context level</param>
        /// <param name="thirdId">Id of related context object</param>
        /// <param name="domainId">Work domain id</param>
        /// <param name="settings">Print settings to be saved</param>
        /// <param name="connect">Connect object</param>
        /// <param name="businessResult">Business result</param>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            // Fresh result, so callers always get a non-null result even when nothing is written.
            businessResult = new BusinessResult();

            // Direct cast: any other SettingsBase type throws InvalidCastException before a
            // statement is built.
            var printSettings = (StockPriceSupplyPrintingSettings)settings;

            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = null;
                // Stays 0 when the update matches no row and also when it fails with a
                // SqlException; both cases lead to the insert below.
                int numberOfModifiedRecords = 0;
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    var query = @"UPDATE PV.StockPriceSupplyPrintingSettings
                              SET   PeriodKindId = @PeriodKindId,
                                    StartingDate = @StartingDate,
                                    EndingDate = @EndingDate
                                    ,IsPlannedAction = @IsPlannedAction
                                    ,IsRealizedAction = @IsRealizedAction
                              WHERE DomainId = @DomainId ";
                    // Unlike the load, the third filter here depends only on whether thirdId has a
                    // value, not on the level.
                    if (!thirdId.HasValue)
                    {
                        query += " AND ThirdId IS NULL ";
                    }
                    else
                    {
                        query += " AND ThirdId = @ThirdId ";
                    }
                    query += " AND  DocumentId = @DocumentId; ";
                    using (var sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // @ThirdId is always declared, carrying the nullable id; when the IS NULL
                        // clause was chosen the statement simply does not refer to it.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", printSettings.PeriodKindId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", printSettings.StartingDate));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", printSettings.EndingDate));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPlannedAction", printSettings.IsPlannedAction));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsRealizedAction", printSettings.IsRealizedAction));
                        // An update error is recorded in the business result instead of rethrown,
                        // so control still reaches the insert check.
                        try { numberOfModifiedRecords = sqlCommand.ExecuteNonQuery(); }
                        catch (SqlException e) { new SqlDataExceptionHandler<WorkSheetPrintingSettings>().Analyze(e, businessResult); }
                    }
                    // Update-or-insert: a row is created only when the update changed nothing for
                    // this domain, third and document. Example: the first save for document D with
                    // no third updates 0 rows and inserts one; a second save updates 1 row and
                    // skips the insert.
                    if (numberOfModifiedRecords == 0)
                    {
                        query = @"INSERT INTO PV.StockPriceSupplyPrintingSettings(Id, ThirdId, DomainId, DocumentId, PeriodKindId, StartingDate, EndingDate, IsPlannedAction, IsRealizedAction)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @PeriodKindId, @StartingDate, @EndingDate, @IsPlannedAction, @IsRealizedAction);";
                        using (var sqlCommand = connectLocal.CreateSqlCommand(query))
                        {
                            sqlCommand.Parameters.Clear();
                            // The new row takes its Id from the settings object; a failing insert
                            // is recorded in the business result like the update.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", printSettings.SettingsId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", printSettings.PeriodKindId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", printSettings.StartingDate));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", printSettings.EndingDate));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPlannedAction", printSettings.IsPlannedAction));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsRealizedAction", printSettings.IsRealizedAction));
                            try { sqlCommand.ExecuteNonQuery(); }
                            catch (SqlException e) { new SqlDataExceptionHandler<StockPriceSupplyPrintingSettings>().Analyze(e, businessResult); }
                        }
                    }
                    // A violation from either statement leaves the scope uncompleted, so the
                    // update and insert are rolled back together.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e) { new SqlDataExceptionHandler<StockPriceSupplyPrintingSettings>().Analyze(e, businessResult); }
                finally { DalHelper.DisposeConnectLocal(connectLocal, connect); }
            }
        }

        /// <summary>
        /// Load all print setting earlier defined , useful for third settings
        /// </summary>
        /// <param name="filterBase">Filter base</param>
        /// <param name="thirdId">Id of related context object</param>
        /// <param name="connect">Connect object</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>All print settings given client level</returns>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // A null filter is rejected before any database work starts.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            // The check receives whether the filter level is IdDomain; the same test later decides
            // whether the sync context ids are reset.
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.IdDomain);
            businessResult = new BusinessResult();
            var printSettings = new SettingsBaseCollection();
            StockPriceSupplyPrintingSettings settings = null;
            // The domain comes from the current service context, not from a parameter, so this
            // method reads only the caller's domain.
            var domainId = ServiceContext.Current.DomainId;
            var syncAction = SyncSqlQueryService.GetSyncAction();
            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = null;
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // Selects the domain's rows for the given third plus those with no third; the
                    // text is passed to SqlQueryService.CompleteQuery with the table and key names
                    // before it runs.
                    var query = @"@SELECT
                                    PV.StockPriceSupplyPrintingSettings.Id,
                                    PV.StockPriceSupplyPrintingSettings.PeriodKindId,
                                    PV.StockPriceSupplyPrintingSettings.DocumentId,
                                    PV.StockPriceSupplyPrintingSettings.StartingDate,
                                    PV.StockPriceSupplyPrintingSettings.EndingDate,
                                    PV.StockPriceSupplyPrintingSettings.ThirdId
                                        ,PV.StockPriceSupplyPrintingSettings.IsPlannedAction
                                        ,PV.StockPriceSupplyPrintingSettings.IsRealizedAction

                                @FROM PV.StockPriceSupplyPrintingSettings
                                @WHERE PV.StockPriceSupplyPrintingSettings.DomainId = @DomainId
                                    AND (PV.StockPriceSupplyPrintingSettings.ThirdId = @ThirdId OR PV.StockPriceSupplyPrintingSettings.ThirdId IS NULL) ; ";
                    using (var sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // An empty Guid is treated like a missing id, and @ThirdId is then created
                        // through the overload that takes no value.
                        if (thirdId.HasValue && thirdId != Guid.Empty)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        else
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId"));
                        }
                        // At IdDomain level, the last added or last updated entity id of the
                        // current sync context is set to the string form of Guid.Empty, depending
                        // on the sync action; other actions leave the context as it is.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.IdDomain)
                        {
                            if (syncAction == SyncAction.Add)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            }
                            if (syncAction == SyncAction.Update)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                            }
                        }

                        // Runs after every parameter is added and before execution, with the table
                        // name and its key column.
                        SqlQueryService.CompleteQuery(sqlCommand, "PV.StockPriceSupplyPrintingSettings", "Id");

                        using (var dataReader = sqlCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // A new object per row, so each row becomes its own collection
                                // entry, unlike the single-object load above.
                                settings = new StockPriceSupplyPrintingSettings();
                                settings.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                settings.DocumentId = SqlQueryService.GetGuidFromDataReader(dataReader, "DocumentId");

                                settings.PeriodKindId = SqlQueryService.GetIntFromDataReader(dataReader, "PeriodKindId");
                                settings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "StartingDate");
                                settings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "EndingDate");

                                // The thirdId argument is reused here as a per-row value; rows
                                // with a null or empty third leave ThirdId at the default of a new
                                // settings object.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ThirdId");
                                if (thirdId.HasValue && thirdId != Guid.Empty)
                                {
                                    settings.ThirdId = thirdId.Value;
                                }
                                settings.IsPlannedAction = SqlQueryService.GetBoolFromDataReader(dataReader, "IsPlannedAction");
                                settings.IsRealizedAction = SqlQueryService.GetBoolFromDataReader(dataReader, "IsRealizedAction");

                                printSettings.Add(settings);
                            }
                        }
                    }
                    // Completes the read scope only when the business result stayed free of
                    // violations.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e) { new SqlDataExceptionHandler<StockPriceSupplyPrintingSettings>().Analyze(e, businessResult); return null; }
                finally { DalHelper.DisposeConnectLocal(connectLocal, connect); }
            }
            // An empty collection means no row matched; null is returned only after a
            // SqlException.
            return printSettings;
        }

        /// <summary>
        /// Save engine print settings on server database for third client level
        /// </summary>
        /// <param name="settingsBases">Print settings</param>
        /// <param name="connect">Connect object</param>
        /// <param name="businessResult">Business result</param>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // A null collection is rejected before the result or the scope is created.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
            businessResult = new BusinessResult();
            // The sync action decides the write: Update runs one UPDATE per item, Add one INSERT
            // per item, and any other action writes nothing yet still completes the scope.
            var syncAction = SyncSqlQueryService.GetSyncAction();
            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = null;
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    if (syncAction == SyncAction.Update)
                    {
                        // foreach casts each element to StockPriceSupplyPrintingSettings, so an
                        // entry of another type throws InvalidCastException; null entries are
                        // skipped below.
                        foreach (StockPriceSupplyPrintingSettings settings in settingsBases)
                        {
                            if (settings != null)
                            {
                                // Each item has its own try, so one failing row is recorded and
                                // the loop continues; the collected violations then keep the whole
                                // scope from completing.
                                try
                                {
                                    // Rows are found by domain, document and third, not by the
                                    // settings Id, so DocumentId is both set and filtered with the
                                    // same value.
                                    var query = @"UPDATE PV.StockPriceSupplyPrintingSettings
                                                              SET
                                                                PeriodKindId = @PeriodKindId,
                                                                DocumentId = @DocumentId,
                                                                StartingDate = @StartingDate,
                                                                EndingDate = @EndingDate
                                                                ,IsPlannedAction = @IsPlannedAction
                                                                ,IsRealizedAction = @IsRealizedAction
                                                            WHERE DomainId = @DomainId 
                                                            AND DocumentId = @DocumentId ";
                                    // GuidHelper.IsNullOrEmpty chooses the third clause, and the
                                    // parameter below is added under the same test so the clause
                                    // and parameter stay aligned.
                                    if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                    {
                                        query += " AND PV.StockPriceSupplyPrintingSettings.ThirdId = @ThirdId ; ";
                                    }
                                    else
                                    {
                                        query += " AND PV.StockPriceSupplyPrintingSettings.ThirdId IS NULL ; ";
                                    }
                                    using (var sqlCommand = connectLocal.CreateSqlCommand(query))
                                    {
                                        sqlCommand.Parameters.Clear();
                                        // The domain parameter comes from
                                        // SqlQueryService.CreateDomainIdParameter rather than from
                                        // an argument.
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                        {
                                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                        }
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", settings.DocumentId));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", settings.PeriodKindId));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", settings.StartingDate));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", settings.EndingDate));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPlannedAction", settings.IsPlannedAction));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsRealizedAction", settings.IsRealizedAction));
                                        // Applies the sync context for this class's concept to the
                                        // command right before it runs.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                                        sqlCommand.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException e) { new SqlDataExceptionHandler<StockPriceSupplyPrintingSettings>().Analyze(e, businessResult); }
                            }
                        }
                    }
                    else if (syncAction == SyncAction.Add)
                    {
                        // Each non-null item is inserted as a new row under its own SettingsId; no
                        // update is tried first, unlike SaveDataBaseSettings.
                        foreach (StockPriceSupplyPrintingSettings settings in settingsBases)
                        {
                            if (settings != null)
                            {
                                try
                                {
                                    var query = @"INSERT INTO PV.StockPriceSupplyPrintingSettings(
                                                                        Id,
                                                                        ThirdId,
                                                                        DomainId,
                                                                        DocumentId,
                                                                        PeriodKindId,
                                                                        StartingDate,
                                                                        EndingDate
                                                                        ,IsPlannedAction
                                                                        ,IsRealizedAction)
                                                                VALUES(
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId,
                                                                        @DocumentId,
                                                                        @PeriodKindId,
                                                                        @StartingDate,
                                                                        @EndingDate
                                                                        ,@IsPlannedAction
                                                                        ,@IsRealizedAction);";
                                    using (var sqlCommand = connectLocal.CreateSqlCommand(query))
                                    {
                                        sqlCommand.Parameters.Clear();
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));
                                        // Null or empty third ids go through the overload without
                                        // a value, since the INSERT always names @ThirdId.
                                        if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                        {
                                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                        }
                                        else
                                        {
                                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId"));
                                        }
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", settings.DocumentId));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", settings.PeriodKindId));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", settings.StartingDate));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", settings.EndingDate));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPlannedAction", settings.IsPlannedAction));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsRealizedAction", settings.IsRealizedAction));
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                                        sqlCommand.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException e) { new SqlDataExceptionHandler<StockPriceSupplyPrintingSettings>().Analyze(e, businessResult); }
                            }
                        }
                    }
                    // One violation from any item leaves the scope uncompleted, so every write of
                    // the batch is rolled back together.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e) { new SqlDataExceptionHandler<StockPriceSupplyPrintingSettings>().Analyze(e, businessResult); }
                finally { DalHelper.DisposeConnectLocal(connectLocal, connect); }
            }
        }

        /// <summary>
        /// Removes this table's settings for the given third ids through the generic base helper,
        /// passing the table name and the handler type; the business result comes from the caller
        /// and is not created here.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            DeleteSettings<StockPriceSupplyPrintingSettings, SqlDataExceptionHandler<StockPriceSupplyPrintingSettings>>(thirdIds, "PV.StockPriceSupplyPrintingSettings", connect, businessResult);
        }
        #endregion SettingsBaseDalService Members
    }
}
