/*
 * Reads and writes consumption-report printing settings in the
 * PV.ConsumptionReportPrintingSettings table, each row keyed by domain, document and an optional
 * third. The LoadSettings and SaveSettings overloads store the document id in an instance field,
 * then call the base class; LoadDataBaseSettings and SaveDataBaseSettings read that field to pick
 * the document's row, so the field must be set before they run. The client-level methods load and
 * save a whole batch of rows across thirds, and let the current sync action choose between UPDATE
 * and INSERT. Every database method opens a transaction scope and completes it only when no
 * violations were recorded, turning SQL errors into BusinessResult entries.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Transactions;


using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using PVN = Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;

using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.BusinessFilter;


namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Settings data-access service for consumption-report printing; it keeps one piece of state,
    /// the current document id, which each LoadSettings or SaveSettings overload call overwrites.
    /// </summary>
    public class ConsumptionReportPrintingSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Sync concept passed to SyncSqlQueryService.UseContextInQuery when the client-level save
        /// writes rows, so those writes are tagged as consumption-report settings.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get
            {
                return SyncConcept.ConsumptionReportSettings;
            }
        }

        /// <summary>
        /// Document whose row LoadDataBaseSettings and SaveDataBaseSettings address; until an
        /// overload sets it, those methods filter and store with Guid.Empty.
        /// </summary>
        private Guid _documentId = Guid.Empty;

        /// <summary>
        /// Hides the base LoadSettings rather than overriding it, so the document id is recorded
        /// only when this overload is called through a variable of this class's type; it is set
        /// before the base call, because the base load must not run with an old document id.
        /// </summary>
        public new SettingsBase LoadSettings(PVN.Settings.PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            _documentId = documentId;
            return base.LoadSettings(level, connect, out businessResult);
        }
        /// <summary>
        /// Same pattern as the LoadSettings overload: the document id is stored first, then the
        /// base SaveSettings runs with it in place; no Connect is passed here.
        /// </summary>
        public void SaveSettings(SettingsBase settings, PVN.Settings.PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            _documentId = documentId;
            base.SaveSettings( settings, level, out businessResult);
        }
        /// <summary>
        /// Deletes the settings rows of the given thirds through the base helper, using the SQL
        /// exception handler for this settings type.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // The table name comes from the type name with the schema prefix, e.g. "PV." +
            // "ConsumptionReportPrintingSettings" gives "PV.ConsumptionReportPrintingSettings", so
            // renaming the class changes the table this targets.
            string tableName = "PV." + typeof(ConsumptionReportPrintingSettings).Name;
            base.DeleteSettings<ConsumptionReportPrintingSettings, SqlDataExceptionHandler<ConsumptionReportPrintingSettings>>(thirdIds, tableName, connect, businessResult);
        }
        /// <summary>
        /// Returns every row of the current domain that applies to the given third: the rows for
        /// that third plus the shared rows whose ThirdId is NULL. It returns an empty collection
        /// when nothing matches and null when a SqlException occurs, with the error recorded in
        /// businessResult.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId,  Connect connect, out BusinessResult businessResult)
        {
            // filterBase must not be null; its FilterInfoLevels is read twice below.
            PVN.ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.Client);

            // Initialisation
            businessResult = new BusinessResult();

            SettingsBaseCollection settingsBaseCollection = new SettingsBaseCollection();
            ConsumptionReportPrintingSettings consumptionReportPrintingSettingsBase = null;
            Connect connectLocal = null;
            string completeQuery;

            // The domain comes from the ambient service context, not from a parameter, so this
            // method only ever reads the current domain's rows.
            int domainId = ServiceContext.Current.DomainId;

            // The sync action is read once before the query, and it decides which sync-context id
            // is reset further down.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (var context = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Uses the caller's connection when one is given, otherwise a local one; the
                    // finally block hands both back to DalHelper for disposal.
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    completeQuery = @"@SELECT
                                    PV.ConsumptionReportPrintingSettings.Id,
                                    PV.ConsumptionReportPrintingSettings.DocumentId,
                                    PV.ConsumptionReportPrintingSettings.PeriodKindId,
                                    PV.ConsumptionReportPrintingSettings.ThirdId,
                                    PV.ConsumptionReportPrintingSettings.StartingDate,
                                    PV.ConsumptionReportPrintingSettings.EndingDate,
                                    PV.ConsumptionReportPrintingSettings.IsPlannedAction,
                                    PV.ConsumptionReportPrintingSettings.IsRealizedAction,
                                    PV.ConsumptionReportPrintingSettings.DisplayCost
                                @FROM
                                    PV.ConsumptionReportPrintingSettings
                                @WHERE
                                    PV.ConsumptionReportPrintingSettings.DomainId = @DomainId
                                    AND
                                    (PV.ConsumptionReportPrintingSettings.ThirdId = @ThirdId
                                    OR
                                    PV.ConsumptionReportPrintingSettings.ThirdId IS NULL) ; ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(completeQuery))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        // A null or empty thirdId becomes a NULL parameter; since "ThirdId = NULL"
                        // never matches in SQL, only the shared rows (ThirdId IS NULL) come back.
                        // With thirdId G, rows for G and the shared rows both come back.
                        if (thirdId != null && thirdId != Guid.Empty)
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        else
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));


                        // Only for a client-level filter, the sync context's last added or updated
                        // entity id is reset to the Guid.Empty string, according to whether the
                        // current action is Insert or Update.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.Client)
                        {
                            if (syncAction ==  SyncAction.Insert)
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            if (syncAction == SyncAction.Update)
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }

                        // Hands the command to SqlQueryService.CompleteQuery with the table name
                        // and its key column before it runs.
                        SqlQueryService.CompleteQuery(command, "PV.ConsumptionReportPrintingSettings", "Id");

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A new settings object is built for each row, so every row read
                                // becomes its own entry in the collection.
                                consumptionReportPrintingSettingsBase = new ConsumptionReportPrintingSettings();
                                consumptionReportPrintingSettingsBase.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                consumptionReportPrintingSettingsBase.DocumentId = SqlQueryService.GetGuidFromDataReader(reader, "DocumentId");
                                consumptionReportPrintingSettingsBase.PeriodKindId = SqlQueryService.GetIntFromDataReader(reader, "PeriodKindId");
                                consumptionReportPrintingSettingsBase.StartingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "StartingDate");
                                consumptionReportPrintingSettingsBase.EndingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "EndingDate");
                                consumptionReportPrintingSettingsBase.IsPlannedAction = SqlQueryService.GetSmallIntFromDataReader(reader, "IsPlannedAction");
                                consumptionReportPrintingSettingsBase.IsRealizedAction = SqlQueryService.GetSmallIntFromDataReader(reader, "IsRealizedAction");
                                consumptionReportPrintingSettingsBase.DisplayCost = SqlQueryService.GetSmallIntFromDataReader(reader, "DisplayCost");

                                // The thirdId parameter variable is reused to hold this row's
                                // ThirdId; the caller's value is no longer needed once the query
                                // has run.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");

                                // ThirdId is set only for per-third rows; shared rows keep the
                                // property's default, which marks them as not tied to a third.
                                if (thirdId != null && thirdId != Guid.Empty)
                                    consumptionReportPrintingSettingsBase.ThirdId = thirdId.Value;

                                settingsBaseCollection.Add(consumptionReportPrintingSettingsBase);
                            }
                        }
                    }

                    // The scope is completed only when no violation was recorded; otherwise it is
                    // disposed uncompleted.
                    if (!businessResult.HasViolations())
                        context.Complete();
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandler<ConsumptionReportPrintingSettings>().Analyze(e, businessResult);
                    // Returns null rather than a partial collection, so a caller can tell a failed
                    // read from an empty one; the finally block still releases the connection.
                    return null;
                }
                finally
                {
                     DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

             
            return settingsBaseCollection;
        }
        
        /// <summary>
        /// Writes a batch of settings rows, one statement per item, using the current sync action:
        /// Update rewrites existing rows, Insert adds new ones, and any other action writes
        /// nothing. Errors from single rows are recorded and the loop goes on, but any recorded
        /// violation leaves the transaction scope uncompleted.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // The collection must not be null; null items inside it are skipped below.
            PVN.ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            businessResult = new BusinessResult();
            Connect connectLocal = null;

            string completeQuery;

            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (var context = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    if (syncAction == SyncAction.Update)
                    {
                        // Each item is cast to ConsumptionReportPrintingSettings by the foreach,
                        // so an item of another settings type throws InvalidCastException instead
                        // of being skipped.
                        foreach (ConsumptionReportPrintingSettings settings in settingsBases)
                        {
                            if (settings == null)
                                continue;
                            try
                            {
                                // @DocumentId is used both in SET and in WHERE, so the row is
                                // found by the document it already holds, and its DocumentId stays
                                // the same.
                                completeQuery = @"UPDATE PV.ConsumptionReportPrintingSettings
                                                              SET
                                                                PeriodKindId = @PeriodKindId,
                                                                DocumentId = @DocumentId,
                                                                StartingDate = @StartingDate,
                                                                EndingDate = @EndingDate,
                                                                IsPlannedAction = @IsPlannedAction,
                                                                IsRealizedAction = @IsRealizedAction,
                                                                DisplayCost = @DisplayCost
                                                            WHERE
                                                                DomainId = @DomainId 
                                                                AND
                                                                DocumentId = @DocumentId ";

                                // The same null-or-empty test decides both the ThirdId filter here
                                // and whether @ThirdId is added below; the two must stay in step,
                                // or the SQL would name a parameter that is never supplied.
                                if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                    completeQuery += " AND PV.ConsumptionReportPrintingSettings.ThirdId = @ThirdId ; ";
                                else
                                    completeQuery += " AND PV.ConsumptionReportPrintingSettings.ThirdId IS NULL ; ";

                                using (SqlCommand command = connectLocal.CreateSqlCommand(completeQuery))
                                {
                                    command.Parameters.Clear();
                                    // The domain parameter comes from
                                    // SqlQueryService.CreateDomainIdParameter, unlike the load
                                    // methods, which build it from an explicit domain id.
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));

                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", settings.DocumentId));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", settings.PeriodKindId));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", settings.StartingDate));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", settings.EndingDate));
                                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPlannedAction", settings.IsPlannedAction));
                                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRealizedAction", settings.IsRealizedAction));
                                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@DisplayCost", settings.DisplayCost));

                                    // Attaches the sync context for this settings concept to the
                                    // command before it runs.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                    command.ExecuteNonQuery();

                                }
                            }
                            catch (SqlException se)
                            {
                                // A failure on one row is recorded and the loop goes on to the
                                // next item, so the later rows are still attempted within the same
                                // scope.
                                new SqlDataExceptionHandler<ConsumptionReportPrintingSettings>().Analyze(se, businessResult);
                            }
                        }
                    }
                    else if (syncAction == SyncAction.Insert)
                    {
                        foreach (ConsumptionReportPrintingSettings settings in settingsBases)
                        {
                            if (settings == null)
                                continue;
                            try
                            {
                                // The new row keeps the identifier the caller put in SettingsId,
                                // and its domain comes from the same CreateDomainIdParameter used
                                // by the update branch.
                                completeQuery = @"INSERT INTO PV.ConsumptionReportPrintingSettings(
                                                                        Id,
                                                                        ThirdId,
                                                                        DomainId,
                                                                        DocumentId,
                                                                        PeriodKindId,
                                                                        StartingDate,
                                                                        EndingDate,
                                                                        IsPlannedAction,
                                                                        IsRealizedAction,
                                                                        DisplayCost)
                                                                VALUES(
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId,
                                                                        @DocumentId,
                                                                        @PeriodKindId,
                                                                        @StartingDate,
                                                                        @EndingDate,
                                                                        @IsPlannedAction,
                                                                        @IsRealizedAction,
                                                                        @DisplayCost);";

                                using (SqlCommand command = connectLocal.CreateSqlCommand(completeQuery))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));

                                    // An empty or missing ThirdId is stored as NULL, making the
                                    // row a shared one that LoadAllClientLevelsSettings returns
                                    // for every third.
                                    if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                    else
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));

                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", settings.DocumentId));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", settings.PeriodKindId));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", settings.StartingDate));
                                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", settings.EndingDate));
                                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPlannedAction", settings.IsPlannedAction));
                                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRealizedAction", settings.IsRealizedAction));
                                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@DisplayCost", settings.DisplayCost));

                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException se)
                            {
                                new SqlDataExceptionHandler<ConsumptionReportPrintingSettings>().Analyze(se, businessResult);
                            }
                        }
                    }               
                   

                    // One violation from any row, or from the outer catch, keeps the scope from
                    // completing, so the batch is not committed through this scope.
                    if (!businessResult.HasViolations())
                        context.Complete();

                }
                catch (SqlException se)
                {
                    new SqlDataExceptionHandler<ConsumptionReportPrintingSettings>().Analyze(se, businessResult);
                }
                finally
                {
                     DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
        
        /// <summary>
        /// Loads the single settings row for the current document (the _documentId field) in the
        /// given domain. It reads the per-third row when level is Me and thirdId is given, and the
        /// shared row otherwise; it returns null when no row matches or when a SqlException occurs.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            ConsumptionReportPrintingSettings otherSettings = null;
            Connect connectLocal = null;

            using (var context = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    string completeQuery = @"SELECT
                                            Id,
                                            PeriodKindId,
                                            ThirdId,
                                            StartingDate,
                                            EndingDate,
                                            IsPlannedAction,
                                            IsRealizedAction,
                                            DisplayCost
                                    FROM
                                            PV.ConsumptionReportPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";

                    // Example: level Me with thirdId G reads G's row; any other level, or a null
                    // thirdId, reads the shared row whose ThirdId IS NULL, and thirdId is then
                    // ignored.
                    if (level == PVContextLevel.Me && thirdId != null)
                        completeQuery += " AND ThirdId = @ThirdId ";
                    else
                        completeQuery += " AND ThirdId IS NULL ";

                    completeQuery +=  " AND  DocumentId = @DocumentId ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(completeQuery))
                    {

                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // The document filter comes from the field set by the LoadSettings
                        // overload, not from a method argument.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        if (level == PVContextLevel.Me && thirdId != null)
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));


                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // If several rows match, each one replaces the last, so the last row
                            // read is returned; with no row, otherSettings stays null.
                            while (reader.Read())
                            {
                                otherSettings = new ConsumptionReportPrintingSettings();
                                otherSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                // DocumentId is not selected; the object gets the field value,
                                // which equals the row's value through the WHERE filter.
                                otherSettings.DocumentId = _documentId;
                                otherSettings.PeriodKindId = SqlQueryService.GetIntFromDataReader(reader, "PeriodKindId");
                                otherSettings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "StartingDate");
                                otherSettings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "EndingDate");
                                otherSettings.IsPlannedAction = SqlQueryService.GetSmallIntFromDataReader(reader, "IsPlannedAction");
                                otherSettings.IsRealizedAction = SqlQueryService.GetSmallIntFromDataReader(reader, "IsRealizedAction");
                                otherSettings.DisplayCost = SqlQueryService.GetSmallIntFromDataReader(reader, "DisplayCost");

                                // ThirdId is read only in the per-third case; for the shared row
                                // the property keeps its default.
                                if (level == PVContextLevel.Me && thirdId != null)
                                    otherSettings.ThirdId = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId");
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                        context.Complete();
                }
                catch (SqlException se)
                {
                    new SqlDataExceptionHandler<ConsumptionReportPrintingSettings>().Analyze(se, businessResult);
                    // Any half-built object is dropped, so a failed read returns null just like a
                    // missing row.
                    otherSettings = null;
                }
                finally
                {
                     DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return otherSettings;
        }
        
        /// <summary>
        /// Saves one settings object for the current document as an upsert: first an UPDATE of the
        /// matching row, then an INSERT if the update changed no rows. The row is chosen by domain,
        /// by the _documentId field and by thirdId (NULL when thirdId is null).
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // settings must be a ConsumptionReportPrintingSettings; any other type makes this cast
            // throw before any database work.
            ConsumptionReportPrintingSettings otherSettings = (ConsumptionReportPrintingSettings)settings;

            Connect connectLocal = null;

            // Starts at 0 so that, if the UPDATE throws before it returns, the code still falls
            // through to the INSERT attempt.
            int returnValue = 0;

            string completeQuery;

            using (var context = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    #region UPDATE request
                    completeQuery = @"UPDATE PV.ConsumptionReportPrintingSettings
                              SET   PeriodKindId = @PeriodKindId,
                                    StartingDate = @StartingDate,
                                    EndingDate = @EndingDate,
                                    IsPlannedAction = @IsPlannedAction,
                                    IsRealizedAction = @IsRealizedAction,
                                    DisplayCost = @DisplayCost
                              WHERE DomainId = @DomainId ";

                    // Unlike LoadDataBaseSettings, level is not consulted: a non-null thirdId
                    // always targets that third's row, and a null one targets the shared row.
                    if (thirdId == null)
                        completeQuery += " AND ThirdId IS NULL ";
                    else
                        completeQuery += " AND ThirdId = @ThirdId ";

                    completeQuery += " AND  DocumentId = @DocumentId; ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(completeQuery))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // @ThirdId is added in both cases; when thirdId is null the query uses IS
                        // NULL and does not refer to it.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        // The UPDATE filters on _documentId, and the INSERT below stores the same
                        // value, so both statements address the row of the same document.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", otherSettings.PeriodKindId));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", otherSettings.StartingDate));
                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", otherSettings.EndingDate));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPlannedAction", otherSettings.IsPlannedAction));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRealizedAction", otherSettings.IsRealizedAction));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@DisplayCost", otherSettings.DisplayCost));

                        try
                        {
                            // ExecuteNonQuery returns the number of rows the UPDATE changed, and
                            // that count decides whether an INSERT follows.
                            returnValue = command.ExecuteNonQuery();
                        }
                        catch (SqlException se)
                        {
                            // The error is recorded but not rethrown, so execution goes on to the
                            // insert check with returnValue still 0.
                            new SqlDataExceptionHandler<ConsumptionReportPrintingSettings>().Analyze(se, businessResult);
                        }
                    }
                    #endregion

                    #region Insert request
                    // Example: no existing row means the UPDATE returns 0 and a new row is
                    // inserted; one matching row means 1 is returned and the insert is skipped.
                    if (returnValue == 0)
                    {
                        completeQuery = @"INSERT INTO PV.ConsumptionReportPrintingSettings(Id, ThirdId, DomainId, DocumentId, PeriodKindId, StartingDate, EndingDate, IsPlannedAction, IsRealizedAction, DisplayCost)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @PeriodKindId, @StartingDate, @EndingDate, @IsPlannedAction, @IsRealizedAction, @DisplayCost);";


                        using (SqlCommand command = connectLocal.CreateSqlCommand(completeQuery))
                        {
                            command.Parameters.Clear();
                            // The inserted row takes its Id from the settings object, while its
                            // ThirdId, DomainId and DocumentId come from the method arguments and
                            // the field, not from the object.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", otherSettings.SettingsId));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", otherSettings.PeriodKindId));
                            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", otherSettings.StartingDate));
                            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", otherSettings.EndingDate));
                            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPlannedAction", otherSettings.IsPlannedAction));
                            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRealizedAction", otherSettings.IsRealizedAction));
                            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@DisplayCost", otherSettings.DisplayCost));

                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException se)
                            {
                                new SqlDataExceptionHandler<ConsumptionReportPrintingSettings>().Analyze(se, businessResult);
                            }
                        }

                    }
                    #endregion

                    // Any error recorded by the UPDATE or the INSERT stops the scope from
                    // completing, so a failed upsert is not committed through this scope.
                    if (!businessResult.HasViolations())
                        context.Complete();
               }
                catch (SqlException se)
                {
                    new SqlDataExceptionHandler<ConsumptionReportPrintingSettings>().Analyze(se, businessResult);
                }
                finally
                {
                     // Runs on every exit path, releasing the connection obtained at the top of
                     // the using block.
                     DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
    }
}
