/*
 * Reads and writes fertilizer filter settings: a header row in PV.FertilizerFilterSettings, keyed
 * by domain and an optional third id, plus its supply-kind ids stored as child rows in
 * PV.FertilizerFilterSettings_Supplykind. Each public method runs inside a TransactionScope and
 * completes it only when its BusinessResult holds no violations; most of them work on a local
 * connection from DalHelper and release it in a finally block. SQL errors are turned into business
 * violations by SqlDataExceptionHandler instead of being rethrown. Loading reads a left outer
 * join, one row per kind, and rebuilds objects by watching for a change of header Id. Saving
 * deletes every kind row of a header and reinserts the current list.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;


namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Data access for fertilizer filter settings, overriding the load, save and delete members of
    /// SettingsBaseDalService for single settings, client-level batches and deletion by third id.
    /// </summary>
    public class FertilizerFilterSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Tells SyncSqlQueryService which kind of entity a command touches when a header is
        /// inserted or an existing header is locked.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get => SyncConcept.FertilizerFilterSettings;
        }

        #region LoadDataBaseSettings

        /// <summary>
        /// Loads the settings of one domain and level and returns null when no header matches or
        /// when a SqlException occurs; in the second case the violations are in businessResult.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // Nothing in the try adds violations by itself, so the scope is completed on a normal
            // read; an exception leaves it uncompleted and it rolls back when disposed.
            using (TransactionScope tc = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // Stays null when the reader yields no row, and that null is what the method
                // returns.
                FertilizerFilterSettings fertilizerFilterSettings = null;

                Connect localConnect = null;
                try
                {
                    // On recrée une nouvelle connexion à la base de données métier
                    localConnect = DalHelper.GetConnectLocal(connect);

                    // Load des filtres résultants
                    String query = @"SELECT Id,
                                                             SupplyKindId
                                      			        FROM PV.FertilizerFilterSettings
                                                        LEFT OUTER JOIN PV.FertilizerFilterSettings_Supplykind 
                                                            ON (PV.FertilizerFilterSettings.id = PV.FertilizerFilterSettings_Supplykind.FertilizerFilterSettingsId AND 
                                                                PV.FertilizerFilterSettings.DomainId = @DomainId ) 
				                                        WHERE PV.FertilizerFilterSettings.DomainId = @DomainId";

                    // The ThirdId filter is used only when both conditions hold. Level Clients
                    // with a null thirdId, or any other level even with a thirdId, reads the
                    // default row whose ThirdId IS NULL.
                    if (level == PVContextLevel.Clients && thirdId.HasValue)
                    {
                        query += " AND PV.FertilizerFilterSettings.ThirdId = @ThirdId";
                    }
                    else
                    {
                        query += " AND PV.FertilizerFilterSettings.ThirdId IS NULL;";
                    }

                    using (SqlCommand command = localConnect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // Uses the same condition as the query text, so @ThirdId is added only
                        // when the text refers to it.
                        if (level == PVContextLevel.Clients && thirdId.HasValue)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        }

                        // Exécution de la requête et lecture du résultat
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Starts as Guid.Empty, so the first row with a non-empty Id opens a
                            // new settings object.
                            Guid lastFertilizerFilterSettingsId = Guid.Empty;

                            while (reader.Read())
                            {
                                Guid fertilizerFilterSettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");

                                // The join repeats the header Id once per kind. A header with
                                // kinds 3 and 7 gives rows (Id, 3) and (Id, 7): the object is
                                // created on the first row, and both kinds are added to it.
                                if (fertilizerFilterSettingsId != lastFertilizerFilterSettingsId)
                                {
                                    fertilizerFilterSettings = new FertilizerFilterSettings();
                                    fertilizerFilterSettings.SettingsId = fertilizerFilterSettingsId;
                                    lastFertilizerFilterSettingsId = fertilizerFilterSettings.SettingsId;
                                    fertilizerFilterSettings.FertilizerKinds = new List<Int32>();
                                }

                                // A header without kinds still comes back as one outer-join row
                                // whose SupplyKindId is null, so it is returned with an empty
                                // FertilizerKinds list rather than a null one.
                                Int32? fertilizerKindId = SqlQueryService.GetNullableIntFromDataReader(reader, "SupplyKindId");
                                if (fertilizerKindId.HasValue && fertilizerFilterSettings != null)
                                {
                                    fertilizerFilterSettings.FertilizerKinds.Add(fertilizerKindId.Value);
                                }
                            }
                        }
                    }

                    // Completion commits the read scope; any recorded violation leaves it
                    // uncompleted.
                    if (!businessResult.HasViolations())
                    {
                        tc.Complete();
                    }

                }
                catch (SqlException sex)
                {
                    // The SQL error is recorded in businessResult and null is returned; the
                    // finally block still releases the local connection.
                    var exceptionHandler = new SqlDataExceptionHandler<FertilizerFilterSettings>();
                    exceptionHandler.Analyze(sex, businessResult);
                    return null;
                }
                finally
                {
                    // Receives both the local and the caller's connection, pairing with the
                    // GetConnectLocal call at the start of the try.
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }

                return fertilizerFilterSettings;
            }
        }

        #endregion LoadDataBaseSettings

        #region SaveDataBaseSettings

        /// <summary>
        /// Upserts one settings object. It looks up the header for the domain and third id, inserts
        /// it if absent or locks it through the sync context if present, then rewrites its kind
        /// rows. settings must be a FertilizerFilterSettings, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            FertilizerFilterSettings fertilizerFilterSettings = (FertilizerFilterSettings)settings;
            Connect localConnect = null;

            using (TransactionScope tc = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);
                    // Holds the Id of a header already stored for this domain and third id. When
                    // set, it takes precedence over settings.SettingsId for the child rows.
                    Guid? exitingSettingsId = null;
                    String query;

                    // On recherche si un FertilizerFilterSettings existe déja
                    String queryTestExist = @"SELECT PV.FertilizerFilterSettings.Id
                                                        FROM PV.FertilizerFilterSettings
                                                        WHERE DomainId = @DomainId ";

                    // Unlike the load, only thirdId decides here and level is not consulted: a
                    // supplied thirdId always targets that third's row.
                    if (!thirdId.HasValue)
                    {
                        queryTestExist += " AND ThirdId IS NULL;";
                    }
                    else
                    {
                        queryTestExist += " AND ThirdId = @ThirdId;";
                    }

                    using (SqlCommand command = localConnect.CreateSqlCommand(queryTestExist))
                    {
                        command.Parameters.Clear();
                        // @ThirdId is added in both cases; when thirdId is null the text uses IS
                        // NULL and does not refer to the parameter.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        try
                        {
                            // Exécution de la requête et lecture du résultat
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                // If several headers match, the loop keeps the Id of the last row
                                // read.
                                while (reader.Read())
                                {
                                    exitingSettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                }
                            }
                        }
                        catch (SqlException sex)
                        {
                            // A failed lookup records a violation but does not stop the method.
                            // exitingSettingsId stays null, so the insert branch runs, and the
                            // recorded violation later keeps the scope from completing.
                            var exceptionHandler = new SqlDataExceptionHandler<FertilizerFilterSettings>();
                            exceptionHandler.Analyze(sex, businessResult);
                        }
                    }

                    // No stored header, so one is created with the caller's SettingsId; the kind
                    // rows below then use that same id.
                    if (exitingSettingsId == null)
                    {
                        query = @"INSERT INTO PV.FertilizerFilterSettings(Id, ThirdId, DomainId)
                                        			VALUES(@Id, @ThirdId, @DomainId);";

                        using (SqlCommand command = localConnect.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", fertilizerFilterSettings.SettingsId));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                            try
                            {
                                // Ties the insert to the sync concept before it runs.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException sex)
                            {
                                var exceptionHandler = new SqlDataExceptionHandler<FertilizerFilterSettings>();
                                // A failed header insert is recorded and the method goes on to the
                                // kind rows; the violation still blocks the commit, so those rows
                                // are rolled back.
                                exceptionHandler.Analyze(sex, businessResult);
                            }
                        }
                    }
                    else
                    {
                        // When a header already exists it is locked through the sync context,
                        // keyed by the id found by the lookup.
                        SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.FertilizerFilterSettings", new List<TableKeyColumn> { new TableKeyColumn { Name = "Id", Value = exitingSettingsId.Value.ToString() } }, localConnect, businessResult);
                    }


                    // Suppression des anciennes associations
                    queryTestExist = @"DELETE FROM PV.FertilizerFilterSettings_Supplykind
                                                WHERE FertilizerFilterSettingsId = @SettingsId;";
                    // Deleting every kind row before inserting makes the stored list match
                    // FertilizerKinds exactly, removals included.
                    using (SqlCommand command = localConnect.CreateSqlCommand(queryTestExist))
                    {
                        command.Parameters.Clear();
                        // For example, with a stored header Id A and an incoming SettingsId B,
                        // both the delete and the inserts use A, so the kinds attach to the row
                        // that already exists.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", exitingSettingsId ?? fertilizerFilterSettings.SettingsId));
                        command.ExecuteNonQuery();
                    }

                    // A null list and an empty list both leave the header with no kinds, because
                    // the delete above has already run.
                    if (fertilizerFilterSettings.FertilizerKinds != null)
                    {
                        if (fertilizerFilterSettings.FertilizerKinds.Count > 0)
                        {
                            query = @"INSERT INTO PV.FertilizerFilterSettings_Supplykind(FertilizerFilterSettingsId, SupplyKindId, DomainId)
                                                VALUES  (@SettingsId, @SupplyKindId, @DomainId);";

                            // One command is reused for every kind, with its parameters cleared
                            // and rebuilt on each pass.
                            using (SqlCommand command = localConnect.CreateSqlCommand(query))
                            {
                                foreach (int SupplyKindId in fertilizerFilterSettings.FertilizerKinds)
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", exitingSettingsId ?? fertilizerFilterSettings.SettingsId));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", SupplyKindId));
                                    // The kind rows take the domainId argument, as the header row does.
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    // Violations from the lookup or the header insert prevent the commit, so the
                    // kind rows deleted and inserted after them are rolled back as well.
                    if (!businessResult.HasViolations())
                    {
                        tc.Complete();
                    }

                }
                catch (SqlException sex)
                {
                    // Catches errors from the delete and the kind inserts, which have no handler
                    // of their own; the violation leaves the scope uncompleted.
                    var exceptionHandler = new SqlDataExceptionHandler<FertilizerFilterSettings>();
                    exceptionHandler.Analyze(sex, businessResult);
                }
                finally
                {
                    // Runs on success and on error, so the local connection is released either
                    // way.
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }

            }
        }

        #endregion SaveDataBaseSettings

        #region Delete

        /// <summary>
        /// Removes the settings of the given third ids in the current domain, child rows first. It
        /// works on connect itself and not on a local connection. Its RequiresNew scope starts a
        /// transaction of its own, separate from any ambient one. Null arguments are rejected
        /// before any SQL runs.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(connect, "connect");

            using (TransactionScope tc = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                string query;
                string queryChildren;

                try
                {
                    query = @" DELETE PV.FertilizerFilterSettings 
                                  WHERE PV.FertilizerFilterSettings.DomainId = @DomainId
                                  AND PV.FertilizerFilterSettings.ThirdId IN (Select id FROM @thirdIds);";

                    // Selects headers with the same filter as the header delete, so it must run
                    // first; once the headers are gone this subquery would match nothing and the
                    // kind rows would stay behind.
                    queryChildren = @"DELETE FROM PV.FertilizerFilterSettings_Supplykind
                                            WHERE FertilizerFilterSettingsId IN (SELECT Id
                                                    FROM PV.FertilizerFilterSettings 
                                                    WHERE PV.FertilizerFilterSettings.DomainId = @DomainId
                                                    AND PV.FertilizerFilterSettings.ThirdId IN (Select id FROM @thirdIds)
                                                );";

                    using (var chidlrenCommand = connect.CreateSqlCommand(queryChildren))
                    {
                        chidlrenCommand.Parameters.Clear();
                        // The domain comes from CreateDomainIdParameter, not from an argument, and
                        // @thirdIds is a table parameter read with Select id, so all ids go in a
                        // single command.
                        chidlrenCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        chidlrenCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        chidlrenCommand.ExecuteNonQuery();
                    }

                    using (var command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // The parameters match those of the child command, so both deletes target
                        // the same set of headers.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        command.ExecuteNonQuery();
                    }

                    // Both deletes commit together only when no violation was recorded; otherwise
                    // the new transaction rolls back.
                    if (!businessResult.HasViolations())
                    {
                        tc.Complete();
                    }
                }
                catch (SqlException sex)
                {
                    var exceptionHandler = new SqlDataExceptionHandler<SeedFilterSettings>();
                    exceptionHandler.Analyze(sex, businessResult);
                }
            }
        }
        #endregion Delete

        #region LoadAllClientLevelsSettings

        /// <summary>
        /// Loads, for the current domain, the default row and the row of one third into a
        /// collection with one entry per header. filterBase is required, and whether all levels are
        /// requested is passed to CheckSyncNullParameter.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.GetInfoFromAllLevels);

            businessResult = new BusinessResult();
            SettingsBaseCollection settingBases = new SettingsBaseCollection();
            // Read once before the query; it decides which sync-context entity id is reset when
            // all levels are requested.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();


            using (TransactionScope tc = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                FertilizerFilterSettings fertilizerFilterSettings = null;
                Connect localConnect = null;

                try
                {
                    // On recrée une nouvelle connexion à la base de données métier
                    localConnect = DalHelper.GetConnectLocal(connect);

                    // The domain comes from the current service context, since this override takes
                    // no domain argument.
                    int domainId = ServiceContext.Current.DomainId;

                    // Load des comptes
                    string query = @"@SELECT
                                                            PV.FertilizerFilterSettings.Id,
                                                            PV.FertilizerFilterSettings_Supplykind.SupplyKindId,
                                                            PV.FertilizerFilterSettings.ThirdId
                                      			        @FROM
                                                            PV.FertilizerFilterSettings
                                                            LEFT OUTER JOIN PV.FertilizerFilterSettings_Supplykind ON (PV.FertilizerFilterSettings.id = PV.FertilizerFilterSettings_Supplykind.FertilizerFilterSettingsId AND PV.FertilizerFilterSettings.DomainId = PV.FertilizerFilterSettings_Supplykind.DomainId )
				                                        @WHERE
                                                            PV.FertilizerFilterSettings.DomainId = @DomainId
                                                            AND
                                                            (PV.FertilizerFilterSettings.ThirdId = @ThirdId
                                                            OR
                                                            PV.FertilizerFilterSettings.ThirdId IS NULL) ; ";

                    using (var command = localConnect.CreateSqlCommand(query))
                    {

                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // A null or Guid.Empty thirdId binds @ThirdId as NULL. Under the usual SQL
                        // null comparison, ThirdId = NULL matches nothing, so only the default row
                        // is returned.
                        if (thirdId != null && thirdId != Guid.Empty)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId ?? thirdId.Value));
                        }
                        else
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));

                        }

                        // When all levels are requested, the last added or updated entity id of
                        // the current sync context is set to the string form of Guid.Empty,
                        // depending on the sync action, before the read.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.GetInfoFromAllLevels)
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

                        // The query text carries @SELECT, @FROM and @WHERE markers and is handed
                        // to CompleteQuery, together with the table name and its Id key column,
                        // before execution.
                        SqlQueryService.CompleteQuery(command, "PV.FertilizerFilterSettings", "Id");

                        // Exécution de la requête et lecture du résultat
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            Guid lastFertilizerFilterSettingsId = Guid.Empty;

                            while (reader.Read())
                            {
                                // The Id is read through SyncSqlQueryService.GetEntityId rather
                                // than straight from the reader.
                                Guid fertilizerFilterSettingId = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");

                                // Same grouping as the single load: a new object starts whenever
                                // the Id differs from the previous row's Id.
                                if (fertilizerFilterSettingId != lastFertilizerFilterSettingsId)
                                {
                                    fertilizerFilterSettings = new FertilizerFilterSettings();
                                    fertilizerFilterSettings.SettingsId = fertilizerFilterSettingId;
                                    lastFertilizerFilterSettingsId = fertilizerFilterSettings.SettingsId;
                                    fertilizerFilterSettings.FertilizerKinds = new List<Int32>();
                                }

                                Int32? fertilizerKindId = SqlQueryService.GetNullableIntFromDataReader(reader, "SupplyKindId");
                                // An outer-join row with no kind leaves the list empty.
                                if (fertilizerKindId != null)
                                {
                                    fertilizerFilterSettings.FertilizerKinds.Add(fertilizerKindId.Value);
                                }

                                // The thirdId argument is overwritten with each row's ThirdId. It
                                // is copied only when non-null and non-empty, so the default row
                                // keeps the ThirdId that the new object starts with.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");
                                if (thirdId != null && thirdId != Guid.Empty)
                                {
                                    fertilizerFilterSettings.ThirdId = thirdId.Value;
                                }

                                // A header spans one row per kind, so the Find on SettingsId and
                                // ThirdId adds it only on its first row. For example, a default
                                // header with kinds 1 and 2 plus a third's header with kind 5 give
                                // three rows and two entries.
                                if (settingBases.Find(item => item.SettingsId == fertilizerFilterSettings.SettingsId && (item as FertilizerFilterSettings).ThirdId == fertilizerFilterSettings.ThirdId) == null)
                                {
                                    settingBases.Add(fertilizerFilterSettings);
                                }
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        tc.Complete();
                    }

                }
                catch (SqlException sex)
                {
                    var exceptionHandler = new SqlDataExceptionHandler<FertilizerFilterSettings>();
                    exceptionHandler.Analyze(sex, businessResult);
                    // On a SQL error the method returns null instead of a partial collection.
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }

                return settingBases;
            }
        }

        #endregion LoadAllClientLevelsSettings

        #region SaveAllClientLevelsSettings

        /// <summary>
        /// Saves a batch of settings. For each non-null entry, it inserts the header only when the
        /// sync action is Add, then always replaces that entry's kind rows. There is no existence
        /// lookup here, unlike SaveDataBaseSettings.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

            businessResult = new BusinessResult();
            string query;
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            using (TransactionScope tc = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect localConnect = null;

                try
                {
                    // On recrée une nouvelle connexion à la base de données métier
                    localConnect = DalHelper.GetConnectLocal(connect);

                    // The foreach casts each element to FertilizerFilterSettings, so an element of
                    // another settings type throws InvalidCastException.
                    foreach (FertilizerFilterSettings settings in settingsBases)
                    {
                        if (settings != null)
                        {
                            // Partie 1: Insert des fertilizer filter settings
                            if (syncAction != SyncAction.Update)
                            {
                                // Together with the outer test, only Add inserts a header. Update
                                // and any other action go straight to replacing kinds and rely on
                                // the header already being stored.
                                if (syncAction == SyncAction.Add)
                                {
                                    try
                                    {
                                        query = @"INSERT INTO PV.FertilizerFilterSettings(
                                                                            Id,
                                                                            ThirdId,
                                                                            DomainId)
                                        			                  VALUES(
                                                                            @Id,
                                                                            @ThirdId,
                                                                            @DomainId);";

                                        using (SqlCommand command = localConnect.CreateSqlCommand(query))
                                        {
                                            command.Parameters.Clear();
                                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));


                                            // Guid.Empty marks the default row and is stored as
                                            // NULL, which is what the ThirdId IS NULL filters in
                                            // the load methods look for.
                                            if (settings.ThirdId == Guid.Empty)
                                            {
                                                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                            }
                                            else
                                            {
                                                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                            }

                                            // Ties the header insert to the sync concept, as the
                                            // single save does.
                                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                            command.ExecuteNonQuery();
                                        }


                                    }
                                    catch (SqlException sex)
                                    {
                                        var exceptionHandler = new SqlDataExceptionHandler<FertilizerFilterSettings>();
                                        // A failed header insert is recorded and the loop goes on
                                        // to the kinds of the same entry; the violation later
                                        // blocks the commit for the whole batch.
                                        exceptionHandler.Analyze(sex, businessResult);
                                    }
                                }
                            }

                            // Suppression des anciennes associations
                            query = @"DELETE FROM PV.FertilizerFilterSettings_Supplykind
                                                      WHERE FertilizerFilterSettingsId = @SettingsId;";
                            // Removes this entry's existing kinds by its own SettingsId before the
                            // current list is written.
                            using (var command = localConnect.CreateSqlCommand(query))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", settings.SettingsId));
                                command.ExecuteNonQuery();
                            }

                            // Partie 2: Insert des types de fertilisants
                            if (settings.FertilizerKinds != null)
                            {
                                // A null or empty list leaves the entry with no kinds after the
                                // delete above.
                                if (settings.FertilizerKinds.Count > 0)
                                {
                                    query = @"INSERT INTO PV.FertilizerFilterSettings_Supplykind(
                                                            FertilizerFilterSettingsId,
                                                            SupplyKindId,
                                                            DomainId)
                                                        VALUES(
                                                            @SettingsId,
                                                            @SupplyKindId,
                                                            @DomainId);";

                                    using (SqlCommand command = localConnect.CreateSqlCommand(query))
                                    {
                                        foreach (int SupplyKindId in settings.FertilizerKinds)
                                        {
                                            command.Parameters.Clear();
                                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", settings.SettingsId));
                                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", SupplyKindId));
                                            // In this batch path, the domain of the kind rows
                                            // comes from CreateDomainIdParameter, as the header's
                                            // does.
                                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                            command.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // One scope covers the whole batch, so a violation on any entry leaves the
                    // changes of every entry uncommitted.
                    if (!businessResult.HasViolations())
                    {
                        tc.Complete();
                    }
                }

                catch (SqlException sex)
                {
                    // Catches errors from the deletes and kind inserts, which have no handler of
                    // their own, and leaves the scope uncompleted.
                    var exceptionHandler = new SqlDataExceptionHandler<FertilizerFilterSettings>();
                    exceptionHandler.Analyze(sex, businessResult);
                }
                finally
                {
                    // Releases the local connection whether or not the batch succeeded.
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }

        #endregion SaveAllClientLevelsSettings
    }
}
