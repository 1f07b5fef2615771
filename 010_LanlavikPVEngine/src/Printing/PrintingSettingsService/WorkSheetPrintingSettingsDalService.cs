/*
 * Reads and writes worksheet printing settings rows in PV.WorkSheetPrintingSettings, where queries
 * pick rows by domain, optional third party and document. The public LoadSettings and SaveSettings
 * overloads store the document id in a field and then call the base class. The
 * LoadDataBaseSettings and SaveDataBaseSettings overrides read that field rather than a parameter
 * to scope their SQL to one document. The client-level methods read a domain's rows in bulk or
 * write a batch chosen by the current synchronisation action. Every method that builds its own SQL
 * opens a TransactionScope, borrows a local connection, turns SqlExceptions into violations on a
 * BusinessResult and completes the scope only when no violation was recorded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Settings data-access service for worksheet printing settings. It overrides the
    /// SettingsBaseDalService hooks with SQL against PV.WorkSheetPrintingSettings and adds a
    /// per-document entry point and a delete by decision maker.
    /// </summary>
    public class WorkSheetPrintingSettingsDalService : SettingsBaseDalService
    {

        #region Variables

        /// <summary>
        /// Document the single-row load and save work on. It starts as Guid.Empty and only
        /// LoadSettings and SaveSettings change it. LoadDataBaseSettings and SaveDataBaseSettings
        /// take no document argument, so they use the id from the last of those calls made on this
        /// instance.
        /// </summary>
        private Guid _documentId = Guid.Empty;

        #endregion

        #region Propriétés _statiques

        /// <summary>
        /// Fixed sync concept for this table. SaveAllClientLevelsSettings passes it to
        /// SyncSqlQueryService.UseContextInQuery with each command it runs. Being static, it does
        /// not depend on instance state such as _documentId.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.WorkSheetPrintingSettings; }
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Records documentId in _documentId, then calls the base LoadSettings. The returned
        /// settings and businessResult are whatever that base call produces.
        /// </summary>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            // Must be assigned before the base call, because the overridden SQL methods read the
            // document id from this field and not from a parameter.
            _documentId = documentId;
            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Same pattern as LoadSettings: the document id is stored on the instance first, then the
        /// base SaveSettings runs with the settings, level and out result unchanged.
        /// </summary>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            _documentId = documentId;
            base.SaveSettings(settings, level, out businessResult);

        }

        #region Paramétrage local

        /// <summary>
        /// Reads the settings row for domainId, the document in _documentId and either one third
        /// party or the internal level, and maps it into a WorkSheetPrintingSettings. It returns
        /// null when no row matches, and also when a SqlException occurs, in which case
        /// businessResult carries the violation. If several rows match, each one replaces the
        /// object built from the previous one, so the last row read is returned.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            // Starts empty. Inside the try nothing adds a violation before the HasViolations
            // check, so the scope completes whenever the read finishes without a SqlException.
            businessResult = new BusinessResult();
            // Stays null unless the reader returns at least one row; that null is how the caller
            // learns that nothing is stored.
            WorkSheetPrintingSettings workSheetPrintingSettings = null;

            Connect connectLocal = null;

            // GetTransactionScopeOption derives the scope option from the caller's connect.
            // Leaving the using block without calling Complete rolls the transaction back, which
            // is what happens on the SqlException path.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Gets the connection for this call. The finally block passes both this value
                    // and the caller's connect to DisposeConnectLocal, so the connection is
                    // released even when the query fails.
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // Column names match those passed to the SqlQueryService reader helpers below.
                    // The WHERE clause is then extended with the third-party filter and the
                    // document filter.
                    string strCommand = @"SELECT Id as Id,
                                                            ETAId as ETAId,
                                                            IsAnnexPrinted as IsAnnexPrinted,
                                                            SupplyProviderId,
                                                            SupplyTakePlaceId,
                                                            FillingPlaceId,
                                                            UsingAntiDriftNozzlesId,
                                                            PulveRinsingPlaceId,
                                                            EVPPDestinationId,
                                                            GoodProgressWorkId,
                                                            DecisionMakerId
                                      FROM PV.WorkSheetPrintingSettings
                                    WHERE DomainId = @DomainId";


                    #region selon le niveau

                    // The third-party filter is used only for the Adviser level when a thirdId is
                    // supplied. Every other combination reads the internal row where ThirdId IS
                    // NULL, including Adviser with a null thirdId. Example: Adviser with thirdId
                    // null appends " AND ThirdId IS NULL ".
                    if (level == PVContextLevel.Adviser && thirdId.HasValue)
                    {
                        strCommand += " AND ThirdId = @ThirdId ";
                    }
                    else
                    {
                        // niveau interne
                        strCommand += " AND ThirdId IS NULL ";
                    }

                    #endregion

                    // Appended in both branches, so every variant of the query is limited to the
                    // document held in _documentId.
                    strCommand += " AND  DocumentId = @DocumentId ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(strCommand))
                    {

                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));


                        // Uses the same condition as the SQL branch above. @ThirdId is added only
                        // when the query text refers to it, so the two tests must be changed
                        // together.
                        if (level == PVContextLevel.Adviser && thirdId.HasValue)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }


                        // The loop reads every returned row and does not stop after the first.
                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // A new object is built for each row, and only the one built for
                                // the last row is still referenced after the loop.
                                workSheetPrintingSettings = new WorkSheetPrintingSettings();


                                workSheetPrintingSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(dr, "Id");

                                // The SELECT does not return DocumentId, so the value is copied
                                // from the field. The WHERE clause ensures the row belongs to that
                                // document.
                                workSheetPrintingSettings.DocumentId = _documentId;

                                workSheetPrintingSettings.ETAId = SqlQueryService.GetNullableGuidFromDataReader(dr, "ETAId");

                                // IsAnnexPrinted is held as a smallint rather than a bit and is
                                // copied through as that number.
                                workSheetPrintingSettings.IsAnnexPrinted = SqlQueryService.GetSmallIntFromDataReader(dr, "IsAnnexPrinted");

                                // Each enum column is read as an integer, formatted with the
                                // invariant culture and mapped to the enum by
                                // EnumHelperPV.EnumValueOf. Example: a SupplyProviderId of 3
                                // becomes the string "3" before mapping. SaveDataBaseSettings
                                // reverses this with StringValueOf and Convert.ToInt32, so the two
                                // directions must stay in step.
                                workSheetPrintingSettings.SupplyProvider = EnumHelperPV.EnumValueOf<SupplyProvider>(SqlQueryService.GetIntFromDataReader(dr, "SupplyProviderId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.SupplyTakePlace = EnumHelperPV.EnumValueOf<SupplyTakePlace>(SqlQueryService.GetIntFromDataReader(dr, "SupplyTakePlaceId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.FillingPlace = EnumHelperPV.EnumValueOf<FillingPlace>(SqlQueryService.GetIntFromDataReader(dr, "FillingPlaceId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.UsingAntiDriftNozzles = EnumHelperPV.EnumValueOf<UsingAntiDriftNozzles>(SqlQueryService.GetIntFromDataReader(dr, "UsingAntiDriftNozzlesId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.PulveRinsingPlace = EnumHelperPV.EnumValueOf<PulveRinsingPlace>(SqlQueryService.GetIntFromDataReader(dr, "PulveRinsingPlaceId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.EVPPDestination = EnumHelperPV.EnumValueOf<EVPPDestination>(SqlQueryService.GetIntFromDataReader(dr, "EVPPDestinationId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.GoodProgressWork = EnumHelperPV.EnumValueOf<GoodProgressWork>(SqlQueryService.GetIntFromDataReader(dr, "GoodProgressWorkId").ToString(CultureInfo.InvariantCulture));
                                
                                // ETAId and DecisionMakerId are read with the nullable helper, so
                                // a NULL column gives a null value rather than an error.
                                workSheetPrintingSettings.DecisionMakerId = SqlQueryService.GetNullableGuidFromDataReader(dr, "DecisionMakerId");
                            }
                        }

                    }

                    // Completing the scope commits the read transaction. A recorded violation
                    // would leave it incomplete and roll it back.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // Turns the SqlException into violations on businessResult and returns null.
                    // The scope is left without Complete, and the finally block still releases the
                    // connection.
                    new SqlDataExceptionHandler<WorkSheetPrintingSettings>().Analyze(ex, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // Null when no row matched. Otherwise this is the object built from the last row read.
            return workSheetPrintingSettings;
        }

        #endregion

        #region Paramétrage base donnée

        /// <summary>
        /// Upserts the row for domainId, the document in _documentId and thirdId. It runs an UPDATE
        /// and, when that changed no row, an INSERT with the same values. Unlike
        /// LoadDataBaseSettings, the third-party filter depends only on whether thirdId has a
        /// value, not on level. All violations go into a new businessResult.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // settings must be a WorkSheetPrintingSettings; any other SettingsBase type makes this
            // cast throw InvalidCastException before the transaction opens.
            WorkSheetPrintingSettings workSheetPrintingSettings = (WorkSheetPrintingSettings)settings;
            
            Connect connectLocal = null;
            // Stays 0 both when the UPDATE matches no row and when it throws a SqlException, so
            // either case leads to the INSERT.
            int nbRowsAffected = 0;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // Unlike the other methods, the connection is obtained before the try, so the
                // try's handlers and its finally cover only the work after this call.
                connectLocal = DalHelper.GetConnectLocal(connect);

                #region UPDATE

                try
                {

                    string strCommand = @"UPDATE PV.WorkSheetPrintingSettings
                                                SET ETAId = @ETAId,
                                                    IsAnnexPrinted = @IsAnnexPrinted,
                                                    SupplyProviderId = @SupplyProviderId,
                                                    SupplyTakePlaceId = @SupplyTakePlaceId,
                                                    FillingPlaceId = @FillingPlaceId,
                                                    UsingAntiDriftNozzlesId = @UsingAntiDriftNozzlesId,
                                                    PulveRinsingPlaceId = @PulveRinsingPlaceId,
                                                    EVPPDestinationId = @EVPPDestinationId,
                                                    GoodProgressWorkId = @GoodProgressWorkId,
                                                    DecisionMakerId = @DecisionMakerId
                                                WHERE DomainId = @DomainId ";

                    // A null thirdId targets the internal row and a value targets that third
                    // party's row. Example: with thirdId null the WHERE clause becomes DomainId =
                    // @DomainId AND ThirdId IS NULL AND DocumentId = @DocumentId.
                    if (!thirdId.HasValue)
                    {
                        strCommand += " AND ThirdId IS NULL ";
                    }
                    else
                    {
                        strCommand += " AND ThirdId = @ThirdId ";
                    }

                    strCommand += " AND  DocumentId = @DocumentId; ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(strCommand))
                    {
                        command.Parameters.Clear();

                        // @ThirdId is added in both branches, even when the text uses IS NULL and
                        // does not refer to it.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));


                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ETAId", workSheetPrintingSettings.ETAId));

                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsAnnexPrinted", workSheetPrintingSettings.IsAnnexPrinted));

                        // Each enum is turned into its string value by EnumHelperPV.StringValueOf
                        // and parsed with the invariant culture. A string value that is not an
                        // integer makes Convert.ToInt32 throw FormatException, which none of the
                        // SqlException handlers catch.
                        command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SupplyProviderId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.SupplyProvider), CultureInfo.InvariantCulture)));

                        command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SupplyTakePlaceId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.SupplyTakePlace), CultureInfo.InvariantCulture)));

                        command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FillingPlaceId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.FillingPlace), CultureInfo.InvariantCulture)));

                        command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@UsingAntiDriftNozzlesId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.UsingAntiDriftNozzles), CultureInfo.InvariantCulture)));

                        command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@PulveRinsingPlaceId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.PulveRinsingPlace), CultureInfo.InvariantCulture)));

                        command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@EVPPDestinationId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.EVPPDestination), CultureInfo.InvariantCulture)));

                        command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@GoodProgressWorkId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.GoodProgressWork), CultureInfo.InvariantCulture)));

                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@DecisionMakerId", workSheetPrintingSettings.DecisionMakerId));

                        // This inner handler records an UPDATE failure and lets execution continue
                        // to the INSERT with nbRowsAffected still 0. The recorded violation later
                        // keeps the scope from completing.
                        try
                        {

                            nbRowsAffected = command.ExecuteNonQuery();
                        }
                        catch (SqlException ex)
                        {
                            new SqlDataExceptionHandler<WorkSheetPrintingSettings>().Analyze(ex, businessResult);
                        }

                    }
                    #endregion

                    #region INSERT

                    // Zero rows means the UPDATE found no row for this domain, third party and
                    // document, or it failed. A row is then created with the settings' own
                    // SettingsId as its Id.
                    if (nbRowsAffected == 0)
                    {

                        // The column list and the VALUES list are in the same order. ThirdId
                        // receives null for the internal level because @ThirdId is built from the
                        // nullable thirdId.
                        strCommand = @"INSERT INTO PV.WorkSheetPrintingSettings(Id,ThirdId,DomainId,DocumentId,ETAId,IsAnnexPrinted,
                                                                                            SupplyProviderId,SupplyTakePlaceId,FillingPlaceId,UsingAntiDriftNozzlesId
                                                                                            ,PulveRinsingPlaceId,EVPPDestinationId,GoodProgressWorkId,DecisionMakerId)
                                        VALUES(@Id,@ThirdId,@DomainId,@DocumentId,@ETAId,@IsAnnexPrinted,@SupplyProviderId,@SupplyTakePlaceId,@FillingPlaceId
                                                ,@UsingAntiDriftNozzlesId,@PulveRinsingPlaceId,@EVPPDestinationId,@GoodProgressWorkId,@DecisionMakerId);";

                        using (SqlCommand command = connectLocal.CreateSqlCommand(strCommand))
                        {
                            command.Parameters.Clear();

                            // The key comes from SettingsId on the settings object. The UPDATE
                            // path never sets Id, so an existing row keeps the Id it was inserted
                            // with.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", workSheetPrintingSettings.SettingsId));

                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));

                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                            // The INSERT takes the document id from _documentId, the same value
                            // the UPDATE above filters on, so the upsert targets one row.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));

                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ETAId", workSheetPrintingSettings.ETAId));

                            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsAnnexPrinted", workSheetPrintingSettings.IsAnnexPrinted));

                            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SupplyProviderId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.SupplyProvider), CultureInfo.InvariantCulture)));

                            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SupplyTakePlaceId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.SupplyTakePlace), CultureInfo.InvariantCulture)));

                            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FillingPlaceId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.FillingPlace), CultureInfo.InvariantCulture)));

                            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@UsingAntiDriftNozzlesId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.UsingAntiDriftNozzles), CultureInfo.InvariantCulture)));

                            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@PulveRinsingPlaceId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.PulveRinsingPlace), CultureInfo.InvariantCulture)));

                            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@EVPPDestinationId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.EVPPDestination), CultureInfo.InvariantCulture)));

                            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@GoodProgressWorkId", Convert.ToInt32(EnumHelperPV.StringValueOf(workSheetPrintingSettings.GoodProgressWork), CultureInfo.InvariantCulture)));

                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@DecisionMakerId", workSheetPrintingSettings.DecisionMakerId));

                            // An INSERT failure is recorded without being rethrown, so the method
                            // returns normally with the violation in businessResult.
                            try
                            {
                                command.ExecuteNonQuery();

                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandler<WorkSheetPrintingSettings>().Analyze(ex, businessResult);
                            }

                        }
                    }
                    #endregion

                    // The UPDATE and the INSERT commit together or not at all. A violation
                    // recorded by either inner handler leaves the scope incomplete, and the whole
                    // save rolls back.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // Catches SqlExceptions raised outside the two inner handlers, such as while
                    // the commands are being created.
                    new SqlDataExceptionHandler<WorkSheetPrintingSettings>().Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Charge les settings pour dom, macro(iw account) en décortiquant les settingsBase
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            // Loads one WorkSheetPrintingSettings per row for the current ServiceContext domain,
            // across all documents. The result holds the internal rows plus that third party's
            // rows when thirdId is given. ParameterHelper rejects a null filterBase before
            // anything else runs.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");

            // The sync check receives whether the filter asks for sync-concept entities. The same
            // flag decides below whether the sync context's last entity ids are reset.
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.ForSyncConceptEntities);

            businessResult = new BusinessResult();

            SettingsBaseCollection workSheetPrintingSettingsCollection = new SettingsBaseCollection();
            WorkSheetPrintingSettings workSheetPrintingSettings = null;
            Connect connectLocal = null;
            String strCommand;
            SqlCommand command;
           
            SqlDataReader dr;

            // The domain comes from the ambient ServiceContext, not from a parameter, so the call
            // must run inside a context for the intended domain.
            int domainId = ServiceContext.Current.DomainId;

            // Read once before the query. It selects which last-entity id is reset when the filter
            // is in sync mode.
            var action = SyncSqlQueryService.GetSyncAction();

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);


                    // The SELECT, FROM and WHERE keywords carry an @ prefix, and the command is
                    // passed to SqlQueryService.CompleteQuery with the table name and key column
                    // before ExecuteReader. The WHERE clause returns rows with ThirdId IS NULL
                    // alongside the requested third party's rows.
                    strCommand =
                                        @"@SELECT
                                                    PV.WorkSheetPrintingSettings.Id,
                                                    PV.WorkSheetPrintingSettings.ETAId,
                                                    PV.WorkSheetPrintingSettings.DocumentId,
                                                    PV.WorkSheetPrintingSettings.IsAnnexPrinted,
                                                    PV.WorkSheetPrintingSettings.ThirdId,
                                                    PV.WorkSheetPrintingSettings.SupplyProviderId,
                                                    PV.WorkSheetPrintingSettings.SupplyTakePlaceId,
                                                    PV.WorkSheetPrintingSettings.FillingPlaceId,
                                                    PV.WorkSheetPrintingSettings.UsingAntiDriftNozzlesId,
                                                    PV.WorkSheetPrintingSettings.PulveRinsingPlaceId,
                                                    PV.WorkSheetPrintingSettings.EVPPDestinationId,
                                                    PV.WorkSheetPrintingSettings.GoodProgressWorkId,
                                                    PV.WorkSheetPrintingSettings.DecisionMakerId
                                              @FROM
                                                    PV.WorkSheetPrintingSettings
                                              @WHERE
                                                    PV.WorkSheetPrintingSettings.DomainId = @DomainId
                                                    AND
                                                    (PV.WorkSheetPrintingSettings.ThirdId = @ThirdId
                                                    OR
                                                    PV.WorkSheetPrintingSettings.ThirdId IS NULL) ; ";

                    using (command = connectLocal.CreateSqlCommand(strCommand))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        // A null or empty thirdId is sent as a null parameter. Under SQL's usual
                        // null comparison, ThirdId = NULL matches nothing, so only the internal
                        // rows come back. Example: with Guid.Empty, only internal rows are
                        // returned; with a set thirdId, that third party's rows and the internal
                        // rows are returned.
                        if (thirdId != null && thirdId != Guid.Empty)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        else
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                        }

                        // In sync mode, the current sync context's last added id (for Add) or last
                        // updated id (for Update) is reset to the empty Guid's string before
                        // reading. Other actions leave both ids untouched.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.ForSyncConceptEntities)
                        {
                            if (action == SyncAction.Add)
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            if (action == SyncAction.Update)
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }

                        SqlQueryService.CompleteQuery(command, "PV.WorkSheetPrintingSettings", "Id");


                        using (dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Unlike LoadDataBaseSettings, DocumentId is read from the row
                                // because this query spans all documents.
                                workSheetPrintingSettings = new WorkSheetPrintingSettings();

                                workSheetPrintingSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(dr, "Id");

                                workSheetPrintingSettings.DocumentId = SqlQueryService.GetGuidFromDataReader(dr, "DocumentId");

                                workSheetPrintingSettings.ETAId = SqlQueryService.GetNullableGuidFromDataReader(dr, "ETAId");

                                workSheetPrintingSettings.IsAnnexPrinted = SqlQueryService.GetSmallIntFromDataReader(dr, "IsAnnexPrinted");

                                workSheetPrintingSettings.SupplyProvider = EnumHelperPV.EnumValueOf<SupplyProvider>(SqlQueryService.GetIntFromDataReader(dr, "SupplyProviderId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.SupplyTakePlace = EnumHelperPV.EnumValueOf<SupplyTakePlace>(SqlQueryService.GetIntFromDataReader(dr, "SupplyTakePlaceId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.FillingPlace = EnumHelperPV.EnumValueOf<FillingPlace>(SqlQueryService.GetIntFromDataReader(dr, "FillingPlaceId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.UsingAntiDriftNozzles = EnumHelperPV.EnumValueOf<UsingAntiDriftNozzles>(SqlQueryService.GetIntFromDataReader(dr, "UsingAntiDriftNozzlesId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.PulveRinsingPlace = EnumHelperPV.EnumValueOf<PulveRinsingPlace>(SqlQueryService.GetIntFromDataReader(dr, "PulveRinsingPlaceId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.EVPPDestination = EnumHelperPV.EnumValueOf<EVPPDestination>(SqlQueryService.GetIntFromDataReader(dr, "EVPPDestinationId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.GoodProgressWork = EnumHelperPV.EnumValueOf<GoodProgressWork>(SqlQueryService.GetIntFromDataReader(dr, "GoodProgressWorkId").ToString(CultureInfo.InvariantCulture));

                                workSheetPrintingSettings.DecisionMakerId = SqlQueryService.GetNullableGuidFromDataReader(dr, "DecisionMakerId");

                                // The thirdId parameter is reused to hold each row's ThirdId,
                                // since it is no longer needed as a filter once the query has run.
                                // The entity's ThirdId is set only for a non-null, non-empty
                                // value, so internal rows keep the ThirdId a new
                                // WorkSheetPrintingSettings starts with.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(dr, "ThirdId");
                                if (thirdId != null && thirdId != Guid.Empty)
                                {
                                    workSheetPrintingSettings.ThirdId = thirdId.Value;
                                }

                                workSheetPrintingSettingsCollection.Add(workSheetPrintingSettings);


                            }
                        }

                    }

                    // With no violations recorded, the read transaction is completed.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<WorkSheetPrintingSettings>().Analyze(ex, businessResult);
                    // On a SqlException the caller gets null, not a partly filled collection, and
                    // the error is in businessResult.
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // An empty collection when no row matched.
            return workSheetPrintingSettingsCollection;
        }

        /// <summary>
        /// Sauvegarde tous les settings en bdd pour user, domain(iw account), macro (worksheetprintingsettings base)
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Progiciel.Data.Connect connect,
                                                          out  BusinessResult businessResult)
        {
            // Writes a batch according to the current sync action. Update runs an UPDATE for each
            // item and Add runs an INSERT for each item. Any other action writes nothing, and the
            // scope still completes. A null settingsBases is rejected before the transaction
            // opens.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            businessResult = new BusinessResult();

            Connect connectLocal = null;

            SqlCommand sqlCmd;
            TransactionScope scope;

            // The sync action is read once and decides which loop below runs.
            var action = SyncSqlQueryService.GetSyncAction();

            using (scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The foreach casts each element to WorkSheetPrintingSettings, so an element
                    // of another SettingsBase type throws InvalidCastException, which is not
                    // caught here. Null elements are skipped.
                    if (action == SyncAction.Update)
                    {
                        // boucler les settings base et mettre à jour
                        foreach (WorkSheetPrintingSettings worksheetprintingsettings in settingsBases)
                        {
                            if (worksheetprintingsettings == null)
                            {
                                continue;
                            }
                            // A SqlException on one item is recorded, and the loop moves on to the
                            // next item. The recorded violation then stops the scope from
                            // completing, so none of the batch is committed.
                            try
                            {
                                // Each row is matched by domain, document and third party taken
                                // from the item itself, not from _documentId. DocumentId appears
                                // in SET with the same value it is filtered on, so it stays
                                // unchanged. An update that matches no row is not reported.
                                string sql =
                                        @"UPDATE PV.WorkSheetPrintingSettings
                                                              SET
                                                                ETAId = @ETAId,
                                                                DocumentId = @DocumentId,
                                                                IsAnnexPrinted = @IsAnnexPrinted,
                                                                SupplyProviderId = @SupplyProviderId,
                                                                SupplyTakePlaceId = @SupplyTakePlaceId,
                                                                FillingPlaceId = @FillingPlaceId,
                                                                UsingAntiDriftNozzlesId = @UsingAntiDriftNozzlesId,
                                                                PulveRinsingPlaceId = @PulveRinsingPlaceId,
                                                                EVPPDestinationId = @EVPPDestinationId,
                                                                GoodProgressWorkId = @GoodProgressWorkId,
                                                                DecisionMakerId = @DecisionMakerId
                                                            WHERE
                                                                DomainId = @DomainId
                                                                AND
                                                                DocumentId = @DocumentId ";

                                // An empty ThirdId means the internal level: the query uses IS
                                // NULL and no @ThirdId parameter is added. The same test guards
                                // the parameter below, so both must change together.
                                if (worksheetprintingsettings.ThirdId != Guid.Empty)
                                {
                                    sql += " AND PV.WorkSheetPrintingSettings.ThirdId = @ThirdId ; ";
                                }
                                else
                                {
                                    sql += " AND PV.WorkSheetPrintingSettings.ThirdId IS NULL ; ";
                                }

                                using (sqlCmd = connectLocal.CreateSqlCommand(sql))
                                {
                                    sqlCmd.Parameters.Clear();

                                    // The domain parameter comes from
                                    // SqlQueryService.CreateDomainIdParameter rather than from an
                                    // argument, unlike the single-row methods that take domainId.
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    if (worksheetprintingsettings.ThirdId != Guid.Empty)
                                    {
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", worksheetprintingsettings.ThirdId));

                                    }

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", worksheetprintingsettings.DocumentId));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ETAId", worksheetprintingsettings.ETAId));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsAnnexPrinted", worksheetprintingsettings.IsAnnexPrinted));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SupplyProviderId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.SupplyProvider), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SupplyTakePlaceId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.SupplyTakePlace), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FillingPlaceId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.FillingPlace), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@UsingAntiDriftNozzlesId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.UsingAntiDriftNozzles), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@PulveRinsingPlaceId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.PulveRinsingPlace), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@EVPPDestinationId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.EVPPDestination), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@GoodProgressWorkId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.GoodProgressWork), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@DecisionMakerId", worksheetprintingsettings.DecisionMakerId));




                                    // Nécessaire pour la synchronisaiton
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCmd);

                                    sqlCmd.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandler<WorkSheetPrintingSettings>().Analyze(ex, businessResult);
                            }

                        }
                    }

                    if (action == SyncAction.Add)
                    {
                        // boucler les settings base et insérer
                        foreach (WorkSheetPrintingSettings worksheetprintingsettings in settingsBases)
                        {
                            if (worksheetprintingsettings == null)
                            {
                                continue;
                            }
                            // Same per-item handling as the Update loop: a SqlException is
                            // recorded, the next item is tried, and the batch rolls back as a
                            // whole.
                            try
                            {
                                // Each new row takes the item's own SettingsId as Id and its
                                // DocumentId, independent of _documentId.
                                string sql = @"INSERT INTO PV.WorkSheetPrintingSettings(
                                                                        Id,
                                                                        ThirdId,
                                                                        DomainId,
                                                                        DocumentId,
                                                                        ETAId,
                                                                        IsAnnexPrinted,
                                                                        SupplyProviderId,
                                                                        SupplyTakePlaceId,
                                                                        FillingPlaceId,
                                                                        UsingAntiDriftNozzlesId,
                                                                        PulveRinsingPlaceId,
                                                                        EVPPDestinationId,
                                                                        GoodProgressWorkId,
                                                                        DecisionMakerId)
                                                                VALUES(
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId,
                                                                        @DocumentId,
                                                                        @ETAId,
                                                                        @IsAnnexPrinted,
                                                                        @SupplyProviderId,
                                                                        @SupplyTakePlaceId,
                                                                        @FillingPlaceId,
                                                                        @UsingAntiDriftNozzlesId,
                                                                        @PulveRinsingPlaceId,
                                                                        @EVPPDestinationId,
                                                                        @GoodProgressWorkId,
                                                                        @DecisionMakerId);";

                                using (sqlCmd = connectLocal.CreateSqlCommand(sql))
                                {
                                    sqlCmd.Parameters.Clear();

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", worksheetprintingsettings.SettingsId));

                                    // An empty ThirdId is written as NULL, which matches the
                                    // ThirdId IS NULL filters this class uses for the internal
                                    // level.
                                    if (worksheetprintingsettings.ThirdId != Guid.Empty)
                                    {
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", worksheetprintingsettings.ThirdId));

                                    }
                                    else
                                    {
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                    }

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", worksheetprintingsettings.DocumentId));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ETAId", worksheetprintingsettings.ETAId));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsAnnexPrinted", worksheetprintingsettings.IsAnnexPrinted));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SupplyProviderId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.SupplyProvider), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SupplyTakePlaceId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.SupplyTakePlace), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FillingPlaceId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.FillingPlace), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@UsingAntiDriftNozzlesId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.UsingAntiDriftNozzles), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@PulveRinsingPlaceId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.PulveRinsingPlace), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@EVPPDestinationId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.EVPPDestination), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@GoodProgressWorkId", Convert.ToInt32(EnumHelperPV.StringValueOf(worksheetprintingsettings.GoodProgressWork), CultureInfo.InvariantCulture)));

                                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@DecisionMakerId", worksheetprintingsettings.DecisionMakerId));

                                    // Nécessaire pour la synchronisaiton
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCmd);

                                    sqlCmd.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandler<WorkSheetPrintingSettings>().Analyze(ex, businessResult);
                            }
                        }
                    }

                    // The batch commits only when no item, in either loop, recorded a violation.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // Catches SqlExceptions raised outside the per-item handlers, such as when the
                    // local connection is obtained.
                    new SqlDataExceptionHandler<WorkSheetPrintingSettings>().Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

            }

        }

        /// <summary>
        /// Removes the rows for the given third parties by delegating to the base DeleteSettings,
        /// with this table name and this entity's SqlException handler. Unlike the other methods,
        /// results go into the BusinessResult the caller supplies.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            DeleteSettings<WorkSheetPrintingSettings, SqlDataExceptionHandler<WorkSheetPrintingSettings>>(thirdIds, "PV.WorkSheetPrintingSettings", connect, businessResult);
        }

        /// <summary>
        /// Deletes every settings row in the current ServiceContext domain whose DecisionMakerId is
        /// in decisionMakerIds. It returns a new BusinessResult holding any SqlException
        /// violations. Rows with a null DecisionMakerId never satisfy IN, so they are kept.
        /// </summary>
        public BusinessResult DeleteIfDecisionMakerAssociated(List<Guid> decisionMakerIds, Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();
            Connect connectLocal = null;
            string strCommand;
            SqlCommand sqlCommand;
            int domainId = ServiceContext.Current.DomainId;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The ids are sent as one table-valued parameter and matched with IN against
                    // its id column, so the SQL text does not change with the list length. A table
                    // with no rows matches nothing and deletes nothing.
                    strCommand = @"DELETE
                                                    PV.WorkSheetPrintingSettings
                                              WHERE
                                                    PV.WorkSheetPrintingSettings.DomainId = @DomainId
                                                    AND
                                                    PV.WorkSheetPrintingSettings.DecisionMakerId IN (Select id FROM @DecisionMakerIds); ";

                    using (sqlCommand = connectLocal.CreateSqlCommand(strCommand))
                    {
                        sqlCommand.Parameters.Clear();

                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@DecisionMakerIds", decisionMakerIds));

                        sqlCommand.ExecuteNonQuery();
                    }

                    // No violation is recorded inside the try before this check, so the scope
                    // completes whenever the DELETE runs without a SqlException.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // A failed DELETE is reported through the returned result and rolled back,
                    // because the scope is left without Complete.
                    new SqlDataExceptionHandler<WorkSheetPrintingSettings>().Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            // The caller gets the result whether the delete succeeded or failed; it must check
            // HasViolations to tell the two apart.
            return businessResult;
        }

        #endregion

        #endregion
    }
}
