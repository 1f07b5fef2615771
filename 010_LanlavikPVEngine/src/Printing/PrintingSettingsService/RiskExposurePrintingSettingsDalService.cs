/*
 * Reads and writes risk-exposure report printing settings in the
 * PV.RiskExposureReportPrintingSettings table, where a row is keyed by domain, an optional third
 * party and a document. The single-record load and save filter on the instance field _documentId,
 * which the public LoadSettings and SaveSettings overloads set before passing on to the base
 * class. The save first tries an UPDATE and falls back to an INSERT when no row changed. The
 * client-level methods load a domain's shared rows together with one client's rows, and write a
 * whole collection in create or update mode chosen by the current sync action. The load and save
 * methods run inside a transaction scope that is completed only when the BusinessResult holds no
 * violations, and they release their local connection in a finally block.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Text;
using System.Transactions;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Settings data access for risk-exposure report printing, layered on SettingsBaseDalService.
    /// Unlike the base signatures, these settings are also scoped by a document, which is kept in
    /// the _documentId field.
    /// </summary>
    public class RiskExposurePrintingSettingsDalService : SettingsBaseDalService
    {
        #region Fields

        /// <summary>
        /// Document key read by LoadDataBaseSettings and SaveDataBaseSettings instead of a
        /// parameter. It stays on the instance after each call, so a later call on the same
        /// instance without a new value reuses the last document, or Guid.Empty if none was ever
        /// set.
        /// </summary>
        private Guid _documentId = Guid.Empty;
        #endregion

        #region Properties

        /// <summary>
        /// Sync concept passed to SyncSqlQueryService.UseContextInQuery for every client-level
        /// insert and update, so the sync layer can tell which settings type a command belongs to.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.RiskExposurePrintingSettings; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Chargement de l'enregistrement
        /// </summary>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            // Must be stored before the base call, because the document is not part of the base
            // LoadSettings signature and the SQL in this class reads it only from the field.
            _documentId = documentId;

            // The level and connection go straight to the base implementation; only the document
            // scoping is added here.
            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Enregistrement
        /// </summary>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            // Same reason as in LoadSettings: the document has to be on the instance before the
            // base save runs, otherwise the UPDATE and INSERT use the previous document.
            _documentId = documentId;

            base.SaveSettings(settings, level, out businessResult);
        }

        /// <summary>
        /// Chargement des paramètres
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // A fresh result is created on every call, so violations from earlier calls never leak
            // into this one.
            businessResult = new BusinessResult();
            SqlCommand SqlCommand;
            // Stays null when no row matches, and null is what the caller receives in that case.
            RiskExposureReportPrintingSettings riskExposureReportPrinting = null;
            Connect connectLocal = null;

            try
            {
                // The scope option comes from the caller's connection, so the read can join an
                // enclosing transaction when one is already open.
                using (var SqlTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    // Paired with DisposeConnectLocal in the finally block, which is given both
                    // connections so it can tell the local one from the caller's.
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    string query = @"SELECT
                                            Id,
                                            IsRealizedAction,
                                            IsPlannedAction,
                                            StartingDate,
                                            EndingDate
                                    FROM
                                            PV.RiskExposureReportPrintingSettings
                                    WHERE
                                            DomainId = @DomainId ";
                    // Only the client-folder level with a third party filters on that third party.
                    // Every other case, including client-folder level with a null thirdId, reads
                    // the domain-wide row whose ThirdId is NULL.
                    if (level == PVContextLevel.ClientFolderLevel && thirdId.HasValue)
                    {
                        query += " AND ThirdId = @ThirdId ";
                    }
                    else
                    {
                        query += " AND ThirdId IS NULL ";
                    }
                    // The document filter is appended in both branches, so a domain can hold one
                    // row per document for the shared level and per client.
                    query += " AND  DocumentId = @DocumentId ";

                    using (SqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        SqlCommand.Parameters.Clear();

                        SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // Uses the _documentId field. A caller that never went through
                        // LoadSettings gets Guid.Empty here.
                        SqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                        // The @ThirdId parameter is added under exactly the same condition as the
                        // ThirdId = @ThirdId text above. If the two conditions drift apart, the
                        // command either lacks a declared parameter or carries an unused one.
                        if (level == PVContextLevel.ClientFolderLevel && thirdId.HasValue)
                        {
                            SqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }

                        using (SqlDataReader dataReader = SqlCommand.ExecuteReader())
                        {
                            // Each row read replaces the previous object, so if the filter ever
                            // matches several rows, the last row the reader returns wins.
                            while (dataReader.Read())
                            {
                                riskExposureReportPrinting = new RiskExposureReportPrintingSettings();
                                riskExposureReportPrinting.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                // DocumentId is taken from the field rather than from a column,
                                // since the query did not select it and the WHERE clause already
                                // pins it to that value.
                                riskExposureReportPrinting.DocumentId = _documentId;
                                riskExposureReportPrinting.IsRealizedAction = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsRealizedAction");
                                riskExposureReportPrinting.IsPlannedAction = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsPlannedAction");
                                // Both dates are nullable and read with DateTimeKind.Unspecified,
                                // so no time-zone conversion is implied by the value returned.
                                riskExposureReportPrinting.StartingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "StartingDate", DateTimeKind.Unspecified);
                                riskExposureReportPrinting.EndingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "EndingDate", DateTimeKind.Unspecified);
                            }
                        }
                    }

                    // Completing the scope commits the surrounding transaction. Leaving it
                    // incomplete makes disposal of the scope roll back.
                    if (!businessResult.HasViolations())
                    {
                        SqlTransactionScope.Complete();
                    }
                }
            }
            catch (SqlException SqlException)
            {
                // A database error is turned into business violations on businessResult instead of
                // propagating as an exception.
                var handler = new SqlDataExceptionHandler<RiskExposureReportPrintingSettings>();
                handler.Analyze(SqlException, businessResult);
                // On a SQL error the caller gets null, the same as for "no row", and must check
                // businessResult to tell the two apart.
                return null;
            }
            finally
            {
                // Runs on success and on error, so the local connection is released even when the
                // method returns early from the catch.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // Holds the last row read, or null when the query returned nothing.
            return riskExposureReportPrinting;
        }

        /// <summary>
        /// Sauvegarde des paramètres
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            // The out result starts empty. Only the exception handlers below can add violations to
            // it, and those violations decide whether the scope commits.
            businessResult = new BusinessResult();
            // A settings object of another type throws an InvalidCastException here, before any
            // transaction or connection is opened. A null object gets past the cast but fails
            // later, when its properties are read.
            RiskExposureReportPrintingSettings riskExposureReportPrinting = (RiskExposureReportPrintingSettings)settings;
            Connect connectLocal = null;
            // Stays 0 if the UPDATE throws a SqlException, so after a failed update the INSERT
            // below is still attempted within the same scope.
            int nbAffectedRaws = 0;
            string query;
            SqlCommand SqlCommand;

            // The connection is taken inside the scope but outside the try, so a failure while
            // getting it is not turned into business violations.
            using (var SqlTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    //TEST SI ON DOIT INSERER UNE LIGNE POUR CE COMPTE, SINON UPDATE
                    query = @"UPDATE PV.RiskExposureReportPrintingSettings
                              SET   IsRealizedAction = @IsRealizedAction,
                                    IsPlannedAction = @IsPlannedAction,
                                    StartingDate = @StartingDate,
                                    EndingDate = @EndingDate
                              WHERE DomainId = @DomainId ";
                    // Unlike the load, the level is ignored here: a non-null thirdId always
                    // targets that client's row, and a null one targets the shared row. For
                    // example, thirdId = null, domainId = 3 updates the row with DomainId 3,
                    // ThirdId NULL and the current document.
                    if (!thirdId.HasValue)
                    {
                        query += " AND ThirdId IS NULL ";
                    }
                    else
                    {
                        query += " AND ThirdId = @ThirdId ";
                    }
                    // The document filter again comes from _documentId, which must have been set
                    // by SaveSettings.
                    query += @" AND  DocumentId = @DocumentId; ";
                    using (SqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        {
                            SqlCommand.Parameters.Clear();

                            SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            // Added even when the text uses ThirdId IS NULL. The parameter is then
                            // declared but not referenced, so the command text and the parameter
                            // list do not have to change together.
                            SqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            SqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                            SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsRealizedAction", (int)riskExposureReportPrinting.IsRealizedAction));
                            SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPlannedAction", (int)riskExposureReportPrinting.IsPlannedAction));
                            SqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", riskExposureReportPrinting.StartingDate));
                            SqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", riskExposureReportPrinting.EndingDate));

                            // Errors from the UPDATE are recorded and not rethrown, so control
                            // reaches the affected-row check and the final commit decision.
                            try
                            {
                                nbAffectedRaws = SqlCommand.ExecuteNonQuery();
                            }
                            catch (SqlException SqlException)
                            {
                                var handler = new SqlDataExceptionHandler<RiskExposureReportPrintingSettings>();
                                handler.Analyze(SqlException, businessResult);
                            }
                        }
                    }
                    //INSERT
                    if (nbAffectedRaws == 0)
                    {
                        // Runs when the UPDATE touched no row, which is the first save for this
                        // domain, third party and document. The new row takes its key from the
                        // settings object's SettingsId.
                        query = @"INSERT INTO PV.RiskExposureReportPrintingSettings(Id, ThirdId, DomainId, DocumentId, IsRealizedAction, IsPlannedAction, StartingDate, EndingDate)
                                        VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @IsRealizedAction, @IsPlannedAction, @StartingDate, @EndingDate);";

                        using (SqlCommand = connectLocal.CreateSqlCommand(query))
                        {
                            {
                                SqlCommand.Parameters.Clear();

                                // The Id comes from the caller. A duplicate Id raises a
                                // SqlException, which the catch below records as a violation.
                                SqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", riskExposureReportPrinting.SettingsId));
                                SqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                                SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                                SqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                                SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsRealizedAction", (int)riskExposureReportPrinting.IsRealizedAction));
                                SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPlannedAction", (int)riskExposureReportPrinting.IsPlannedAction));
                                SqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", riskExposureReportPrinting.StartingDate));
                                SqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", riskExposureReportPrinting.EndingDate));

                                // An INSERT failure is recorded on businessResult in the same way
                                // as an UPDATE failure, and that keeps the scope from completing.
                                try
                                {
                                    SqlCommand.ExecuteNonQuery();
                                }
                                catch (SqlException SqlException)
                                {
                                    var handler = new SqlDataExceptionHandler<FarmLaborReportPrintingSettings>();
                                    handler.Analyze(SqlException, businessResult);
                                }
                            }
                        }
                    }
                    // Both statements share this scope, so they are committed together, and any
                    // recorded violation rolls both back.
                    if (!businessResult.HasViolations())
                    {
                        SqlTransactionScope.Complete();
                    }
                }
                catch (SqlException SqlException)
                {
                    // Catches SQL errors raised outside the two inner statement catches, for
                    // example while creating a command.
                    var handler = new SqlDataExceptionHandler<RiskExposureReportPrintingSettings>();
                    handler.Analyze(SqlException, businessResult);
                    return;
                }
                finally
                {
                    // The local connection is released inside the using block, before the
                    // transaction scope is disposed.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Suppression d'un enregistrement CFG.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Delegates to the base DeleteSettings with this table's name and its
            // exception-handler type. The table name is the only part specific to these settings.
            DeleteSettings<RiskExposureReportPrintingSettings, SqlDataExceptionHandler<RiskExposureReportPrintingSettings>>(thirdIds, "PV.RiskExposureReportPrintingSettings", connect, businessResult);
        }

        /// <summary>
        /// Charge les paramètres des différents niveaux client
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // A null filter is rejected before any database work starts.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.RiskExposurePrintingSettings);

            businessResult = new BusinessResult();
            SettingsBaseCollection riskExposureReportPrintingployeeCollection = new SettingsBaseCollection();
            RiskExposureReportPrintingSettings riskExposureReportPrintingSettings = null;
            Connect connectLocal = null;

            string query;
            SqlCommand SqlCommand;
            SqlDataReader dataReader;

            // The domain is taken from the ambient service context, not from a parameter, so rows
            // from other domains are never returned.
            int domainId = ServiceContext.Current.DomainId;
            // The sync action is read once up front and drives the sync-context resets below.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            try
            {
                using (var SqlTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // Returns the domain's rows for this client together with its shared rows
                    // (ThirdId NULL), across all documents. Because the null parameter is compared
                    // with "=", under default ANSI null handling a missing or empty thirdId
                    // matches only the shared rows.
                    query = @"@SELECT
                                    PV.RiskExposureReportPrintingSettings.Id,
                                    PV.RiskExposureReportPrintingSettings.DocumentId,
                                    PV.RiskExposureReportPrintingSettings.ThirdId,
                                    PV.RiskExposureReportPrintingSettings.IsPlannedAction,
                                    PV.RiskExposureReportPrintingSettings.IsRealizedAction,
                                    PV.RiskExposureReportPrintingSettings.StartingDate,
                                    PV.RiskExposureReportPrintingSettings.EndingDate
                                @FROM
                                    PV.RiskExposureReportPrintingSettings
                                @WHERE
                                    PV.RiskExposureReportPrintingSettings.DomainId = @DomainId
                                    AND
                                    (PV.RiskExposureReportPrintingSettings.ThirdId = @ThirdId
                                    OR
                                    PV.RiskExposureReportPrintingSettings.ThirdId IS NULL) ; ";
                    using (SqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        //On vide les paramètres de la commande pour supprimer tous les résidus de l'appel au TS précédent
                        SqlCommand.Parameters.Clear();

                        SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // A null thirdId and Guid.Empty are treated the same: both send a database
                        // NULL, so an empty Guid never matches a real ThirdId.
                        if (thirdId != null && thirdId != Guid.Empty)
                        {
                            SqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        else
                        {
                            SqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                        }

                        //Gestion de la synchro
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.RiskExposurePrintingSettings)
                        {
                            // When the filter targets these settings, the last added or updated
                            // entity id in the current sync context is reset to the empty Guid
                            // text before the query runs. Only the entry that matches the sync
                            // action is reset.
                            if (syncAction == SyncAction.Create)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            }

                            if (syncAction == SyncAction.Update)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                            }
                        }

                        // The command and its table and key column are handed to
                        // SqlQueryService.CompleteQuery after the parameters are set and before
                        // execution, so it sees the final parameter list.
                        SqlQueryService.CompleteQuery(SqlCommand, "PV.RiskExposureReportPrintingSettings", "Id");

                        using (dataReader = SqlCommand.ExecuteReader())
                        {
                            // Every matching row becomes its own settings object. DocumentId is
                            // read from the column here, because rows for several documents come
                            // back.
                            while (dataReader.Read())
                            {
                                riskExposureReportPrintingSettings = new RiskExposureReportPrintingSettings();
                                riskExposureReportPrintingSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                riskExposureReportPrintingSettings.DocumentId = SqlQueryService.GetGuidFromDataReader(dataReader, "DocumentId");
                                riskExposureReportPrintingSettings.IsPlannedAction = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsPlannedAction");
                                riskExposureReportPrintingSettings.IsRealizedAction = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsRealizedAction");
                                riskExposureReportPrintingSettings.StartingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "StartingDate", DateTimeKind.Unspecified);
                                riskExposureReportPrintingSettings.EndingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "EndingDate", DateTimeKind.Unspecified);

                                // The thirdId parameter is reused as a scratch variable for each
                                // row. The caller's value is no longer needed once the command
                                // parameters have been built.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ThirdId");

                                // Rows with a NULL or empty ThirdId leave the object's ThirdId at
                                // its default, which marks them as shared-level settings in the
                                // collection.
                                if (thirdId != null && thirdId != Guid.Empty)
                                {
                                    riskExposureReportPrintingSettings.ThirdId = thirdId.Value;
                                }

                                // Rows are added in reader order, and shared and per-client rows
                                // stay mixed in one collection.
                                riskExposureReportPrintingployeeCollection.Add(riskExposureReportPrintingSettings);
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        SqlTransactionScope.Complete();
                    }
                }
            }
            catch (SqlException SqlException)
            {
                var handler = new SqlDataExceptionHandler<RiskExposureReportPrintingSettings>();
                handler.Analyze(SqlException, businessResult);
                // On a SQL error the caller gets an empty collection, never null, with the details
                // in businessResult.
                return new SettingsBaseCollection();
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // Can be empty when the domain has no rows for this client or at the shared level.
            return riskExposureReportPrintingployeeCollection;
        }

        /// <summary>
        /// Enregistrement des paramètres des différents niveaux clients
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // A null collection is rejected up front. Null entries inside the collection are
            // skipped later.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            businessResult = new BusinessResult();
            Connect connectLocal = null;

            // Chooses the write mode: Update goes through
            // UpdateRiskExposurePrintingSettingsDalService, Create inserts each entry, and any
            // other action writes nothing but still completes the scope.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            StringBuilder stringBuilder = new StringBuilder();
            using (var SqlTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The update helper writes into the same businessResult and runs on this
                    // connection inside this scope, so its failures also block the commit.
                    if (syncAction == SyncAction.Update)
                    {
                        UpdateRiskExposurePrintingSettingsDalService(settingsBases, connectLocal, businessResult);
                    }
                    else if (syncAction == SyncAction.Create)
                    {
                        // The foreach casts every element to RiskExposureReportPrintingSettings,
                        // so an element of another settings type throws an InvalidCastException,
                        // which is not caught here.
                        foreach (RiskExposureReportPrintingSettings riskExposureReportPrintingSettings in settingsBases)
                        {
                            // Null entries are skipped without a violation.
                            if (riskExposureReportPrintingSettings != null)
                            {
                                SqlCommand SqlCommand;
                                try
                                {
                                    // The builder is reused across iterations and must be cleared,
                                    // or each INSERT would be appended to the previous text.
                                    stringBuilder.Clear();
                                    stringBuilder.Append(@"INSERT INTO PV.RiskExposureReportPrintingSettings(
                                                                        Id,
                                                                        ThirdId,
                                                                        DomainId,
                                                                        DocumentId,
                                                                        IsPlannedAction,
                                                                        IsRealizedAction,
                                                                        StartingDate,
                                                                        EndingDate)
                                                                VALUES(
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId,
                                                                        @DocumentId,
                                                                        @IsPlannedAction,
                                                                        @IsRealizedAction,
                                                                        @StartingDate,
                                                                        @EndingDate);");
                                    using (SqlCommand = connectLocal.CreateSqlCommand(stringBuilder.ToString()))
                                    {
                                        //On vide les paramètres de la commande pour supprimer tous les résidus de l'appel au TS précédent
                                        SqlCommand.Parameters.Clear();

                                        // The domain parameter comes from
                                        // SqlQueryService.CreateDomainIdParameter, not from the
                                        // settings object, so every row is written to that domain.
                                        SqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        SqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", riskExposureReportPrintingSettings.SettingsId));
                                        // A null or empty ThirdId on the entry is stored as a
                                        // database NULL, which makes the row a shared-level
                                        // setting.
                                        if (!GuidHelper.IsNullOrEmpty(riskExposureReportPrintingSettings.ThirdId))
                                        {
                                            SqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", riskExposureReportPrintingSettings.ThirdId));
                                        }
                                        else
                                        {
                                            SqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                        }
                                        SqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", riskExposureReportPrintingSettings.DocumentId));
                                        SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPlannedAction", (int)riskExposureReportPrintingSettings.IsPlannedAction));
                                        SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsRealizedAction", (int)riskExposureReportPrintingSettings.IsRealizedAction));
                                        SqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", riskExposureReportPrintingSettings.StartingDate));
                                        SqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", riskExposureReportPrintingSettings.EndingDate));

                                        // Attaches this class's sync concept to the command just
                                        // before it runs, after all the regular parameters are in
                                        // place.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, SqlCommand);

                                        // Each entry is inserted with its own statement. With
                                        // three entries, three INSERTs run in the scope, and a
                                        // failure on the second does not stop the third.
                                        SqlCommand.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException SqlException)
                                {
                                    // The error is recorded and the loop continues, but the
                                    // recorded violation keeps the scope from completing, so the
                                    // rows already inserted are rolled back as well.
                                    var handler = new SqlDataExceptionHandler<FarmLaborReportPrintingSettings>();
                                    handler.Analyze(SqlException, businessResult);
                                }
                            }
                        }
                    }

                    // Commits the whole batch only when no entry produced a violation.
                    if (!businessResult.HasViolations())
                    {
                        SqlTransactionScope.Complete();
                    }
                }
                catch (SqlException SqlException)
                {
                    // Catches SQL errors that escape the per-entry handling, such as those thrown
                    // inside the update helper outside its own catch.
                    var handler = new SqlDataExceptionHandler<RiskExposureReportPrintingSettings>();
                    handler.Analyze(SqlException, businessResult);
                    return;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

        }

        /// <summary>
        /// Updates the row of each settings entry in place, using the caller's connection and
        /// result. It opens no transaction, so it relies on the scope opened by
        /// SaveAllClientLevelsSettings.
        /// </summary>
        private static void UpdateRiskExposurePrintingSettingsDalService(SettingsBaseCollection settingsBases, Connect connectLocal, BusinessResult businessResult)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // As in the create path, each element is cast in the foreach, and null entries are
            // skipped.
            foreach (RiskExposureReportPrintingSettings riskExposureReportPrintingSettings in settingsBases)
            {
                if (riskExposureReportPrintingSettings != null)
                {
                    try
                    {
                        stringBuilder.Clear();
                        // A row is found by domain, document and third party. DocumentId appears
                        // in both SET and WHERE with the same parameter, so the document key
                        // itself never changes.
                        stringBuilder.Append(@"UPDATE PV.RiskExposureReportPrintingSettings
                                                              SET
                                                                DocumentId = @DocumentId,
                                                                IsPlannedAction = @IsPlannedAction,
                                                                IsRealizedAction = @IsRealizedAction,
                                                                StartingDate = @StartingDate,
                                                                EndingDate = @EndingDate
                                                            WHERE
                                                                DomainId = @DomainId
                                                                AND
                                                                DocumentId = @DocumentId ");

                        // An entry with a null or empty ThirdId updates the shared row (ThirdId IS
                        // NULL). Otherwise it updates that client's row.
                        if (!GuidHelper.IsNullOrEmpty(riskExposureReportPrintingSettings.ThirdId))
                        {
                            stringBuilder.Append(" AND PV.RiskExposureReportPrintingSettings.ThirdId = @ThirdId ; ");
                        }
                        else
                        {
                            stringBuilder.Append(" AND PV.RiskExposureReportPrintingSettings.ThirdId IS NULL ; ");
                        }

                        using SqlCommand SqlCommand = connectLocal.CreateSqlCommand(stringBuilder.ToString());

                        //On vide les paramètres de la commande pour supprimer tous les résidus de l'appel au TS précédent
                        SqlCommand.Parameters.Clear();

                        SqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // @ThirdId is added only on the branch whose text refers to it, so the
                        // condition here must match the one used to build the WHERE clause.
                        if (!GuidHelper.IsNullOrEmpty(riskExposureReportPrintingSettings.ThirdId))
                        {
                            SqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", riskExposureReportPrintingSettings.ThirdId));
                        }
                        // One parameter serves both the SET and the WHERE uses of @DocumentId.
                        SqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", riskExposureReportPrintingSettings.DocumentId));

                        SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsPlannedAction", (int)riskExposureReportPrintingSettings.IsPlannedAction));
                        SqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRealizedAction", riskExposureReportPrintingSettings.IsRealizedAction));
                        SqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", riskExposureReportPrintingSettings.StartingDate));
                        SqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", riskExposureReportPrintingSettings.EndingDate));

                        SyncSqlQueryService.UseContextInQuery(SyncConcept, SqlCommand);

                        // An entry that matches no row affects zero rows. The count is not checked
                        // and no INSERT follows, so such an entry is not written.
                        SqlCommand.ExecuteNonQuery();
                    }
                    catch (SqlException SqlException)
                    {
                        // Each entry's error is recorded and the loop goes on to the next one. The
                        // caller's violation check then decides the commit for the whole batch.
                        var handler = new SqlDataExceptionHandler<RiskExposureReportPrintingSettings>();
                        handler.Analyze(SqlException, businessResult);
                    }
                }
            }
        }
        #endregion
    }
}
