/*
 * Reads and writes the print settings of a technical itinerary document in the
 * PV.TechnicalItineraryPrintingSettings table, on top of the generic SettingsBaseDalService.
 * LoadSettings and SaveSettings store the document id in _documentId and then hand off to the base
 * class, while LoadDataBaseSettings and SaveDataBaseSettings filter and write by that stored id,
 * so the id must be set first. The client-level methods read every domain row for one third or for
 * no third, or write a whole collection as inserts or updates chosen by the current sync action.
 * Each database method opens a TransactionScope and a local connection, sends SqlException to
 * SqlDataExceptionHandler, which records it in the BusinessResult, and completes the scope only
 * when that result holds no violations.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;
using System;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Sync;
using System.Transactions;
using Lanlavik.Data;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Data access service for one document's technical itinerary print settings. Its instance
    /// field _documentId carries the document id between the public entry points and the database
    /// overrides.
    /// </summary>
    public class TechnicalItineraryPrintingSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Sync concept passed to SyncSqlQueryService.UseContextInQuery before each insert or
        /// update in SaveAllClientLevelsSettings.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.BusinessDocumentSettingsConfiguration; }
        }
        #region PublicMethod

        /// <summary>
        /// Entry point for loading the settings of one document: it records documentId, then lets
        /// the base class resolve the settings for the given level.
        /// </summary>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            // Must be assigned before the base call, because LoadDataBaseSettings filters on
            // _documentId and copies it into the result rather than reading it from the row.
            _documentId = documentId;
            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Entry point for saving the settings of one document: it records documentId, then
        /// delegates to the base SaveSettings.
        /// </summary>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            // SaveDataBaseSettings writes _documentId into both its UPDATE filter and its INSERT
            // values, so the id has to be in place before the base call.
            _documentId = documentId;
            base.SaveSettings(settings, level, out businessResult);
        }

        /// <summary>
        /// Removes the rows of the given third ids from this settings table through the generic
        /// base DeleteSettings, which takes the entity type, the exception handler type and the
        /// table name.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            DeleteSettings<TechnicalItineraryPrintingSettings, SqlDataExceptionHandler<TechnicalItineraryPrintingSettings>>(thirdIds, "PV.TechnicalItineraryPrintingSettings", connect, businessResult);
        }

        /// <summary>
        /// Returns every row of the current domain whose ThirdId equals thirdId or is NULL, one
        /// TechnicalItineraryPrintingSettings per row. Returns null when a SqlException is raised
        /// and the error has been recorded in businessResult.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            #region Check input parameters
            // filterBase must not be null. The sync check is given a boolean that is true only
            // when the filter asks for the ServiceModel info level.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.ServiceModel);
            #endregion

            // A new BusinessResult is created on every call, so violations from earlier calls are
            // never carried over.
            businessResult = new BusinessResult();

            SettingsBaseCollection technicalItineraryPrintingSettingsCollection = new SettingsBaseCollection();
            TechnicalItineraryPrintingSettings technicalItineraryPrintingSettings = null;
            Connect connectLocal = null;
            String sqlText = "";
            SqlCommand sqlCommand;
            SqlDataReader sqlDataReader = null;
            // The domain comes from the current service context, unlike LoadDataBaseSettings and
            // SaveDataBaseSettings, which receive domainId as an argument.
            Int32 domainId = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.DomainId;

            // The sync action is read once, before the transaction, and later decides which sync
            // context id is reset.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // DalHelper.GetTransactionScopeOption(connect) chooses the scope option from the
            // caller's connection. If Complete is not called, disposing the scope at the end of
            // the using block rolls the work back.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // When the caller passes a connection, DalHelper gives it back, and the
                    // finally block releases the local connection through
                    // DisposeConnectLocal(connectLocal, connect).
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // Selects the same columns that the loop below reads by name. The ThirdId OR
                    // NULL condition returns both the third-specific rows and the shared rows
                    // without a third.
                    sqlText = @"@SELECT
                                    PV.TechnicalItineraryPrintingSettings.Id,
                                    PV.TechnicalItineraryPrintingSettings.DocumentId,
                                    PV.TechnicalItineraryPrintingSettings.PeriodKindId,
                                    PV.TechnicalItineraryPrintingSettings.ThirdId,
                                    PV.TechnicalItineraryPrintingSettings.StartingDate,
                                    PV.TechnicalItineraryPrintingSettings.EndingDate,
                                    PV.TechnicalItineraryPrintingSettings.IsPlannedAction,
                                    PV.TechnicalItineraryPrintingSettings.IsRealizedAction
                                @FROM
                                    PV.TechnicalItineraryPrintingSettings
                                @WHERE
                                    PV.TechnicalItineraryPrintingSettings.DomainId = @DomainId
                                    AND
                                    (PV.TechnicalItineraryPrintingSettings.ThirdId = @ThirdId
                                    OR
                                    PV.TechnicalItineraryPrintingSettings.ThirdId IS NULL) ; ";
                    using (sqlCommand = connectLocal.CreateSqlCommand(sqlText))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // A null or empty thirdId is sent as a NULL parameter. Under the usual SQL
                        // null comparison, ThirdId = NULL matches nothing, so only the rows with a
                        // NULL ThirdId are returned.
                        if (!GuidHelper.IsNullOrEmpty(thirdId))
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        else
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                        #region Les paramètres sync

                        // Only for ServiceModel-level filters: the sync context's last added or
                        // last updated entity id is reset to the empty GUID string, depending on
                        // whether the action is Insert or Update.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.ServiceModel)
                        {
                            if (syncAction == SyncAction.Insert)
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            if (syncAction == SyncAction.Update)
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }
                        #endregion

                        // CompleteQuery is given the table name and its key column, and it runs on
                        // the command after all parameters are in place and just before execution.
                        SqlQueryService.CompleteQuery(sqlCommand, "PV.TechnicalItineraryPrintingSettings", "Id");

                        // The reader is disposed before the transaction scope is completed below.
                        using (sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            while (sqlDataReader.Read())
                            {
                                // A new settings object is built for each row, so the collection
                                // holds one entry per row and is empty when no row matches.
                                technicalItineraryPrintingSettings = new TechnicalItineraryPrintingSettings();
                                technicalItineraryPrintingSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");
                                technicalItineraryPrintingSettings.DocumentId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "DocumentId");
                                technicalItineraryPrintingSettings.PeriodKindId = SqlQueryService.GetIntFromDataReader(sqlDataReader, "PeriodKindId");
                                technicalItineraryPrintingSettings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(sqlDataReader, "StartingDate", DateTimeKind.Unspecified);
                                technicalItineraryPrintingSettings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(sqlDataReader, "EndingDate", DateTimeKind.Unspecified);
                                technicalItineraryPrintingSettings.IsPlannedAction = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsPlannedAction");
                                technicalItineraryPrintingSettings.IsRealizedAction = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsRealizedAction");
                                // The thirdId parameter is reused here to hold each row's ThirdId.
                                // Its original value has already been copied into the @ThirdId
                                // parameter, so overwriting it has no effect on the query.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "ThirdId");
                                // Rows with a NULL or empty ThirdId leave the object's ThirdId at
                                // its default value.
                                if (!GuidHelper.IsNullOrEmpty(thirdId))
                                    technicalItineraryPrintingSettings.ThirdId = thirdId.Value;

                                technicalItineraryPrintingSettingsCollection.Add(technicalItineraryPrintingSettings);
                            }
                        }
                    }

                    // A read only adds violations to businessResult by its own choice, and this
                    // method adds none itself, so the scope is completed whenever the read
                    // finishes.
                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                catch (SqlException ex)
                {
                    // SqlDataExceptionHandler turns the SqlException into entries on
                    // businessResult instead of letting it propagate.
                    SqlDataExceptionHandler<TechnicalItineraryPrintingSettings> sqlDataExceptionHandler = new SqlDataExceptionHandler<TechnicalItineraryPrintingSettings>();
                    sqlDataExceptionHandler.Analyze(ex, businessResult);
                    // Returning null rather than the partly filled collection means callers must
                    // check for null or look at businessResult. The scope is left without
                    // Complete.
                    return null;
                }
                finally
                {
                    // Runs on success, on the early return and on any exception that escapes, so
                    // the local connection is always released.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            return technicalItineraryPrintingSettingsCollection;
        }

        /// <summary>
        /// Writes a whole collection of settings. Every entry is an UPDATE when the sync action is
        /// Update and an INSERT when it is Insert. For any other action nothing is written and the
        /// scope is completed.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            #region Check input parameters
            // A null collection is rejected up front. Null entries inside the collection are
            // skipped further down.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
            #endregion

            businessResult = new BusinessResult();

            Connect connectLocal = null;
            SqlCommand sqlCommand;
            string sqlText;

            // The sync action picks the branch for the whole collection: every entry gets the same
            // statement kind.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // Update branch: rows are matched by domain, DocumentId and ThirdId, not by
                    // the Id column, so SettingsId plays no part in an update.
                    if (syncAction == SyncAction.Update)
                    {
                        // The typed foreach casts each element to
                        // TechnicalItineraryPrintingSettings. An element of another SettingsBase
                        // type raises InvalidCastException, which neither SqlException handler
                        // catches.
                        foreach (TechnicalItineraryPrintingSettings technicalItineraryPrintingSettings in settingsBases)
                        {
                            if (technicalItineraryPrintingSettings != null)
                            {
                                try
                                {
                                    // DocumentId is both set and used as a filter with the same
                                    // @DocumentId value, so an update never moves a row to another
                                    // document.
                                    sqlText = @"UPDATE PV.TechnicalItineraryPrintingSettings
                                                              SET
                                                                PeriodKindId = @PeriodKindId,
                                                                DocumentId = @DocumentId,
                                                                StartingDate = @StartingDate,
                                                                EndingDate = @EndingDate,
                                                                IsPlannedAction = @IsPlannedAction,
                                                                IsRealizedAction = @IsRealizedAction
                                                            WHERE
                                                                DomainId = @DomainId 
                                                                AND
                                                                DocumentId = @DocumentId ";

                                    // Without a ThirdId, the text uses IS NULL instead of a
                                    // parameter, which is why @ThirdId is added below only when a
                                    // third is present.
                                    if (!GuidHelper.IsNullOrEmpty(technicalItineraryPrintingSettings.ThirdId))
                                        sqlText += @" AND PV.TechnicalItineraryPrintingSettings.ThirdId = @ThirdId ; ";
                                    else
                                        sqlText += @" AND PV.TechnicalItineraryPrintingSettings.ThirdId IS NULL ; ";

                                    using (sqlCommand = connectLocal.CreateSqlCommand(sqlText))
                                    {
                                        sqlCommand.Parameters.Clear();
                                        // CreateDomainIdParameter is called without an argument,
                                        // whereas LoadAllClientLevelsSettings passes the domain id
                                        // it reads from ServiceContext.Current.
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        if (!GuidHelper.IsNullOrEmpty(technicalItineraryPrintingSettings.ThirdId))
                                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", technicalItineraryPrintingSettings.ThirdId));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", technicalItineraryPrintingSettings.DocumentId));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", technicalItineraryPrintingSettings.PeriodKindId));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", technicalItineraryPrintingSettings.StartingDate));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", technicalItineraryPrintingSettings.EndingDate));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPlannedAction", technicalItineraryPrintingSettings.IsPlannedAction));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRealizedAction", technicalItineraryPrintingSettings.IsRealizedAction));

                                        // UseContextInQuery is given this class's SyncConcept and
                                        // the command just before it runs, after all its own
                                        // parameters have been added.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                                        sqlCommand.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException ex)
                                {
                                    // A failure on one entry is recorded and the loop goes on with
                                    // the next one. Because businessResult then holds a violation,
                                    // the scope is not completed, so the whole batch is rolled
                                    // back, including the entries that succeeded.
                                    SqlDataExceptionHandler<TechnicalItineraryPrintingSettings> sqlDataExceptionHandler = new SqlDataExceptionHandler<TechnicalItineraryPrintingSettings>();
                                    sqlDataExceptionHandler.Analyze(ex, businessResult);
                                }
                            }
                        }
                    }
                    else if (syncAction == SyncAction.Insert)
                    {
                        // Insert branch: every non-null entry becomes a new row whose Id is its
                        // SettingsId and whose DomainId comes from CreateDomainIdParameter.
                        foreach (TechnicalItineraryPrintingSettings technicalItineraryPrintingSettings in settingsBases)
                        {
                            if (technicalItineraryPrintingSettings != null)
                            {
                                try
                                {
                                    string strSqlText = @"INSERT INTO PV.TechnicalItineraryPrintingSettings(
                                                                        Id,
                                                                        ThirdId,
                                                                        DomainId,
                                                                        DocumentId,
                                                                        PeriodKindId,
                                                                        StartingDate,
                                                                        EndingDate,
                                                                        IsPlannedAction,
                                                                        IsRealizedAction)
                                                                VALUES(
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId,
                                                                        @DocumentId,
                                                                        @PeriodKindId,
                                                                        @StartingDate,
                                                                        @EndingDate,
                                                                        @IsPlannedAction,
                                                                        @IsRealizedAction);";
                                    using (sqlCommand = connectLocal.CreateSqlCommand(strSqlText))
                                    {
                                        sqlCommand.Parameters.Clear();
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", technicalItineraryPrintingSettings.SettingsId));
                                        // An empty ThirdId is stored as NULL, the same form the IS
                                        // NULL filters in this class look for.
                                        if (!GuidHelper.IsNullOrEmpty(technicalItineraryPrintingSettings.ThirdId))
                                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", technicalItineraryPrintingSettings.ThirdId));
                                        else
                                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", technicalItineraryPrintingSettings.DocumentId));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", technicalItineraryPrintingSettings.PeriodKindId));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", technicalItineraryPrintingSettings.StartingDate));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", technicalItineraryPrintingSettings.EndingDate));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPlannedAction", technicalItineraryPrintingSettings.IsPlannedAction));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRealizedAction", technicalItineraryPrintingSettings.IsRealizedAction));
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                                        sqlCommand.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException ex)
                                {
                                    // As in the update branch, the error is recorded and the loop
                                    // continues, and the recorded violation keeps the whole batch
                                    // from being committed.
                                    SqlDataExceptionHandler<TechnicalItineraryPrintingSettings> sqlDataExceptionHandler = new SqlDataExceptionHandler<TechnicalItineraryPrintingSettings>();
                                    sqlDataExceptionHandler.Analyze(ex, businessResult);
                                }
                            }
                        }
                    }

                    // Any SQL error caught per entry above makes HasViolations true, so the scope
                    // is left to roll back when it is disposed.
                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                catch (SqlException ex)
                {
                    // Catches SqlException raised outside the per-entry handlers, such as while
                    // the local connection is obtained.
                    SqlDataExceptionHandler<TechnicalItineraryPrintingSettings> sqlDataExceptionHandler = new SqlDataExceptionHandler<TechnicalItineraryPrintingSettings>();
                    sqlDataExceptionHandler.Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Loads the single settings row for _documentId at the given level. The row is
        /// third-specific only when level is Group and thirdId has a value; otherwise it is the row
        /// with a NULL ThirdId. Returns null when no row matches or when a SqlException is
        /// recorded.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            TechnicalItineraryPrintingSettings technicalItineraryPrintingSettings = null;
            SqlCommand sqlCommand;

            Connect connectLocal = null;
            // Uses the same transaction and connection pattern as the other methods, with the
            // domain taken from the domainId argument.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    string strSql = @"SELECT
                                            Id,
                                            PeriodKindId,
                                            ThirdId,
                                            StartingDate,
                                            EndingDate,
                                            IsPlannedAction,
                                            IsRealizedAction
                                    FROM
                                            PV.TechnicalItineraryPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";
                    // For example, level Group with a thirdId gives "AND ThirdId = @ThirdId". Any
                    // other level, or Group with a null thirdId, gives "AND ThirdId IS NULL", so
                    // those cases read the shared row.
                    if (level == PVContextLevel.Group && thirdId.HasValue)
                        strSql += @" AND ThirdId = @ThirdId ";
                    else
                        strSql += @" AND ThirdId IS NULL ";
                    // The document filter uses _documentId, so LoadSettings, or another way of
                    // setting the field, must run before this method.
                    strSql += @" AND  DocumentId = @DocumentId ";

                    using (sqlCommand = connectLocal.CreateSqlCommand(strSql))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // @ThirdId is added only under the same condition that put it into the
                        // text, so the parameter list always matches the SQL.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        if (level == PVContextLevel.Group && thirdId.HasValue)
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));

                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            // Each row read replaces the previous object, so if several rows
                            // match, the last one read is returned, and
                            // technicalItineraryPrintingSettings stays null when none do.
                            while (sqlDataReader.Read())
                            {
                                technicalItineraryPrintingSettings = new TechnicalItineraryPrintingSettings();
                                technicalItineraryPrintingSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");
                                // DocumentId is not in the SELECT list. It is copied from
                                // _documentId, which the WHERE clause already forced every row to
                                // match.
                                technicalItineraryPrintingSettings.DocumentId = _documentId;
                                technicalItineraryPrintingSettings.PeriodKindId = SqlQueryService.GetIntFromDataReader(sqlDataReader, "PeriodKindId");
                                technicalItineraryPrintingSettings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(sqlDataReader, "StartingDate", DateTimeKind.Unspecified);
                                technicalItineraryPrintingSettings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(sqlDataReader, "EndingDate", DateTimeKind.Unspecified);
                                technicalItineraryPrintingSettings.IsPlannedAction = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsPlannedAction");
                                technicalItineraryPrintingSettings.IsRealizedAction = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsRealizedAction");
                                // ThirdId is read only in the third-specific case. In the IS NULL
                                // case the column is NULL and the property keeps its default.
                                if (level == PVContextLevel.Group && thirdId.HasValue)
                                    technicalItineraryPrintingSettings.ThirdId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "ThirdId");
                            }
                        }
                    }

                    // Completed unless businessResult holds violations, which this read does not
                    // add itself.
                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandler<TechnicalItineraryPrintingSettings> sqlDataExceptionHandler = new SqlDataExceptionHandler<TechnicalItineraryPrintingSettings>();
                    sqlDataExceptionHandler.Analyze(ex, businessResult);
                    // The early return still runs the finally block, and the scope is disposed
                    // without Complete.
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            return technicalItineraryPrintingSettings;
        }

        /// <summary>
        /// Upserts one settings row for _documentId: it runs an UPDATE first and an INSERT only
        /// when the UPDATE affected no row. The domain and third come from the arguments, not from
        /// the settings object.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Direct cast: a SettingsBase of another type raises InvalidCastException here, before
            // any connection is opened.
            TechnicalItineraryPrintingSettings technicalItineraryPrintingSettings = (TechnicalItineraryPrintingSettings)settings;

            Connect connectLocal = null;
            int rowCount = 0;
            String strSqlText;
            SqlCommand sqlCommand;

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // The local connection is taken before the try, so a failure here is not handled
                // by the SqlException catch below, although the using still disposes the scope.
                connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    #region Update
                    // The update does not touch Id, ThirdId, DomainId or DocumentId. It only
                    // rewrites the period and the action flags of the matching row.
                    strSqlText = @"UPDATE PV.TechnicalItineraryPrintingSettings
                              SET   PeriodKindId = @PeriodKindId,
                                    StartingDate = @StartingDate,
                                    EndingDate = @EndingDate,
                                    IsPlannedAction = @IsPlannedAction,
                                    IsRealizedAction = @IsRealizedAction
                              WHERE DomainId = @DomainId ";
                    // A null thirdId means the shared row with a NULL ThirdId, and any value means
                    // that third's row. Unlike LoadDataBaseSettings, the level plays no part here.
                    if (!(thirdId.HasValue))
                        strSqlText += @" AND ThirdId IS NULL ";
                    else
                        strSqlText += @" AND ThirdId = @ThirdId ";
                    strSqlText += @" AND  DocumentId = @DocumentId; ";

                    using (sqlCommand = connectLocal.CreateSqlCommand(strSqlText))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // @ThirdId is always added, even when the text uses IS NULL. It is unused
                        // in that case but is needed by the INSERT below, which sets it again on
                        // its own command.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", technicalItineraryPrintingSettings.PeriodKindId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", technicalItineraryPrintingSettings.StartingDate));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", technicalItineraryPrintingSettings.EndingDate));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPlannedAction", technicalItineraryPrintingSettings.IsPlannedAction));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRealizedAction", technicalItineraryPrintingSettings.IsRealizedAction));
                        try
                        {
                            // ExecuteNonQuery returns the number of rows affected, and it is 0
                            // when no row matches the domain, third and document.
                            rowCount = sqlCommand.ExecuteNonQuery();
                        }
                        catch (SqlException ex)
                        {
                            // After an update error, rowCount stays 0, so the INSERT below is
                            // still attempted. The recorded violation then stops the scope from
                            // being completed either way.
                            SqlDataExceptionHandler<TechnicalItineraryPrintingSettings> sqlDataExceptionHandler = new SqlDataExceptionHandler<TechnicalItineraryPrintingSettings>();
                            sqlDataExceptionHandler.Analyze(ex, businessResult);
                        }
                    }
                    #endregion

                    #region Insert
                    // For example, on the first save for a document and a NULL third, the UPDATE
                    // matches 0 rows and a new row is inserted with Id set to SettingsId. On later
                    // saves the UPDATE affects the row and this block is skipped.
                    if (rowCount == 0)
                    {
                        strSqlText = @"INSERT INTO PV.TechnicalItineraryPrintingSettings(Id, ThirdId, DomainId, DocumentId, PeriodKindId, StartingDate, EndingDate, IsPlannedAction, IsRealizedAction)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @PeriodKindId, @StartingDate, @EndingDate, @IsPlannedAction, @IsRealizedAction);";
                        using (sqlCommand = connectLocal.CreateSqlCommand(strSqlText))
                        {
                            sqlCommand.Parameters.Clear();
                            // The row key comes from the settings object's SettingsId, while the
                            // third and the domain come from the method arguments.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", technicalItineraryPrintingSettings.SettingsId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            // The INSERT takes DocumentId from _documentId, the same value the
                            // UPDATE filters on.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", technicalItineraryPrintingSettings.PeriodKindId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", technicalItineraryPrintingSettings.StartingDate));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", technicalItineraryPrintingSettings.EndingDate));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPlannedAction", technicalItineraryPrintingSettings.IsPlannedAction));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRealizedAction", technicalItineraryPrintingSettings.IsRealizedAction));

                            try
                            {
                                sqlCommand.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                SqlDataExceptionHandler<TechnicalItineraryPrintingSettings> sqlDataExceptionHandler = new SqlDataExceptionHandler<TechnicalItineraryPrintingSettings>();
                                sqlDataExceptionHandler.Analyze(ex, businessResult);
                            }
                        }
                    }
                    #endregion

                    // Completes only when neither the UPDATE nor the INSERT recorded a violation,
                    // so a failed insert also undoes a partial update.
                    if (!businessResult.HasViolations())
                        transactionScope.Complete();
                }
                catch (SqlException ex)
                {
                    // Catches SqlException raised outside the two inner handlers, such as while
                    // the commands are created.
                    SqlDataExceptionHandler<TechnicalItineraryPrintingSettings> sqlDataExceptionHandler = new SqlDataExceptionHandler<TechnicalItineraryPrintingSettings>();
                    sqlDataExceptionHandler.Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        #endregion

        #region Private Attributes
        /// <summary>
        /// Holds the document id between a public entry point and the base class's calls. It starts
        /// as Guid.Empty, and it is shared by all calls made on the same instance.
        /// </summary>
        private Guid _documentId = Guid.Empty;
        #endregion
    }
}
