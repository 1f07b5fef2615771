/*
 * Reads and writes per-domain rows of the PV.DocumentKindSettings table, each tying a document
 * kind id to a default document id, either generically (ThirdId NULL) or for one third party. The
 * single-level load and save choose the generic or third-party row from the level and thirdId
 * arguments, and the save tries an UPDATE before falling back to an INSERT. The all-levels load
 * and save serve synchronization: the load returns one object per row for a third party plus the
 * generic rows, and the save inserts or updates each item depending on the current sync action.
 * Each write runs in a TransactionScope that is completed only when the BusinessResult holds no
 * violations, and SQL errors are passed to SqlDataExceptionHandlerDocumentKindSettings.Analyze
 * together with that result.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Transactions;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Class service DAL du reglage <see cref="DocumentKindSettings"/>
    /// </summary>
    public class DocumentKindSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Synchro associée à la classe
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.DocumentKindSettings; } }

        /// <summary>
        /// Obtenir les paramètres globaux spécifiques au domaine client
        /// </summary>
        /// <param name="level">Indique le niveau(WS,tiers) dont le réglage à charger</param>
        /// <param name="thirdId">Identifiant du tiers</param>
        /// <param name="domainId">Identifiant de domaine</param>
        /// <param name="connect">connect</param>
        /// <param name="businessResult">Resultat</param>
        /// <returns>le réglage</returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // The result is created before any database work so the out parameter is assigned on
            // every path, including the SQL error path that returns null.
            businessResult = new BusinessResult();
            // Stays null when no row matches, so the caller gets null both for "nothing stored"
            // and for an SQL error; only the BusinessResult tells the two apart.
            DocumentKindSettings settings = null;
            // Declared outside the try so the finally block can release it.
            Connect connectLocal = null;

            try
            {
                // The base query is restricted to the domain; the ThirdId condition is appended
                // below.
                string query = @"  SELECT PV.DocumentKindSettings.Id
                                   , PV.DocumentKindSettings.ThirdId
                                   , PV.DocumentKindSettings.DocumentId
                                   , PV.DocumentKindSettings.DocumentKindId
                            FROM PV.DocumentKindSettings
                            WHERE PV.DocumentKindSettings.DomainId = @DomainId ";

                // The third-party row is used only when the level is Third and a thirdId is given.
                // For example, level Third with a null thirdId falls back to the generic row, and
                // any other level ignores thirdId entirely.
                if (level == PVContextLevel.Third && thirdId != null)
                {
                    query += " AND PV.DocumentKindSettings.ThirdId = @ThirdId";
                }
                else
                {
                    // Generic rows carry a NULL ThirdId, which has to be tested with IS NULL
                    // because "= NULL" matches nothing under SQL Server's default null handling.
                    query += " AND PV.DocumentKindSettings.ThirdId IS NULL;";
                }

                // DisposeConnectLocal in the finally block receives both this connection and the
                // caller's one.
                connectLocal = DalHelper.GetConnectLocal(connect);
                Guid guid;
                int documentKindId;
                using (var command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    // @ThirdId is added only under the same test that appended "= @ThirdId" above,
                    // so the query text and its parameters always agree.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                    if (level == PVContextLevel.Third && thirdId != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", (Guid)thirdId));
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        // The settings object and its dictionary are created at the first row, so
                        // with zero rows the method returns null rather than an empty dictionary.
                        while (reader.Read())
                        {
                            if (settings == null)
                            {
                                settings = new DocumentKindSettings();
                            }
                            if (settings.DefaultDocumentDictionary == null)
                            {
                                settings.DefaultDocumentDictionary = new Dictionary<int, Guid>();
                            }
                            guid = SqlQueryService.GetGuidFromDataReader(reader, "DocumentId");
                            documentKindId = SqlQueryService.GetIntFromDataReader(reader, "DocumentKindId");
                            // Entries are keyed by DocumentKindId. For example, rows (kind 1,
                            // document A) and (kind 4, document B) give {1: A, 4: B}.
                            // Dictionary.Add throws ArgumentException when two rows share a kind
                            // id, and only SqlException is caught here.
                            settings.DefaultDocumentDictionary.Add(documentKindId, guid);
                        }
                    }
                }
            }
            catch (SqlException exc)
            {
                // The SQL error is recorded in businessResult, and null is returned instead of
                // partly filled settings.
                var sqlDataExceptionHandler = new SqlDataExceptionHandlerDocumentKindSettings();
                sqlDataExceptionHandler.Analyze(exc, businessResult);
                return null;
            }
            finally
            {
                // Runs on every exit, including the early null return and exceptions that are not
                // caught.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return settings;
        }

        /// <summary>
        /// Met à jour les réglages dans la base
        /// </summary>
        /// <param name="level">Indique le niveau(WS,tiers) du réglage à sauvegarder</param>
        /// <param name="thirdId">Identifiant du tiers</param>
        /// <param name="domainId">Identifiant du domaine</param>
        /// <param name="settings">réglages à sauvegarder</param>
        /// <param name="businessResult">Resultat</param>
        /// <param name="connect">connect</param>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            // Assigned first so the out parameter is set even if a later step throws.
            businessResult = new BusinessResult();
            Connect connectLocal = null;
            string query;
            // This is a direct cast, so passing a SettingsBase of another type throws
            // InvalidCastException before any database work.
            var settingsDocumentKindSettings = (DocumentKindSettings)settings;
            // Stays 0 when the UPDATE throws, so a failed UPDATE also leads to an INSERT attempt;
            // the violation it recorded still keeps the scope from completing.
            int rowsAffected = 0;
            // Both statements below run in this scope. They are committed only if Complete is
            // called; otherwise they are rolled back when the scope is disposed.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // First step of the upsert: replace the document for this domain and kind at
                    // the chosen level.
                    query = @"  UPDATE PV.DocumentKindSettings
                                SET PV.DocumentKindSettings.DocumentId = @DocumentId
                                WHERE PV.DocumentKindSettings.DomainId = @DomainId 
                                    AND PV.DocumentKindSettings.DocumentKindId = @DocumentKindId ";
                    // This uses the same level test as LoadDataBaseSettings, so a save at a given
                    // level writes the row that a load at that level reads.
                    if (level == PVContextLevel.Third && thirdId != null)
                    {
                        query += " AND PV.DocumentKindSettings.ThirdId = @ThirdId";
                    }
                    else
                    {
                        query += " AND PV.DocumentKindSettings.ThirdId IS NULL;";
                    }
                    using (var command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        if (level == PVContextLevel.Third && thirdId != null)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", (Guid)thirdId));
                        }
                        // Kind and document come from the single-value DocumentKindId and
                        // DocumentId properties, not from the DefaultDocumentDictionary that the
                        // load fills.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DocumentKindId", settingsDocumentKindSettings.DocumentKindId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", settingsDocumentKindSettings.DocumentId));
                        try
                        {
                            // ExecuteNonQuery returns the number of rows updated, which is 0 when
                            // no row exists yet for this domain, kind and level.
                            rowsAffected = command.ExecuteNonQuery();
                        }
                        catch (SqlException exc)
                        {
                            var sqlDataExceptionHandler = new SqlDataExceptionHandlerDocumentKindSettings();
                            sqlDataExceptionHandler.Analyze(exc, businessResult);
                        }
                    }

                    // Second step of the upsert. When nothing was updated, a row is inserted; for
                    // example, the first save of kind 2 for third T creates a row with ThirdId T.
                    if (rowsAffected == 0)
                    {
                        query = @"  INSERT INTO PV.DocumentKindSettings
                                        (PV.DocumentKindSettings.Id
                                        , PV.DocumentKindSettings.DomainId
                                        , PV.DocumentKindSettings.ThirdId
                                        , PV.DocumentKindSettings.DocumentId
                                        , PV.DocumentKindSettings.DocumentKindId)
                                    VALUES (@Id
                                            , @DomainId
                                            , @ThirdId
                                            , @DocumentId
                                            , @DocumentKindId);";

                        using (var command = connectLocal.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            // The new row's key is taken from settings.SettingsId, so a reused id
                            // makes the INSERT fail with an SqlException.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));
                            // The ThirdId value follows the same test as the UPDATE's WHERE
                            // clause, so the inserted row is the one the UPDATE will match on the
                            // next save.
                            if (level == PVContextLevel.Third && thirdId != null)
                            {
                                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            }
                            else
                            {
                                // NULL stores a generic row.
                                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                            }
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DocumentKindId", settingsDocumentKindSettings.DocumentKindId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", settingsDocumentKindSettings.DocumentId));
                            try
                            {
                                rowsAffected = command.ExecuteNonQuery();
                            }
                            catch (SqlException exc)
                            {
                                var sqlDataExceptionHandler = new SqlDataExceptionHandlerDocumentKindSettings();
                                sqlDataExceptionHandler.Analyze(exc, businessResult);
                            }
                        }
                    }
                    // A violation from either statement leaves the scope incomplete, which rolls
                    // back the UPDATE or INSERT.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                    // The finally block releases the connection before the using statement
                    // disposes the scope.
                    return;
                }
                catch (SqlException exc)
                {
                    // Catches SqlExceptions raised outside the two inner try blocks. Complete is
                    // not called here, so nothing is committed.
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerDocumentKindSettings();
                    sqlDataExceptionHandler.Analyze(exc, businessResult);
                    return;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Supprimer les réglages DocumentKind en base de données en local
        /// </summary>
        /// <param name="thirdIds">identifiants des tiers</param>
        /// <param name="connect">connect</param>
        /// <param name="businessResult">Resultat</param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Unlike the other methods, Delete requires the caller's connection and uses it
            // directly, without DalHelper.GetConnectLocal.
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            // A null businessResult is replaced by a local instance. Violations recorded in it
            // reach only the completion check below and are never seen by the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The scope always uses TransactionScopeOption.Required instead of deriving the option
            // from connect.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                try
                {
                    // Removes the listed third parties' rows in the current domain. Generic rows
                    // have a NULL ThirdId, which IN never matches, so they are kept.
                    string query = @" DELETE PV.DocumentKindSettings 
                                                  WHERE PV.DocumentKindSettings.DomainId = @DomainId
                                                  AND PV.DocumentKindSettings.ThirdId IN (SELECT id FROM @thirdIds);";
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // The domain id comes from CreateDomainIdParameter rather than from an
                        // argument.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The ids are sent as a table-valued parameter and read with SELECT id, so
                        // an empty list deletes nothing.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        command.ExecuteNonQuery();
                    }

                    // Violations that were already in a caller-supplied businessResult also block
                    // the commit here.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException exc)
                {
                    // After an SQL error the scope is not completed, so the delete is rolled back
                    // and the error is recorded.
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerDocumentKindSettings();
                    sqlDataExceptionHandler.Analyze(exc, businessResult);
                }
            }
        }

        /// <summary>
        /// Recuperer un réglage dont le tiers peut faire evoluer le niveau(GenericTid ou ThirdTid)
        /// </summary>
        /// <param name="filterBase">utilisé pour la pagination et l'ordonancement</param>
        /// <param name="thirdId">Identifiant du tiers</param>
        /// <param name="connect">connect</param>
        /// <param name="businessResult">Resultat</param>
        /// <returns>collection des réglages</returns>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // A null filterBase is rejected before anything else runs.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            // Passes SyncSqlQueryService a flag saying whether this is a synchronization load.
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.Synchro);
            businessResult = new BusinessResult();
            SettingsBaseCollection settingsCollection = new SettingsBaseCollection();
            DocumentKindSettings settings = null;
            Connect connectLocal = null;
            // The domain comes from the current ServiceContext, not from an argument.
            int domainId = ServiceContext.Current.DomainId;
            // The sync action is read once and used below to choose which last-entity marker to
            // reset.
            SyncAction sync = SyncSqlQueryService.GetSyncAction();

            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                // The text carries @SELECT, @FROM and @WHERE markers and is handed to
                // CompleteQuery with the table name and key column before it runs. The WHERE
                // clause returns the third's rows together with the generic rows.
                string query = @"  @SELECT
                                PV.DocumentKindSettings.Id,
                                PV.DocumentKindSettings.ThirdId,
                                PV.DocumentKindSettings.DocumentId,
                                PV.DocumentKindSettings.DocumentKindId,
                                PV.DocumentKindSettings.ThirdId
                            @FROM
                                 PV.DocumentKindSettings
                            @WHERE
                                 PV.DocumentKindSettings.DomainId = @DomainId
                                 AND
                                 (PV.DocumentKindSettings.ThirdId = @ThirdId
                                 OR
                                 PV.DocumentKindSettings.ThirdId IS NULL) ; ";
                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    // A null or empty thirdId binds @ThirdId to NULL. "ThirdId = NULL" then
                    // matches nothing, so only generic rows are returned.
                    if (thirdId != null && thirdId != System.Guid.Empty)
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", (Guid)thirdId));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                    }

                    // For a sync load, sets LastAddedEntityId (Inserted) or LastUpdatedEntityId
                    // (Updated) of the current sync context to the string form of Guid.Empty;
                    // other actions leave both unchanged.
                    if (filterBase.FilterInfoLevels == FilterInfoLevels.Synchro)
                    {
                        if (sync == SyncAction.Inserted)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                        }
                        if (sync == SyncAction.Updated)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }
                    }
                    // Called after every parameter has been added and before ExecuteReader, so the
                    // command that runs is the completed one.
                    SqlQueryService.CompleteQuery(command, "PV.DocumentKindSettings", "Id");
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Creates one object per row, unlike LoadDataBaseSettings, which folds
                            // all rows into a single dictionary.
                            settings = new DocumentKindSettings();
                            settings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
                            settings.DocumentId = SqlQueryService.GetGuidFromDataReader(reader, "DocumentId");
                            settings.DocumentKindId = SqlQueryService.GetIntFromDataReader(reader, "DocumentKindId");
                            // The thirdId parameter is reused as a per-row variable. From the
                            // first row on, it no longer holds the caller's value.
                            thirdId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");
                            // Generic rows leave settings.ThirdId at its default.
                            // SaveAllClientLevelsSettings uses GuidHelper.IsNullOrEmpty on that
                            // property to choose between a generic row and a third-party row.
                            if (thirdId != null && thirdId != System.Guid.Empty)
                            {
                                settings.ThirdId = (Guid)thirdId;
                            }
                            settingsCollection.Add(settings);
                        }
                    }
                }
            }
            catch (SqlException exc)
            {
                // An SQL error returns null rather than the rows read so far.
                var sqlDataExceptionHandler = new SqlDataExceptionHandlerDocumentKindSettings();
                sqlDataExceptionHandler.Analyze(exc, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            // When no rows match, an empty collection is returned rather than null.
            return settingsCollection;
        }

        /// <summary>
        /// Sauvegarder les réglages dont le tiers peut faire évoluer le niveau
        /// </summary>
        /// <param name="settingsBases">réglages à sauvegarder</param>
        /// <param name="connect">connect</param>
        /// <param name="businessResult">Resultat</param>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // A null collection is rejected; null items inside it are skipped below.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
            businessResult = new BusinessResult();
            Connect connectLocal = null;
            // The sync action selects the statement: Updated runs UPDATEs, Inserted runs INSERTs,
            // and any other action writes nothing but still completes the scope.
            SyncAction sync = SyncSqlQueryService.GetSyncAction();

            // All items are written in this one scope, so a single failing item rolls back the
            // whole batch.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    if (sync == SyncAction.Updated)
                    {
                        // The foreach casts each item to DocumentKindSettings, so a non-null item
                        // of another type throws InvalidCastException, which is not caught.
                        foreach (DocumentKindSettings settings in settingsBases)
                        {
                            if (settings != null)
                            {
                                // The per-item try records an item's SqlException and moves on to
                                // the remaining items; the check at the end then blocks the
                                // commit.
                                try
                                {
                                    // Unlike SaveDataBaseSettings, this branch has no INSERT
                                    // fallback, so an item that matches no row changes nothing and
                                    // raises no violation.
                                    string query = @"  UPDATE PV.DocumentKindSettings
                                                SET PV.DocumentKindSettings.DocumentId = @DocumentId
                                                WHERE
                                                    PV.DocumentKindSettings.DomainId = @DomainId 
                                                    AND
                                                    PV.DocumentKindSettings.DocumentKindId = @DocumentKindId ";
                                    // The item's own ThirdId sets the level: null or empty means
                                    // the generic row.
                                    if (!Lanlavik.GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                    {
                                        query += " AND PV.DocumentKindSettings.ThirdId = @ThirdId ; ";
                                    }
                                    else
                                    {
                                        query += " AND PV.DocumentKindSettings.ThirdId IS NULL ; ";
                                    }
                                    using (var command = connectLocal.CreateSqlCommand(query))
                                    {
                                        command.Parameters.Clear();
                                        // The domain again comes from CreateDomainIdParameter, not
                                        // from the items.
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        if (!Lanlavik.GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                        {
                                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                        }
                                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DocumentKindId", settings.DocumentKindId));
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", settings.DocumentId));
                                        // Passes the class's SyncConcept and the fully built
                                        // command to UseContextInQuery just before it executes.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                        command.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException exc)
                                {
                                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerDocumentKindSettings();
                                    sqlDataExceptionHandler.Analyze(exc, businessResult);
                                }
                            }
                        }
                    }
                    else if (sync == SyncAction.Inserted)
                    {
                        foreach (DocumentKindSettings settings in settingsBases)
                        {
                            if (settings != null)
                            {
                                try
                                {
                                    // Each item's SettingsId becomes the row key, so an id that
                                    // already exists raises an SqlException that is recorded for
                                    // that item only.
                                    string query = @"  INSERT INTO PV.DocumentKindSettings
                                                        (PV.DocumentKindSettings.Id
                                                        , PV.DocumentKindSettings.DomainId
                                                        , PV.DocumentKindSettings.ThirdId
                                                        , PV.DocumentKindSettings.DocumentId
                                                        , PV.DocumentKindSettings.DocumentKindId)
                                                    VALUES (@Id
                                                            , @DomainId
                                                            , @ThirdId
                                                            , @DocumentId
                                                            , @DocumentKindId);";
                                    using (var command = connectLocal.CreateSqlCommand(query))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));
                                        if (!Lanlavik.GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                        {
                                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                        }
                                        else
                                        {
                                            // A null or empty ThirdId on the item stores a generic
                                            // row.
                                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                        }
                                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DocumentKindId", settings.DocumentKindId));
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", settings.DocumentId));
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                        command.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException exc)
                                {
                                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerDocumentKindSettings();
                                    sqlDataExceptionHandler.Analyze(exc, businessResult);
                                }
                            }
                        }
                    }

                    // Commits only if no item and no earlier step recorded a violation.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                    return;
                }
                catch (SqlException exc)
                {
                    // Catches SqlExceptions raised outside the per-item try blocks. The scope is
                    // left incomplete, so nothing is committed.
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerDocumentKindSettings();
                    sqlDataExceptionHandler.Analyze(exc, businessResult);
                    return;
                }
                finally
                {
                    // Releases the connection on every exit, before the scope is disposed.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }
    }
}
