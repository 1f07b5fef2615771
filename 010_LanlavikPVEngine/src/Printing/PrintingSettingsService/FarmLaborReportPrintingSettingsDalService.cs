/*
 * Reads and writes the farm labor report print settings stored in
 * PV.FarmLaborReportPrintingSettings, where a row is keyed by domain, an optional third and a
 * document. The document-specific LoadSettings and SaveSettings overloads put the document id in
 * an instance field and then call the inherited versions. The LoadDataBaseSettings and
 * SaveDataBaseSettings overrides read the document id from that field, since their signatures
 * carry none. The client-level methods serve synchronisation: one loads a third's rows together
 * with the shared rows, the other updates or inserts a batch according to the current sync action.
 * The four query methods open a transaction scope shaped by the caller's connection, commit only
 * when the BusinessResult has no violations, and turn SqlExceptions into violations instead of
 * throwing them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
	/// <summary>
	/// Data access for one settings kind: the base class supplies the generic load, save and delete
	/// flow, and this class supplies the SQL for the farm labor report table and its sync handling.
	/// </summary>
	public class FarmLaborReportPrintingSettingsDalService : SettingsBaseDalService
	{
        /// <summary>
        /// Document id shared between the public overloads and the database overrides. It starts as
        /// Guid.Empty and keeps the last value set, so calling LoadDataBaseSettings or
        /// SaveDataBaseSettings directly targets whatever document was used last on this instance.
        /// </summary>
        private Guid _documentId = Guid.Empty;
        /// <summary>
        /// Identifies this settings kind to the sync service; it is passed to UseContextInQuery for
        /// every synced update and insert.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.FarmLaborReportParameters; }
        }

        /// <summary>
        /// LoadSettings
        /// </summary>
        /// <param name="level"></param>
        /// <param name="documentId"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public Common.Settings.SettingsBase LoadSettings (PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            // The field must be set before the inherited call, because the document id reaches the
            // query methods only through _documentId.
            _documentId = documentId;
            return LoadSettings(level, connect, out businessResult);
        }
    

        /// <summary>
        /// SaveSettings
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="level"></param>
        /// <param name="documentId"></param>
        /// <param name="businessResult"></param>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            // Same ordering as the load overload: store the document id first, so that the
            // inherited save writes to this document's row.
            _documentId = documentId;
            SaveSettings(settings, level, out businessResult);
        }

        /// <summary>
        /// LoadDataBaseSettings
        /// </summary>
        /// <param name="level"></param>
        /// <param name="thirdId"></param>
        /// <param name="domainId"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public override Common.Settings.SettingsBase LoadDataBaseSettings(Common.Settings.PVContextLevel level, Nullable<Guid> thirdId, Int32 domainId, Connect connect, out Data.BusinessResult businessResult)
        {
            // A fresh result is created on every call, so violations from earlier calls never
            // carry over.
            businessResult = new BusinessResult();
            // Stays null when no row matches, and null is what the caller then receives.
            FarmLaborReportPrintingSettings printingSettings = null;
            Connect connectLocal = null;

            // The scope option is derived from the caller's connection, so work done on a shared
            // connection can join the caller's transaction instead of standing alone.
            var transactionContext = DalHelper.GetTransactionScopeOption(connect);
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(transactionContext))
            {
                try
                {
                    // Gives either the caller's connection or a new local one; the finally block
                    // hands both back to DisposeConnectLocal so that it can decide what to close.
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    var query = @"SELECT
                                            Id,
                                            PeriodKindId,
                                            PageBreak,
                                            StartingDate,
                                            EndingDate,
                                            DisplayPlots
                                    FROM
                                            PV.FarmLaborReportPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";

                    // The third filter is used only at third level with a value present. Any other
                    // combination reads the domain-wide row where ThirdId is NULL. For example,
                    // level Third with thirdId null falls back to the shared row.
                    if (level == PVContextLevel.Third && thirdId.HasValue)
                        query += " AND ThirdId = @ThirdId ";
                    else
                        query += " AND ThirdId IS NULL ";

                    // The document filter is always applied, so each query targets exactly one
                    // document's settings.
                    query += " AND  DocumentId = @DocumentId ";

                    using (var sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                        // This condition must stay identical to the one that builds the WHERE
                        // clause. If the clause references @ThirdId without a matching parameter,
                        // SQL Server reports an undeclared variable.
                        if (level == PVContextLevel.Third && thirdId.HasValue)
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));

                        using (var reader = sqlCommand.ExecuteReader())
                        {
                            // Each row read replaces printingSettings, so if several rows matched,
                            // the last one read is returned.
                            while (reader.Read())
                            {
                                printingSettings = new FarmLaborReportPrintingSettings();
                                printingSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                // DocumentId is not selected; it is copied from the field, which
                                // the WHERE clause guarantees is equal to the stored value.
                                printingSettings.DocumentId = _documentId;
                                printingSettings.PeriodKindId = SqlQueryService.GetIntFromDataReader(reader, "PeriodKindId");
                                // PageBreak is read as a small integer, matching how the sync
                                // update writes it.
                                printingSettings.PageBreak = SqlQueryService.GetSmallIntFromDataReader(reader, "PageBreak");
                                // Dates come back with DateTimeKind.Unspecified, so no UTC or
                                // local conversion is implied for the start and end dates.
                                printingSettings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "StartingDate", DateTimeKind.Unspecified);
                                printingSettings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "EndingDate", DateTimeKind.Unspecified);
                                printingSettings.DisplayPlots = SqlQueryService.GetBoolFromDataReader(reader, "DisplayPlots");
                            }
                        }
                    }

                    // If violations exist, the scope ends without Complete and its work is not
                    // committed by this scope.
                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
                catch (SqlException sqlException)
                {
                    // The handler translates the SQL error into violations on businessResult.
                    // Returning null then looks the same as finding no row, so callers must
                    // inspect businessResult to tell the two apart.
                    new SqlDataExceptionHandler<FarmLaborReportPrintingSettings>().Analyze(sqlException, businessResult);
                    return null;
                }
                finally
                {
                    //Dispose connection
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            // Null when no row matched; otherwise the single settings object that was built.
            return printingSettings;
        }

        /// <summary>
        /// SaveDataBaseSettings
        /// </summary>
        /// <param name="level"></param>
        /// <param name="thirdId"></param>
        /// <param name="domainId"></param>
        /// <param name="settings"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public override void SaveDataBaseSettings(Common.Settings.PVContextLevel level, Nullable<Guid> thirdId, Int32 domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            // Like the load, each call starts with an empty result that the catch blocks fill.
            businessResult = new BusinessResult();
            // A direct cast: passing any other SettingsBase subtype throws InvalidCastException
            // before any SQL runs.
            FarmLaborReportPrintingSettings printingSettings = (FarmLaborReportPrintingSettings)settings;
            Connect connectLocal = null;
            // Holds the number of rows the UPDATE affected. It stays 0 if the UPDATE fails, which
            // also leads to the INSERT below.
            int result = 0;
            var transactionContext = DalHelper.GetTransactionScopeOption(connect);
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(transactionContext))
            {
                // Here the connection is obtained before the try, whereas the load obtains it
                // inside.
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    var query = @"UPDATE PV.FarmLaborReportPrintingSettings
                              SET   PeriodKindId = @PeriodKindId,
                                    PageBreak = @PageBreak,
                                    StartingDate = @StartingDate,
                                    EndingDate = @EndingDate,
                                    DisplayPlots = @DisplayPlots
                              WHERE DomainId = @DomainId ";

                    // Unlike the load, the level is not consulted here: a thirdId with a value
                    // always targets that third's row, and null targets the shared row.
                    if (!thirdId.HasValue)
                        query += " AND ThirdId IS NULL ";
                    else
                        query += " AND ThirdId = @ThirdId ";

                    // The document filter completes the key, so the UPDATE touches at most the
                    // rows of this domain, third and document.
                    query += " AND  DocumentId = @DocumentId; ";

                    using (var sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // Added even when thirdId is null; in that case the WHERE clause uses IS
                        // NULL and does not reference the parameter.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", printingSettings.PeriodKindId));
                        // PageBreak is sent as an int parameter here, while the sync update sends
                        // it as a small int.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PageBreak", (int)printingSettings.PageBreak));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", printingSettings.StartingDate));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", printingSettings.EndingDate));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@DisplayPlots", printingSettings.DisplayPlots));
                        try
                        {
                            // Rows affected decides the next step: 1 or more means the row
                            // existed, 0 means it must be created.
                            result = sqlCommand.ExecuteNonQuery();
                        }
                        catch (SqlException sqlException)
                        {
                            // The failure is recorded, but execution continues, so the INSERT is
                            // still attempted with result at 0.
                            new SqlDataExceptionHandler<FarmLaborReportPrintingSettings>().Analyze(sqlException, businessResult);
                        }
                    }

                    // Upsert by update-then-insert. For example, the first save for domain 5, no
                    // third and document D updates 0 rows, so a row is inserted; a second save
                    // with the same keys updates 1 row and skips the insert.
                    if (result == 0)
                    {
                        var insertQuery = @"INSERT INTO PV.FarmLaborReportPrintingSettings(Id, ThirdId, DomainId, DocumentId, PeriodKindId, PageBreak, StartingDate, EndingDate, DisplayPlots)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @PeriodKindId, @PageBreak, @StartingDate, @EndingDate, @DisplayPlots);";

                        using (var sqlCommand = connectLocal.CreateSqlCommand(insertQuery))
                        {
                            sqlCommand.Parameters.Clear();
                            // The new row's primary key is the SettingsId the caller put on the
                            // settings object; a key already in use ends up as a violation through
                            // the handler.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", printingSettings.SettingsId));
                            // A null thirdId stores a NULL ThirdId, which is exactly what the IS
                            // NULL branch of the UPDATE matches on the next save.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            // The inserted row takes its document id from the field, the same
                            // one the UPDATE above matched on.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", printingSettings.PeriodKindId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PageBreak", (int)printingSettings.PageBreak));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", printingSettings.StartingDate));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", printingSettings.EndingDate));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@DisplayPlots", printingSettings.DisplayPlots));
                            try
                            {
                                // The row count is ignored here; a failure is detected only
                                // through the SqlException handler.
                                sqlCommand.ExecuteNonQuery();
                            }

                            catch (SqlException sqlException)
                            {
                                // The violation recorded here stops the scope from completing at
                                // the check below.
                                new SqlDataExceptionHandler<FarmLaborReportPrintingSettings>().Analyze(sqlException, businessResult);
                            }
                        }
                    }
                    // The UPDATE and the INSERT commit together only when neither recorded a
                    // violation.
                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
                catch (SqlException sqlException)
                {
                    // Catches SqlExceptions raised outside the two inner try blocks, such as while
                    // creating a command.
                    new SqlDataExceptionHandler<FarmLaborReportPrintingSettings>().Analyze(sqlException, businessResult);
                }
                finally
                {
                    //Dispose connection
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="thirdIds"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Deletion is delegated to the base helper, parameterised by this table's name and its
            // exception handler type; each id in thirdIds is passed through unchanged.
            DeleteSettings<FarmLaborReportPrintingSettings, SqlDataExceptionHandler<FarmLaborReportPrintingSettings>>(thirdIds, "PV.FarmLaborReportPrintingSettings", connect, businessResult);
        }

        /// <summary>
        /// LoadAllClientLevelsSettings
        /// </summary>
        /// <param name="filterBase"></param>
        /// <param name="thirdId"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Nullable<Guid> thirdId, Connect connect, out BusinessResult businessResult)
        {
            // filterBase must not be null, because its FilterInfoLevels value steers both the sync
            // check and the sync context reset below.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.LocalAgroRegulationSettings);

            businessResult = new BusinessResult();
            var printingSettingsList = new SettingsBaseCollection();
            FarmLaborReportPrintingSettings printingSettings = null;
            Connect connectLocal = null;

            // The domain comes from the ambient service context, not from a parameter, so the
            // caller's current domain decides which rows are read.
            Int32 domainId = ServiceContext.Current.DomainId;

            // Get "Synchronisation Action" (eg. Add or Update)
            SyncAction action = SyncSqlQueryService.GetSyncAction();

            string query;
            SqlCommand command;
            SqlDataReader dataReader;

            var transactionContext = DalHelper.GetTransactionScopeOption(connect);
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(transactionContext))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The @-prefixed SELECT, FROM and WHERE keywords are part of the text handed
                    // to CompleteQuery below, and the query runs only after that call. The filter
                    // returns the third's own rows together with the domain-wide rows whose
                    // ThirdId is NULL.
                    query = @"@SELECT
                                    PV.FarmLaborReportPrintingSettings.Id,
                                    PV.FarmLaborReportPrintingSettings.DocumentId,
                                    PV.FarmLaborReportPrintingSettings.PeriodKindId,
                                    PV.FarmLaborReportPrintingSettings.ThirdId,
                                    PV.FarmLaborReportPrintingSettings.PageBreak,
                                    PV.FarmLaborReportPrintingSettings.StartingDate,
                                    PV.FarmLaborReportPrintingSettings.EndingDate,
                                    PV.FarmLaborReportPrintingSettings.DisplayPlots
                                @FROM
                                    PV.FarmLaborReportPrintingSettings
                                @WHERE
                                    PV.FarmLaborReportPrintingSettings.DomainId = @DomainId
                                    AND
                                    (PV.FarmLaborReportPrintingSettings.ThirdId = @ThirdId
                                    OR
                                    PV.FarmLaborReportPrintingSettings.ThirdId IS NULL) ; ";

                    // The command and reader variables are declared before the scope and reused
                    // within it rather than declared inline.
                    using (command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // @DomainId is filled from the service context value read above.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        // Thrid Id
                        if (thirdId.HasValue && thirdId != Guid.Empty)
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        else
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));

                        // If the FilterInfolevels in LocalAgroRegulationSettings -> Add or Update
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.LocalAgroRegulationSettings)
                        {
                            // The action is add
                            if(action == SyncAction.Add)
                                // Set LastAddedEntity to Guid.Empty
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();

                            // The action is update
                            if (action == SyncAction.Update)
                                // Set LastUpdatedEntity to Guid.Empty
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }

                        // Update the Sql query to get primary keys and owener object if create or update data
                        SqlQueryService.CompleteQuery(command, "PV.FarmLaborReportPrintingSettings", "Id");

                        // The reader runs on the query as CompleteQuery left it, not on the
                        // literal text above.
                        using (dataReader = command.ExecuteReader())
                        {
                            // Unlike LoadDataBaseSettings, every row becomes its own object in the
                            // collection, and DocumentId is read from the row.
                            while (dataReader.Read())
                            {
                                printingSettings = new FarmLaborReportPrintingSettings();
                                // SettingId
                                printingSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                // DocumentId
                                printingSettings.DocumentId = SqlQueryService.GetGuidFromDataReader(dataReader, "DocumentId");
                                // PeriodKindId
                                printingSettings.PeriodKindId = SqlQueryService.GetIntFromDataReader(dataReader, "PeriodKindId");
                                // PageBreak
                                printingSettings.PageBreak = SqlQueryService.GetSmallIntFromDataReader(dataReader, "PageBreak");
                                // StartingDate
                                printingSettings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "StartingDate", DateTimeKind.Unspecified);
                                // EndingDate
                                printingSettings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "EndingDate", DateTimeKind.Unspecified);
                                // DisplayPlots
                                printingSettings.DisplayPlots = SqlQueryService.GetBoolFromDataReader(dataReader, "DisplayPlots");

                                // ThirdId
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ThirdId");
                                // The thirdId parameter is reused as a scratch variable for each
                                // row. A NULL or empty ThirdId leaves the object's ThirdId at its
                                // default, which marks a domain-wide row.
                                if (thirdId.HasValue && thirdId != Guid.Empty)
                                    printingSettings.ThirdId = thirdId.Value;

                                // The collection keeps the reader's row order; nothing here sorts
                                // it or removes duplicates.
                                printingSettingsList.Add(printingSettings);
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
                catch (SqlException sqlException)
                {
                    new SqlDataExceptionHandler<FarmLaborReportPrintingSettings>().Analyze(sqlException, businessResult);
                    // On a SQL error the caller gets null rather than a partial collection, and
                    // the violations are in businessResult.
                    return null;
                }
                finally
                {
                    //Dispose connection
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            // Empty, not null, when no row matched.
            return printingSettingsList;
        }

        /// <summary>
        /// SaveAllClientLevelsSettings
        /// </summary>
        /// <param name="settingsBases"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // Only the collection itself is checked here; null elements are skipped inside the
            // loops.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            businessResult = new BusinessResult();
            Connect connectLocal = null;

            // Get "Synchronisation Action" (eg. Add or Update)
            SyncAction action = SyncSqlQueryService.GetSyncAction();

            var transactionContext = DalHelper.GetTransactionScopeOption(connect);
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(transactionContext))
            {
                try
                {
                    // The connection is shared by every statement in the batch, so all updates or
                    // inserts run in the same scope.
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // UPDATE
                    if (action == SyncAction.Update)
                    {
                        // Each element is cast in the foreach, so an element of another settings
                        // type throws InvalidCastException and is not caught by the SqlException
                        // handlers.
                        foreach (FarmLaborReportPrintingSettings printingSettings in settingsBases)
                        {
                            // Null entries are skipped silently, so a batch of nulls completes
                            // without writing anything.
                            if (printingSettings != null)
                            {
                                // The per-item try records a failure and moves on to the next
                                // item, but any recorded violation stops the final Complete, so no
                                // item in the batch is committed by this scope.
                                try
                                {
                                    // DocumentId appears both in SET and in WHERE with the same
                                    // value, so rows are located by document and keep it. The
                                    // domain and third filters complete the key.
                                    string query = @"UPDATE PV.FarmLaborReportPrintingSettings
                                                              SET
                                                                PeriodKindId = @PeriodKindId,
                                                                DocumentId = @DocumentId,
                                                                PageBreak = @PageBreak,
                                                                StartingDate = @StartingDate,
                                                                EndingDate = @EndingDate,
                                                                DisplayPlots = @DisplayPlots
                                                            WHERE
                                                                DomainId = @DomainId
                                                                AND
                                                                DocumentId = @DocumentId ";

                                    // This test must match the one that adds @ThirdId below;
                                    // otherwise the query references an undeclared parameter.
                                    if (!GuidHelper.IsNullOrEmpty(printingSettings.ThirdId))
                                        query += " AND PV.FarmLaborReportPrintingSettings.ThirdId = @ThirdId ; ";
                                    else
                                        query += " AND PV.FarmLaborReportPrintingSettings.ThirdId IS NULL ; ";


                                    using (var command = connectLocal.CreateSqlCommand(query))
                                    {
                                        command.Parameters.Clear();
                                        // The domain parameter is built by the helper with no
                                        // argument, unlike the other methods, which pass domainId
                                        // explicitly.
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        if (!GuidHelper.IsNullOrEmpty(printingSettings.ThirdId))
                                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", printingSettings.ThirdId));

                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", printingSettings.DocumentId));

                                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", printingSettings.PeriodKindId));
                                        // PageBreak is passed as a small integer here, matching
                                        // the type read back by the loaders.
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@PageBreak", printingSettings.PageBreak));
                                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", printingSettings.StartingDate));
                                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", printingSettings.EndingDate));
                                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@DisplayPlots", printingSettings.DisplayPlots));

                                        // The sync context is attached to the command after all of
                                        // its parameters are in place.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                        // The affected-row count is not examined, so an update
                                        // that matches no row neither inserts nor reports
                                        // anything.
                                        command.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException sqlException)
                                {
                                    new SqlDataExceptionHandler<FarmLaborReportPrintingSettings>().Analyze(sqlException, businessResult);
                                }
                            }
                        }
                    }

                    // INSERT
                    if (action == SyncAction.Add)
                    {
                        // Insert mode relies on each SettingsId being new; a duplicate Id fails
                        // that single item and is recorded as a violation.
                        foreach (FarmLaborReportPrintingSettings printingSettings in settingsBases)
                        {
                            if (printingSettings != null)
                            {
                                try
                                {
                                    string query = @"INSERT INTO PV.FarmLaborReportPrintingSettings(
                                                                        Id,
                                                                        ThirdId,
                                                                        DomainId,
                                                                        DocumentId,
                                                                        PeriodKindId,
                                                                        PageBreak,
                                                                        StartingDate,
                                                                        EndingDate,
                                                                        DisplayPlots)
                                                                VALUES(
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId,
                                                                        @DocumentId,
                                                                        @PeriodKindId,
                                                                        @PageBreak,
                                                                        @StartingDate,
                                                                        @EndingDate,
                                                                        @DisplayPlots);";

                                    using (var command = connectLocal.CreateSqlCommand(query))
                                    {
                                        command.Parameters.Clear();
                                        // The domain comes from the helper again, so inserted rows
                                        // belong to the current context's domain.
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", printingSettings.SettingsId));
                                        // An empty Guid is treated like null and stored as NULL,
                                        // which turns the row into a domain-wide setting.
                                        if (!GuidHelper.IsNullOrEmpty(printingSettings.ThirdId))
                                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", printingSettings.ThirdId));
                                        else
                                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));

                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", printingSettings.DocumentId));

                                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", printingSettings.PeriodKindId));
                                        // PageBreak is sent as an int here, whereas the update
                                        // branch of this method uses a small int parameter.
                                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PageBreak", (int)printingSettings.PageBreak));
                                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", printingSettings.StartingDate));
                                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", printingSettings.EndingDate));
                                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@DisplayPlots", printingSettings.DisplayPlots));

                                        // Attached after the parameters, as in the update branch.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                        command.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException sqlException)
                                {
                                    new SqlDataExceptionHandler<FarmLaborReportPrintingSettings>().Analyze(sqlException, businessResult);
                                }
                            }
                        }
                    }

                    // Only sync actions Update and Add write anything; any other action reaches
                    // this point with no violations and completes an empty scope.
                    if (!businessResult.HasViolations())
                        scope.Complete();

                }
                catch (SqlException sqlException)
                {
                    // Catches SqlExceptions raised outside the per-item blocks, such as while
                    // obtaining the local connection.
                    new SqlDataExceptionHandler<FarmLaborReportPrintingSettings>().Analyze(sqlException, businessResult);
                }
                finally
                {
                    //Dispose connection
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
    }
}
