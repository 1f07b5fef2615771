/*
 * Reads, writes and deletes seed filter settings in two tables: one settings row per domain and
 * optional third (a null third is the domain-wide row), and link rows that list the botanical
 * species ids for that settings row. Each public method runs inside a transaction scope built from
 * the caller's connection and reports SQL errors through a BusinessResult rather than throwing.
 * The scope is completed only when that result has no violations, so a recorded error rolls back
 * the whole operation. Saves always clear the link rows of the settings row and insert them again
 * from the in-memory list. The bulk load and bulk save take part in record synchronisation through
 * SyncSqlQueryService.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using System.Transactions;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Settings data access for seed filters, plugged into the shared settings service through the
    /// SettingsBaseDalService overrides below.
    /// </summary>
    public class SeedFilterSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Sync concept tag used when insert commands are given the sync context and when an
        /// existing settings row is locked, so sync tracking links these rows to the seed filter
        /// concept.
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.SeedFilter; } }

        #region SettingsBaseDalService implementation

        /// <summary>
        /// Loads the settings for one domain at either the third level or the domain-wide level. It
        /// returns null when no settings row matches, and also returns null after an SQL error,
        /// which is then described in businessResult.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            SeedFilterSettings settings = null;
            Connect localConnect = null;
            string query;
            Guid guid;
            Guid oldGuid = Guid.Empty;
            int? botanicalSpeciesId;
            // The scope option comes from the caller's connection, so the read can join a
            // transaction the caller already has open.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);

                    // The LEFT OUTER JOIN keeps a settings row that has no species, giving one row
                    // with a null BotanicalSpeciesId; a row with N species gives N rows that
                    // repeat the same Id.
                    query = @"SELECT Id,
                                                    BotanicalSpeciesId
                                                    FROM PV.SeedFilterSettings
                                                    LEFT OUTER JOIN PV.SeedFilterSettings_BotanicalSpecies ON (PV.SeedFilterSettings.Id = PV.SeedFilterSettings_BotanicalSpecies.SeedFilterSettingsId AND PV.SeedFilterSettings_BotanicalSpecies.DomainId = @DomainId)
				                                    WHERE PV.SeedFilterSettings.DomainId = @DomainId ";

                    // The third filter is used only when the level is Third and an id is supplied;
                    // any other combination reads the domain-wide row whose ThirdId is null.
                    if (level == PVContextLevel.Third && thirdId.HasValue)
                    {
                        query += " AND PV.SeedFilterSettings.ThirdId = @ThirdId";
                    }
                    else
                    {
                        // The @ThirdId parameter is still added below even when this branch does
                        // not use it.
                        query += " AND PV.SeedFilterSettings.ThirdId IS NULL;";
                    }

                    using (SqlCommand cmd = localConnect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // A null thirdId is passed as a nullable parameter, so the same parameter
                        // list works for both query variants.
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));

                        using (SqlDataReader dataReader = cmd.ExecuteReader())
                        {
                            // Rows are folded into one object per settings Id: for rows (A,3) and
                            // (A,7), the first row creates settings A and both rows add a species,
                            // giving [3,7]. This depends on rows with the same Id being
                            // consecutive.
                            while (dataReader.Read())
                            {
                                guid = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                // oldGuid starts at Guid.Empty, so the first row always creates
                                // the settings object.
                                if (guid != oldGuid)
                                {
                                    settings = new SeedFilterSettings();
                                    settings.SettingsId = guid;

                                    oldGuid = settings.SettingsId;
                                    settings.BotanicalSpeciesIds = new List<int>();
                                }
                                // A null species comes only from the outer join on a settings row
                                // with no species; skipping it leaves an empty list instead of a
                                // list holding a bogus id.
                                botanicalSpeciesId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "BotanicalSpeciesId");
                                if (botanicalSpeciesId.HasValue)
                                {
                                    settings.BotanicalSpeciesIds.Add(botanicalSpeciesId.Value);
                                }
                            }
                        }
                    }

                    // businessResult is new in this method and nothing above adds violations to
                    // it, so a read that succeeds always completes the scope.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException sqlEx)
                {
                    // The handler turns the SQL error into violations on businessResult, and null
                    // is returned so the caller can tell an error apart from an empty result only
                    // by checking that result.
                    new SqlDataExceptionHandler<SeedFilterSettings>().Analyze(sqlEx, businessResult);
                    return null;
                }
                finally
                {
                    // The helper is given both connections so it can tell a connection opened here
                    // from one the caller owns.
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            // Stays null when the reader returned no rows, that is, when no settings exist for
            // this domain and level.
            return settings;
        }

        /// <summary>
        /// Upserts the settings row for the domain and optional third, then replaces its species
        /// list. Unlike the load, the level argument is not used: only whether thirdId has a value
        /// decides between the third row and the domain-wide row.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // The cast fails with an exception if a different SettingsBase subtype is passed in.
            SeedFilterSettings seedFilterSettings = (SeedFilterSettings)settings;
            Connect localConnect = null;
            string query;
            // Stays null when no settings row exists yet, and that choice sends the method down
            // the insert branch.
            Guid? guidExist = null;

            // The connection is obtained before the try block, so a failure while getting it is
            // not routed to the SQL handler or to the finally disposal.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                localConnect = DalHelper.GetConnectLocal(connect);
                try
                {
                    #region Insert SeedFilterSettings
                    // Looks up the id of an existing settings row so that saving again updates
                    // that row rather than adding a second one for the same domain and third.
                    query = @"SELECT PV.SeedFilterSettings.Id
                                                FROM PV.SeedFilterSettings 
                                                WHERE DomainId = @DomainId ";
                    if (!thirdId.HasValue)
                    {
                        query += " AND ThirdId IS NULL;";
                    }
                    else
                    {
                        query += " AND ThirdId = @ThirdId;";
                    }

                    using (SqlCommand cmd = localConnect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        try
                        {
                            using (SqlDataReader dataReader = cmd.ExecuteReader())
                            {
                                // If several rows matched, the id of the last one read is kept.
                                while (dataReader.Read())
                                {
                                    guidExist = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                }
                            }
                        }
                        catch (SqlException sqlEx)
                        {
                            // An error here is recorded and execution goes on; guidExist stays
                            // null, so an insert is tried next, and the recorded violation later
                            // stops the scope from being completed.
                            new SqlDataExceptionHandler<SeedFilterSettings>().Analyze(sqlEx, businessResult);
                        }
                    }

                    // With no existing row, the caller's SettingsId becomes the key of the new
                    // row; with an existing row, that key is kept and the caller's id is replaced
                    // below.
                    if (!guidExist.HasValue)
                    {
                        query = @"INSERT INTO PV.SeedFilterSettings(Id, ThirdId, DomainId)
                                        			VALUES(@Id, @ThirdId, @DomainId);";

                        using (SqlCommand cmd2 = localConnect.CreateSqlCommand(query))
                        {
                            cmd2.Parameters.Clear();
                            cmd2.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));
                            cmd2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            cmd2.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                            try
                            {
                                // The insert is given the sync context for the seed filter concept
                                // before it runs.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd2);
                                cmd2.ExecuteNonQuery();
                            }
                            catch (SqlException sqlEx)
                            {
                                new SqlDataExceptionHandler<SeedFilterSettings>().Analyze(sqlEx, businessResult);
                            }
                        }
                    }
                    else
                    {
                        // An existing row is locked through the sync context instead of being
                        // inserted; any problem is reported through businessResult.
                        SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.SeedFilterSettings", new List<TableKeyColumn> {
                            new TableKeyColumn {Name = "Id", Value = guidExist.Value.ToString() }
                        }, localConnect, businessResult);

                        // The object passed in is updated to the stored id, so the link rows below
                        // attach to the existing row and the caller sees the real key.
                        settings.SettingsId = guidExist.Value;
                    }
                    #endregion

                    #region Delete SeedFilterSettings_BotanicalSpecies
                    // All species links of the row are removed before the new list is written, so
                    // the stored list ends up equal to the in-memory list and no earlier entry is
                    // kept.
                    query = @"DELETE FROM PV.SeedFilterSettings_BotanicalSpecies
                                            WHERE SeedFilterSettingsId = @SettingsId
                                            AND PV.SeedFilterSettings_BotanicalSpecies.DomainId = @DomainId;";

                    using (SqlCommand cmd = localConnect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", settings.SettingsId));
                        cmd.ExecuteNonQuery();
                    }
                    #endregion

                    #region Insert SeedFilterSettings_BotanicalSpecies
                    // A null or empty list leaves the settings row with no species after the
                    // delete above.
                    if (seedFilterSettings.BotanicalSpeciesIds != null && seedFilterSettings.BotanicalSpeciesIds.Count > 0)
                    {
                        query = @"INSERT INTO PV.SeedFilterSettings_BotanicalSpecies(BotanicalSpeciesId, SeedFilterSettingsId, DomainId)
                                                VALUES (@BotanicalSpeciesId, @SettingsId, @DomainId);";

                        using (SqlCommand cmd = localConnect.CreateSqlCommand(query))
                        {
                            foreach (int botanicalSpeciesId in seedFilterSettings.BotanicalSpeciesIds)
                            {
                                // One command is reused for each species, with its parameters
                                // rebuilt on each pass. A duplicate id in the list is inserted
                                // twice, and whatever the table does with that shows up as an
                                // SqlException handled below.
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", botanicalSpeciesId));
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", settings.SettingsId));
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    #endregion

                    // Any violation recorded above, including one from the inner catch blocks,
                    // leaves the scope incomplete, so the insert and the link changes are rolled
                    // back together.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException sqlEx)
                {
                    // Errors from the delete or the link inserts reach this handler, which has no
                    // inner catch of its own.
                    new SqlDataExceptionHandler<SeedFilterSettings>().Analyze(sqlEx, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }

        /// <summary>
        /// Removes the settings and species links of the listed thirds in the context domain. The
        /// caller supplies businessResult, and this method adds to it.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Null arguments are rejected before any transaction is opened.
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(connect, "connect");

            string query;
            #region  Delete SeedFilterSettings_BotanicalSpecies

            // RequiresNew runs these deletes in a transaction of their own, apart from any
            // transaction the caller already has. The caller's connection is used as it is.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    // Link rows are deleted first, through a subquery on the settings rows that
                    // are about to go, so no link row is left pointing at a removed settings row.
                    query = @"DELETE FROM PV.SeedFilterSettings_BotanicalSpecies
                                            WHERE PV.SeedFilterSettings_BotanicalSpecies.DomainId = @DomainId 
                                            AND PV.SeedFilterSettings_BotanicalSpecies.SeedFilterSettingsId IN (SELECT Id
                                                    FROM PV.SeedFilterSettings 
                                                    WHERE PV.SeedFilterSettings.DomainId = @DomainId
                                                    AND PV.SeedFilterSettings.ThirdId IN (Select id FROM @thirdIds)
                                                );";
                    using (SqlCommand delSettingsBotanicalSpeciesCommand = connect.CreateSqlCommand(query))
                    {
                        delSettingsBotanicalSpeciesCommand.Parameters.Clear();
                        delSettingsBotanicalSpeciesCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The third ids are sent as one table-valued parameter that both
                        // statements read through SELECT id FROM @thirdIds. An empty list matches
                        // nothing, and the domain-wide row (null ThirdId) is never deleted here.
                        delSettingsBotanicalSpeciesCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        delSettingsBotanicalSpeciesCommand.ExecuteNonQuery();
                    }
                    #endregion

                    #region  Delete SeedFilterSettings

                    // Deletes the settings rows themselves, using the same domain and third filter
                    // as the subquery above.
                    query = @" DELETE PV.SeedFilterSettings 
                                  WHERE PV.SeedFilterSettings.DomainId = @DomainId
                                  AND PV.SeedFilterSettings.ThirdId IN (Select id FROM @thirdIds);";
                    using (SqlCommand delSettingsCommand = connect.CreateSqlCommand(query))
                    {
                        delSettingsCommand.Parameters.Clear();
                        delSettingsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        delSettingsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        delSettingsCommand.ExecuteNonQuery();
                    }
                    #endregion
                    // The scope completes only when businessResult has no violations, and that
                    // includes any the caller put there before the call.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException sqlEx)
                {
                    new SqlDataExceptionHandler<SeedFilterSettings>().Analyze(sqlEx, businessResult);
                }
            }
        }

        /// <summary>
        /// Loads the domain-wide settings row together with the given third's row, as separate
        /// objects, for synchronisation. The domain comes from the service context, not from an
        /// argument.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            // The check receives a flag that is true when the filter asks for no information
            // levels, and this happens before any SQL work is done.
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.None);

            businessResult = new BusinessResult();
            SettingsBaseCollection settingsBases = new SettingsBaseCollection();

            SeedFilterSettings seedFilterSettings = null;
            Connect localConnect = null;
            string query;
            Guid guid;
            Guid oldGuid = Guid.Empty;
            int? botanicalSpeciesId;
            int domainId = ServiceContext.Current.DomainId;
            // The sync action is read once here and decides below whether the last added or last
            // updated entity id is reset.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);

                    // The @SELECT, @FROM and @WHERE markers stay in the text; the command goes
                    // through CompleteQuery, together with the table and key column, before it
                    // runs.
                    query = @"@SELECT
                                                    PV.SeedFilterSettings.Id,
                                                    PV.SeedFilterSettings_BotanicalSpecies.BotanicalSpeciesId,
                                                    PV.SeedFilterSettings.ThirdId
                                                @FROM
                                                    PV.SeedFilterSettings
                                                    LEFT OUTER JOIN PV.SeedFilterSettings_BotanicalSpecies ON (PV.SeedFilterSettings.Id = PV.SeedFilterSettings_BotanicalSpecies.SeedFilterSettingsId AND PV.SeedFilterSettings_BotanicalSpecies.DomainId = PV.SeedFilterSettings.DomainId)
				                                @WHERE
                                                    PV.SeedFilterSettings.DomainId = @DomainId
                                                    AND
                                                    (PV.SeedFilterSettings.ThirdId = @ThirdId
                                                    OR
                                                    PV.SeedFilterSettings.ThirdId IS NULL) ; ";

                    using (SqlCommand cmd = localConnect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // A null or empty third id is sent as SQL NULL. Under default null
                        // comparison, ThirdId = NULL matches no row, so only the domain-wide row
                        // is returned.
                        if (thirdId.HasValue && thirdId != Guid.Empty)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        else
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                        }

                        // When no information levels are requested, an Add action sets
                        // LastAddedEntityId to the empty Guid string and a Modify action sets
                        // LastUpdatedEntityId to it. Other actions change neither.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.None)
                        {
                            if (syncAction == SyncAction.Add)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            }
                            if (syncAction == SyncAction.Modify)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                            }
                        }
                        // This runs after the parameters are set, so whatever it adds to the
                        // command sits alongside @DomainId and @ThirdId.
                        SqlQueryService.CompleteQuery(cmd, "PV.SeedFilterSettings", "Id");

                        using (SqlDataReader dataReader = cmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // The Id is read through the sync service, not through the plain
                                // reader helper used for the other columns.
                                guid = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id");
                                if (guid != oldGuid)
                                {
                                    seedFilterSettings = new SeedFilterSettings();
                                    seedFilterSettings.SettingsId = guid;

                                    oldGuid = seedFilterSettings.SettingsId;
                                    seedFilterSettings.BotanicalSpeciesIds = new List<int>();
                                }
                                botanicalSpeciesId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "BotanicalSpeciesId");
                                if (botanicalSpeciesId.HasValue)
                                {
                                    seedFilterSettings.BotanicalSpeciesIds.Add(botanicalSpeciesId.Value);
                                }
                                // The thirdId argument is reused to hold each row's ThirdId. An
                                // empty or null value leaves ThirdId unset on the object, so
                                // domain-wide settings keep the default.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ThirdId");
                                if (thirdId.HasValue && thirdId != Guid.Empty)
                                {
                                    seedFilterSettings.ThirdId = thirdId.Value;
                                }

                                // The first row of a group adds its new object, and later rows of
                                // the same Id find it and only extend its species list. For rows
                                // (A,3,T), (A,7,T), (B,null,null), the result is A with [3,7] and
                                // B with an empty list.
                                if (settingsBases.Find(delegate (SettingsBase item) { return item.SettingsId == seedFilterSettings.SettingsId && (item as SeedFilterSettings).ThirdId == seedFilterSettings.ThirdId; }) == null)
                                {
                                    settingsBases.Add(seedFilterSettings);
                                }
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException sqlEx)
                {
                    new SqlDataExceptionHandler<SeedFilterSettings>().Analyze(sqlEx, businessResult);
                    // After an SQL error the caller gets null instead of a partly filled
                    // collection, and the details are in businessResult.
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            return settingsBases;
        }

        /// <summary>
        /// Writes a collection of seed filter settings during synchronisation: it inserts the
        /// settings row only for an Add action, then replaces each item's species links. The domain
        /// comes from CreateDomainIdParameter, not from an argument.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
            businessResult = new BusinessResult();
            string query;
            Connect localConnect = null;

            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);

                    // Each item is cast to SeedFilterSettings as it is read, so another subtype in
                    // the collection throws, while null entries are passed over below.
                    foreach (SeedFilterSettings seedFilterSettings in settingsBases)
                    {
                        if (seedFilterSettings != null)
                        {
                            // With Modify the settings row is assumed to exist and only its links
                            // are rewritten. Of the other actions, only Add inserts a settings
                            // row.
                            if (syncAction != SyncAction.Modify)
                            {
                                #region Insert SeedFilterSettings
                                if (syncAction == SyncAction.Add)
                                {
                                    try
                                    {
                                        query = @"INSERT INTO PV.SeedFilterSettings(
                                                                        Id,
                                                                        ThirdId,
                                                                        DomainId)
                                        			                VALUES(
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId);";

                                        using (SqlCommand command2 = localConnect.CreateSqlCommand(query))
                                        {
                                            command2.Parameters.Clear();
                                            command2.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            command2.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", seedFilterSettings.SettingsId));
                                            // An empty ThirdId is stored as NULL, which makes the
                                            // row the domain-wide settings; this matches how the
                                            // load maps a NULL ThirdId back to an unset ThirdId.
                                            if (seedFilterSettings.ThirdId != Guid.Empty)
                                            {
                                                command2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", seedFilterSettings.ThirdId));
                                            }
                                            else
                                            {
                                                command2.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                            }

                                            // Same as the single save: the insert is given the
                                            // sync context for the seed filter concept.
                                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command2);
                                            command2.ExecuteNonQuery();
                                        }
                                    }
                                    catch (SqlException sqlEx)
                                    {
                                        new SqlDataExceptionHandler<SeedFilterSettings>().Analyze(sqlEx, businessResult);
                                    }
                                }
                                #endregion
                            }

                            #region Delete SeedFilterSettings_BotanicalSpecies
                            // The links are removed whatever the sync action is, so each item's
                            // stored species always end up equal to its list.
                            query = @"DELETE FROM PV.SeedFilterSettings_BotanicalSpecies
                                                        WHERE
                                                            SeedFilterSettingsId = @SettingsId
                                                            AND
                                                            PV.SeedFilterSettings_BotanicalSpecies.DomainId = @DomainId ; ";

                            using (SqlCommand cmd = localConnect.CreateSqlCommand(query))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", seedFilterSettings.SettingsId));
                                cmd.ExecuteNonQuery();
                            }
                            #endregion

                            #region Insert SeedFilterSettings_BotanicalSpecies
                            // A null or empty list leaves the item with no species links after the
                            // delete above.
                            if (seedFilterSettings.BotanicalSpeciesIds != null && seedFilterSettings.BotanicalSpeciesIds.Count > 0)
                            {
                                query = @"INSERT INTO PV.SeedFilterSettings_BotanicalSpecies(
                                                            BotanicalSpeciesId,
                                                            SeedFilterSettingsId,
                                                            DomainId)
                                                        VALUES(
                                                            @BotanicalSpeciesId,
                                                            @SettingsId,
                                                            @DomainId);";

                                using (SqlCommand cmd2 = localConnect.CreateSqlCommand(query))
                                {
                                    // One command is reused for each species id, with its
                                    // parameters rebuilt on each pass.
                                    foreach (int botanicalId in seedFilterSettings.BotanicalSpeciesIds)
                                    {
                                        cmd2.Parameters.Clear();
                                        cmd2.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        cmd2.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", botanicalId));
                                        cmd2.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", seedFilterSettings.SettingsId));
                                        cmd2.ExecuteNonQuery();
                                    }
                                }
                            }
                            #endregion
                        }
                    }

                    // A violation recorded for any item, including one from the per-item insert
                    // catch, leaves the scope incomplete, so the work for every item in the
                    // collection is rolled back together.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException sqlEx)
                {
                    // Errors from the link delete or link inserts of any item end the loop here,
                    // and the remaining items are not processed.
                    new SqlDataExceptionHandler<SeedFilterSettings>().Analyze(sqlEx, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }

        #endregion
    }
}
