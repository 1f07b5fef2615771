/*
 * Reads and writes one table of attraction settings (mouse attraction on/off, size, and two kind
 * codes) per domain and optional third party, using hand-built SQL over a connection obtained from
 * the caller's connect. The single-record pair loads a row and saves it by updating first, then
 * inserting if no row changed. The sync pair loads the shared row and the third party's own row
 * together, and writes a batch as inserts or updates depending on the current sync action. Each
 * method opens a transaction scope, sends SQL errors to the same exception handler, which records
 * them in a BusinessResult, and completes the scope only when that result has no violations.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using System.Transactions;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Settings data-access service for attraction settings; overrides the base load, save, delete
    /// and sync hooks, and keeps no instance state, so every call stands alone.
    /// </summary>
    internal class AttractionSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// ref SyncConcept.AttractionSettings : 30
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.AttractionSettings; } }

        /// <summary>
        /// Returns the row for the domain, restricted either to the given third party (individual
        /// level with a third id) or to the shared row whose ThirdId is null, or null when no row
        /// matches or a SQL error occurred.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // Created before anything can fail so the out parameter is always assigned, even on
            // the null-returning error path.
            businessResult = new BusinessResult();
            // Stays null when the reader yields no rows, which is how callers learn that nothing
            // is stored yet.
            AttractionSettings dataBaseSettings = null;
            Connect connexionLocale = null;
            // The scope option is derived from the caller's connect, and the scope is disposed by
            // the using block whether or not Complete was called.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Paired with DisposeConnectLocal in the finally block, which runs on success,
                    // on the SQL error return and on any other exception.
                    connexionLocale = DalHelper.GetConnectLocal(connect);
                    string query = @"SELECT Id as Id,
                                      IsMouseAttractionActive as IsMouseAttractionActive,
                                      AttractionSize as AttractionSize,
                                      AttractWhereKindId as AttractWhereKindId,
                                      AttractSheetKindId as AttractSheetKindId
                                  FROM PV.AttractionSettings
                                WHERE DomainId = @DomainId";
                    // Only the individual level with a known third id filters on that id; every
                    // other combination (any other level, or a null id) reads the row with a null
                    // ThirdId.
                    if (level == PVContextLevel.Individual && thirdId.HasValue)
                    {
                        query += " AND ThirdId = @ThirdId";
                    }
                    else
                    {
                        // The filter choice here must match the parameter choice below: @ThirdId
                        // is declared only in the branch that references it.
                        query += " AND ThirdId IS NULL;";
                    }
                    using (SqlCommand command = connexionLocale.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // Same test as the query branch above, so the parameter is present exactly
                        // when the query text uses it.
                        if (level == PVContextLevel.Individual && thirdId.HasValue)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Each row builds a fresh object and overwrites the previous one, so
                            // if several rows matched, the last one read is returned.
                            while (reader.Read())
                            {
                                dataBaseSettings = new AttractionSettings();
                                #region Donnees locales
                                // Becomes the returned object's key, and the save method reuses it
                                // as @Id when it has to insert.
                                dataBaseSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                dataBaseSettings.IsMouseAttractionActive = SqlQueryService.GetSmallIntFromDataReader(reader, "IsMouseAttractionActive");
                                dataBaseSettings.AttractionSize = SqlQueryService.GetIntFromDataReader(reader, "AttractionSize");
                                // The integer id is turned into invariant-culture text and looked
                                // up as an enum, for example a stored 3 becomes "3"; invariant
                                // culture keeps the digits free of locale formatting.
                                dataBaseSettings.AttractSheetKind = EnumHelperPV.EnumValueOf<AttractSheetKind>(SqlQueryService.GetIntFromDataReader(reader, "AttractSheetKindId").ToString(CultureInfo.InvariantCulture));
                                dataBaseSettings.AttractWhereKind = EnumHelperPV.EnumValueOf<AttractWhereKind>(SqlQueryService.GetIntFromDataReader(reader, "AttractWhereKindId").ToString(CultureInfo.InvariantCulture));
                                #endregion
                            }
                        }
                    }
                    // Nothing in the try block adds violations, so on the normal path the scope
                    // completes.
                    if (!businessResult.HasViolations()) transactionScope.Complete();
                }
                catch (SqlException sqlError)
                {
                    // The handler translates the SQL error into entries on businessResult; the
                    // caller gets null and must inspect the result for the reason.
                    new SqlDataExceptionHandlerAttractionSettings().Analyze(sqlError, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connexionLocale, connect);
                }
            }
            return dataBaseSettings;
        }

        /// <summary>
        /// Upserts the settings for the domain and third party: an UPDATE first, then an INSERT
        /// using the settings' own id when the update touched no row.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // A direct cast: passing any SettingsBase that is not an AttractionSettings throws
            // InvalidCastException before any database work.
            AttractionSettings attractionSettings = (AttractionSettings)settings;
            Connect connexionLocale = null;
            // Stays 0 if the UPDATE matches nothing or if it raised a SQL error, and either case
            // leads into the INSERT branch.
            int rowsUpdated = 0;
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connexionLocale = DalHelper.GetConnectLocal(connect);

                try
                {
                    String query = @"UPDATE PV.AttractionSettings
                                                SET IsMouseAttractionActive = @IsMouseAttractionActive,
                                                    AttractionSize = @AttractionSize,
                                                    AttractWhereKindId = @AttractWhereKindId,
                                                    AttractSheetKindId = @AttractSheetKindId
                                                WHERE DomainId = @DomainId ";
                    // Unlike the load method, the level is not consulted here; only the presence
                    // of a third id decides between the shared row and the third party's row.
                    if (!(thirdId.HasValue))
                    {
                        query += " AND ThirdId IS NULL;";
                    }
                    else
                    {
                        query += " AND ThirdId = @ThirdId;";
                    }

                    using (SqlCommand command = connexionLocale.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // Added unconditionally even when the query text has no @ThirdId; for a
                        // null id the nullable helper is given null.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // The same integer conversions as the load path, in reverse: the enums are
                        // rendered to their string values and parsed back to integers with
                        // invariant culture.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsMouseAttractionActive", (int)(attractionSettings.IsMouseAttractionActive)));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttractionSize", attractionSettings.AttractionSize));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttractWhereKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(attractionSettings.AttractWhereKind), CultureInfo.InvariantCulture)));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttractSheetKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(attractionSettings.AttractSheetKind), CultureInfo.InvariantCulture)));

                        // Errors from the UPDATE are recorded rather than thrown, so execution
                        // continues to the INSERT check with rowsUpdated still 0.
                        try
                        {
                            rowsUpdated = command.ExecuteNonQuery();
                        }
                        catch (SqlException sqlError)
                        {
                            new SqlDataExceptionHandlerAttractionSettings().Analyze(sqlError, businessResult);
                        }
                    }

                    // Example: the first save for a new third party updates 0 rows, so a row is
                    // inserted with Id = settings.SettingsId; the next save updates 1 row and
                    // skips this block.
                    if (rowsUpdated == 0)
                    {
                        query = @"INSERT INTO PV.AttractionSettings(Id,ThirdId,DomainId,IsMouseAttractionActive,AttractionSize,
                                                                AttractWhereKindId,AttractSheetKindId)
                                        VALUES(@Id,@ThirdId,@DomainId,@IsMouseAttractionActive,@AttractionSize,
                                                @AttractWhereKindId,@AttractSheetKindId);";

                        using (SqlCommand command = connexionLocale.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", attractionSettings.SettingsId));
                            // For a null third id this stores a null ThirdId, creating the shared
                            // row that the load method reads when no third id is given.
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsMouseAttractionActive", (int)(attractionSettings.IsMouseAttractionActive)));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttractionSize", attractionSettings.AttractionSize));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttractWhereKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(attractionSettings.AttractWhereKind), CultureInfo.InvariantCulture)));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttractSheetKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(attractionSettings.AttractSheetKind), CultureInfo.InvariantCulture)));
                            // An INSERT failure is recorded on businessResult, which then has
                            // violations, so the scope below is not completed and the transaction
                            // is not committed.
                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException sqlError)
                            {
                                new SqlDataExceptionHandlerAttractionSettings().Analyze(sqlError, businessResult);
                            }
                        }
                    }

                    // Any violation recorded by either statement leaves the scope uncompleted, so
                    // its work is rolled back when the using block disposes it.
                    if (!businessResult.HasViolations()) transactionScope.Complete();
                }
                catch (SqlException sqlError)
                {
                    new SqlDataExceptionHandlerAttractionSettings().Analyze(sqlError, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connexionLocale, connect);
                }
            }
        }

        /// <summary>
        /// Deletes the rows for the listed third parties in the current domain, taken from
        /// CreateDomainIdParameter rather than an argument, and adds SQL errors to the caller's
        /// existing BusinessResult instead of creating a new one.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Paramètres
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            // All three arguments are checked before the transaction opens, so a null argument
            // fails without touching the database.
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(connect, "connect");

            // Enregistrement
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // RequiresNew gives this delete its own transaction, committed or rolled back
                // independently of any ambient transaction the caller holds.
                try
                {
                    // The id list is passed as a table-valued parameter, so any number of ids goes
                    // in one statement; ids with no row are ignored and an empty list deletes
                    // nothing.
                    string query = @" DELETE PV.AttractionSettings 
                                  WHERE PV.AttractionSettings.DomainId = @DomainId
                                  AND PV.AttractionSettings.ThirdId IN (Select id FROM @thirdIds);";

                    // Requette sql
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();

                        // The command is built on the caller's connect directly, not on a local
                        // connection, so nothing is disposed here.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                        command.ExecuteNonQuery();
                    }
                    // Violations may already sit in the caller's BusinessResult from earlier work,
                    // and these also prevent the delete from committing.
                    if (!businessResult.HasViolations()) transactionScope.Complete();
                }
                catch (SqlException sqlError)
                {
                    new SqlDataExceptionHandlerAttractionSettings().Analyze(sqlError, businessResult);

                }
            }
        }

        /// <summary>
        /// For synchronisation usage
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // Fails fast on a null filter before the filter level is read on the next line.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            // The sync parameter check receives whether the filter asks for data-level
            // information.
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.Data);
            businessResult = new BusinessResult();
            SettingsBaseCollection settingsBaseCollection = new SettingsBaseCollection();
            AttractionSettings dataBaseSettings = null;
            Connect connexionLocale = null;
            // The domain comes from the ambient service context, not from an argument as in
            // LoadDataBaseSettings.
            int domainId = ServiceContext.Current.DomainId;
            // Read once before the query; only Add and Update change the sync context below.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connexionLocale = DalHelper.GetConnectLocal(connect);

                    String query =
                     @"@SELECT
                                                              PV.AttractionSettings.Id,
                                                              PV.AttractionSettings.IsMouseAttractionActive,
                                                              PV.AttractionSettings.AttractionSize,
                                                              PV.AttractionSettings.AttractWhereKindId,
                                                              PV.AttractionSettings.AttractSheetKindId,
                                                              PV.AttractionSettings.ThirdId
                                                      @FROM
                                                              PV.AttractionSettings
                                                      @WHERE
                                                              PV.AttractionSettings.DomainId = @DomainId
                                                              AND
                                                              (PV.AttractionSettings.ThirdId = @ThirdId
                                                              OR
                                                              PV.AttractionSettings.ThirdId IS NULL) ; ";

                    #region Requete sql
                    using (SqlCommand command = connexionLocale.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        // A null or empty third id is sent as a null parameter; since a SQL
                        // comparison with null is never true, only the shared row with a null
                        // ThirdId is then returned.
                        if (thirdId.HasValue && thirdId != Guid.Empty)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        else
                        {
                            // With a real id, both the shared row and that third party's row come
                            // back, each as its own collection entry.
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                        }

                        // For data-level requests the last added or updated entity id in the
                        // current sync context is reset to the empty Guid text, depending on the
                        // sync action; any other action leaves the context untouched.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.Data)
                        {
                            if (syncAction == SyncAction.Add)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            }
                            else if (syncAction == SyncAction.Update)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                            }
                        }
                        // Called after all parameters are in place and before execution, with the
                        // table name and key column of this entity.
                        SqlQueryService.CompleteQuery(command, "PV.AttractionSettings", "Id");
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Unlike the single-row load, every row is kept: a new object is
                                // created and added to the collection each time.
                                dataBaseSettings = new AttractionSettings();
                                #region Donnees locales
                                // The id is read through the sync service's entity-id reader
                                // rather than the plain Guid reader used by the single-row load.
                                dataBaseSettings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
                                dataBaseSettings.IsMouseAttractionActive = SqlQueryService.GetSmallIntFromDataReader(reader, "IsMouseAttractionActive");
                                dataBaseSettings.AttractionSize = SqlQueryService.GetIntFromDataReader(reader, "AttractionSize");
                                dataBaseSettings.AttractSheetKind = EnumHelperPV.EnumValueOf<AttractSheetKind>(SqlQueryService.GetIntFromDataReader(reader, "AttractSheetKindId").ToString(CultureInfo.InvariantCulture));
                                dataBaseSettings.AttractWhereKind = EnumHelperPV.EnumValueOf<AttractWhereKind>(SqlQueryService.GetIntFromDataReader(reader, "AttractWhereKindId").ToString(CultureInfo.InvariantCulture));
                                // The method's thirdId parameter is reused as a scratch variable
                                // for each row's value, so the argument value is lost after the
                                // first row.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");
                                // A null or empty ThirdId leaves the object's ThirdId at its
                                // default, which marks it as the shared row when the batch save
                                // checks it with GuidHelper.IsNullOrEmpty.
                                if (thirdId.HasValue && thirdId != Guid.Empty)
                                {
                                    dataBaseSettings.ThirdId = thirdId.Value;
                                }
                                #endregion
                                settingsBaseCollection.Add(dataBaseSettings);
                            }
                        }
                    }
                    #endregion
                    // With no rows the empty collection is returned, not null; null is returned
                    // only after a SQL error.
                    if (!businessResult.HasViolations()) transactionScope.Complete();
                }
                catch (SqlException sqlError)
                {
                    new SqlDataExceptionHandlerAttractionSettings().Analyze(sqlError, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connexionLocale, connect);
                }
            }
            return settingsBaseCollection;
        }

        /// <summary>
        /// For synchronisation usage
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // Writes every non-null entry in the collection as an UPDATE or an INSERT, chosen once
            // from the current sync action; for any other action nothing is written and the scope
            // still completes.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
            businessResult = new BusinessResult();
            Connect connexionLocale = null;
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // One local connection serves the whole batch and is released in the finally
                    // block.
                    connexionLocale = DalHelper.GetConnectLocal(connect);
                    if (syncAction == SyncAction.Update)
                    {
                        // The foreach casts each element to AttractionSettings, so an element of
                        // another settings type throws InvalidCastException, which the
                        // SqlException handlers do not catch.
                        foreach (AttractionSettings settings in settingsBases)
                        {
                            // Null entries are skipped silently and add nothing to businessResult.
                            if (settings == null) continue;
                            // Each entry has its own try block, so a failing entry is recorded and
                            // the loop goes on to the rest of the batch.
                            try
                            {
                                string query = @"UPDATE PV.AttractionSettings
                                                                SET IsMouseAttractionActive = @IsMouseAttractionActive,
                                                                    AttractionSize = @AttractionSize,
                                                                    AttractWhereKindId = @AttractWhereKindId,
                                                                    AttractSheetKindId = @AttractSheetKindId
                                                                WHERE DomainId = @DomainId ";
                                // The filter follows the entry's own ThirdId: a set id updates
                                // that third party's row, a null or empty id updates the shared
                                // row.
                                if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                {
                                    query += " AND ThirdId = @ThirdId ; ";
                                }
                                else
                                {
                                    query += " AND ThirdId IS NULL ; ";
                                }
                                using (SqlCommand command = connexionLocale.CreateSqlCommand(query))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsMouseAttractionActive", (int)(settings.IsMouseAttractionActive)));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttractionSize", settings.AttractionSize));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttractWhereKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(settings.AttractWhereKind), CultureInfo.InvariantCulture)));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttractSheetKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(settings.AttractSheetKind), CultureInfo.InvariantCulture)));
                                    // Added only alongside the ThirdId filter above, keeping the
                                    // parameter list in step with the query text.
                                    if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                    }
                                    // Applied after all value parameters are set and just before
                                    // execution, tagging the command with this class's sync
                                    // concept.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    // The affected row count is ignored here: an entry with no
                                    // matching row is not inserted, unlike in
                                    // SaveDataBaseSettings.
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlError)
                            {
                                new SqlDataExceptionHandlerAttractionSettings().Analyze(sqlError, businessResult);
                            }
                        }
                    }
                    else if (syncAction == SyncAction.Add)
                    {
                        // Inserts each entry with its own SettingsId as the key; the domain always
                        // comes from CreateDomainIdParameter, not from the entry.
                        foreach (AttractionSettings settings in settingsBases)
                        {
                            if (settings == null) continue;
                            try
                            {
                                string query = @"INSERT INTO PV.AttractionSettings(
                                                                            Id,
                                                                            ThirdId,
                                                                            DomainId,
                                                                            IsMouseAttractionActive,
                                                                            AttractionSize,
                                                                            AttractWhereKindId,
                                                                            AttractSheetKindId)
                                                                 VALUES(
                                                                            @Id,
                                                                            @ThirdId,
                                                                            @DomainId,
                                                                            @IsMouseAttractionActive,
                                                                            @AttractionSize,
                                                                            @AttractWhereKindId,
                                                                            @AttractSheetKindId);";
                                using (SqlCommand command = connexionLocale.CreateSqlCommand(query))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsMouseAttractionActive", (int)(settings.IsMouseAttractionActive)));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttractionSize", settings.AttractionSize));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttractWhereKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(settings.AttractWhereKind), CultureInfo.InvariantCulture)));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AttractSheetKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(settings.AttractSheetKind), CultureInfo.InvariantCulture)));
                                    // Here @ThirdId is always declared because the INSERT always
                                    // lists the column; a null or empty id becomes a null ThirdId.
                                    if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                    }

                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlError)
                            {
                                // A duplicate key or other SQL error on one entry is recorded, and
                                // the loop continues with the next entry.
                                new SqlDataExceptionHandlerAttractionSettings().Analyze(sqlError, businessResult);
                            }
                        }
                    }
                    // A single recorded violation from any entry keeps the scope from completing,
                    // so none of the batch's writes are committed, even though the loop kept
                    // going.
                    if (!businessResult.HasViolations()) transactionScope.Complete();
                }
                catch (SqlException sqlError)
                {
                    // Catches SQL errors raised outside the per-entry blocks, such as while
                    // obtaining the local connection.
                    new SqlDataExceptionHandlerAttractionSettings().Analyze(sqlError, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connexionLocale, connect);
                }
            }
        }
    }
}
