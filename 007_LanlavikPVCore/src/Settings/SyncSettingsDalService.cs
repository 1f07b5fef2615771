/*
 * Reads, writes and deletes synchronisation settings rows in PV.SyncSettings, together with their
 * farm-group baskets in PV.SyncSettings_FarmGroup. It also pairs each row with the execution mode
 * stored for the domain's SYNC task. The single-row load and save run inside a DataAccessSession
 * that is completed only when the shared business result is still successful. Their helpers open
 * their own sessions on the same connection, and the helpers' results are merged back into the
 * caller's result. The batch load and save work over a local connection obtained from DalHelper
 * and branch on the current SyncAction; the batch save and Delete also run inside a transaction
 * scope. Both baskets live in one table, told apart by the IsInOldBasket flag, and they are
 * rewritten by deleting every row of a settings id and then inserting the new set and the old set
 * again.
 */
namespace Lanlavik.PV.Core.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Task;
    using Lanlavik.PV.Core.Rules;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Progiciel.ServiceModel;

    /// <summary>
    /// Gestionnaire d'accès aux données de la synchro
    /// </summary>
    public class SyncSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Requete de suppression d'un panier
        /// </summary>
        private const string DeleteBasket =
                                             @"
DELETE FROM PV.SyncSettings_FarmGroup
WHERE PV.SyncSettings_FarmGroup.DomainId = @DomainId
AND PV.SyncSettings_FarmGroup.SyncSettingsId = @SyncSettingsId;
";

        /// <summary>
        /// Le concept de synchro
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get
            {
                // Passed to SyncSqlQueryService.UseContextInQuery by the batch save, so each
                // settings UPDATE and INSERT written there carries the SYNC_SETTINGS concept.
                return SyncConcept.SYNC_SETTINGS;
            }
        }

        /// <summary>
        /// Charger les paramètres de l'organisme
        /// </summary>
        /// <param name="level">Niveau de paramètre</param>
        /// <param name="thirdId">Id de l'organisme</param>
        /// <param name="domainId">Id du domaine</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Résultat</param>
        /// <returns>Paramètres</returns>
        public override Common.Settings.SettingsBase LoadDataBaseSettings(
                                                                          Common.Settings.PVContextLevel level,
                                                                          Guid? thirdId,
                                                                          int domainId,
                                                                          Connect connect,
                                                                          out BusinessResult businessResult
                                                                         )
        {
            // Stays null when neither the requested level nor the default level has a row. In that
            // case the method returns null even though businessResult reports success.
            SyncSettings result = null;
            string query;
            DataAccessCommand command;
            DataAccessReaderResult reader;
            // Set only by the first read. Whenever the requested row is absent, the default-level
            // query runs a second time below.
            var resultFound = false;

            businessResult = new BusinessResult();

            // Filled from the domain SYNC task id lookup further down. A null or empty id means no
            // execution mode is read onto the result.
            Guid idTaskPVSyncSetting;

            // The session is built over businessResult. The session is marked complete only at the
            // very end, and only if that result is still successful.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerSyncSettings>(connect, businessResult))
            {
                // Base query shared by both reads. The clause on ThirdId is appended per level,
                // and each column is later read by name.
                var sqlQuery =
                              @"  SELECT
                                    PV.SyncSettings.Id,
                                    PV.SyncSettings.ThirdId,
                                    PV.SyncSettings.PreviousHarvestYear,
                                    PV.SyncSettings.CurrentHarvestYear,
                                    PV.SyncSettings.NextHarvestYear,
                                    PV.SyncSettings.EnableActionDateFilter,
                                    PV.SyncSettings.StartingActionFilterDate,
                                    PV.SyncSettings.EndingActionFilterDate,
                                    PV.SyncSettings.SyncOnOrgaMobilityModeChanged,
                                    PV.SyncSettings.FarmGroupThreshold,
                                    PV.SyncSettings.SyncOnOrgaMobilityModeChanged,
                                    PV.SyncSettings.SyncDaysLeft,
                                    PV.SyncSettings.CancelCountLeft,
                                    PV.SyncSettings.LastCheckedDate,
                                    PV.SyncSettings.LastFinishedDate,
                                    PV.SyncSettings.IsRealizedActionReadonly
                            FROM
                                    PV.SyncSettings
                            WHERE
                                    PV.SyncSettings.DomainId = @DomainId";

                // A user-level row is looked up only when the level is USER and a third id is
                // supplied. Every other case reads the default row, whose ThirdId is NULL.
                // Example: level USER with thirdId null gets the ThirdId IS NULL clause.
                if (level == Common.Settings.PVContextLevel.USER &&
                    thirdId.HasValue)
                {
                    query = sqlQuery + " AND PV.SyncSettings.ThirdId = @ThirdId;";
                }
                else
                {
                    query = sqlQuery + " AND PV.SyncSettings.ThirdId IS NULL;";
                }

                using (command = session.CreateSqlCommand(query))
                {
                    // Parameters are cleared before binding so that only @DomainId, plus @ThirdId
                    // in the user case, are present on the command.
                    command.Parameters.Clear();

                    // This first query binds the domainId argument directly. The save path and the
                    // fallback below take the domain from SqlQueryService helpers instead.
                    command.SetParam("@DomainId", domainId);

                    if (level == PVContextLevel.USER &&
                        thirdId.HasValue)
                    {
                        // Bound under exactly the same condition that added the ThirdId clause, so
                        // the parameter list always matches the SQL text.
                        command.SetParam("@ThirdId", thirdId.Value);
                    }

                    using (reader = command.ExecuteReader())
                    {
                        // Only the first row is read. businessResult is tested before Read so that
                        // nothing is mapped once a failure has been recorded.
                        if (businessResult.IsSuccess && reader.Read())
                        {
                            resultFound = true;
                            result = new SyncSettings();

                            // ThirdId is copied only for a user row. A default row leaves ThirdId
                            // unset, and that later decides that no custom baskets are loaded for
                            // it.
                            if (level == PVContextLevel.USER &&
                                thirdId.HasValue)
                            {
                                result.ThirdId = reader.GetGuidValue("ThirdId");
                            }

                            result.SettingsId = reader.GetGuidValue("Id");
                            // The harvest-year flags and the other switches are read as short
                            // values. IsRealizedActionReadonly is the only bool column.
                            result.IsSyncCurrentHarvestYear = reader.GetValue<short>("CurrentHarvestYear");
                            result.IsSyncNextHarvestYear = reader.GetValue<short>("NextHarvestYear");
                            result.IsSyncPreviousHarvestYear = reader.GetValue<short>("PreviousHarvestYear");
                            result.SyncOnOrganismMobilityModeChanged =
                                reader.GetValue<short>("SyncOnOrgaMobilityModeChanged");
                            result.FarmGroupThreshold = reader.GetValue<short>("FarmGroupThreshold");
                            result.SyncDaysLeft = reader.GetValue<short>("SyncDaysLeft");
                            result.CancelCountLeft = reader.GetValue<short>("CancelCountLeft");
                            // The date columns are nullable. A NULL column becomes a null
                            // DateTime? rather than a default date.
                            result.LastCheckedDate = reader.GetNullableValue<DateTime>("LastCheckedDate");
                            result.LastFinishedDate = reader.GetNullableValue<DateTime>("LastFinishedDate");
                            result.IsRealizedActionReadonly = reader.GetValue<bool>("IsRealizedActionReadonly");
                            result.EnableActionDateFilter = reader.GetValue<short>("EnableActionDateFilter");
                            result.StartingActionFilterDate = reader.GetNullableValue<DateTime>("StartingActionFilterDate");
                            result.EndingActionFilterDate = reader.GetNullableValue<DateTime>("EndingActionFilterDate");
                        }
                    }
                }

                // On charge la valeur inscrite au niveau par défaut si elle n'a pas été trouvée au niveau spécifié
                if (!resultFound)
                {
                    // The fallback always targets the default row. For a call that is not
                    // USER-level it therefore repeats the first query's condition, and it can only
                    // find a row in the domain chosen by the parameter below.
                    query = sqlQuery + " AND PV.SyncSettings.ThirdId IS NULL;";

                    using (command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // The default row is looked up with the domain parameter built by
                        // CreateLanlavikDomainIdParameter rather than with the domainId argument,
                        // so this query's @DomainId comes from that helper.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                        using (reader = command.ExecuteReader())
                        {
                            if (businessResult.IsSuccess && reader.Read())
                            {
                                result = new SyncSettings();
                                // The stored row's Id is not copied: the result gets a fresh id
                                // and ThirdId stays unset. Example: a USER call with no user row
                                // returns the default values under a new SettingsId, and that
                                // object skips the basket block below.
                                result.SettingsId = Guid.NewGuid();
                                result.IsSyncCurrentHarvestYear = reader.GetValue<short>("CurrentHarvestYear");
                                result.IsSyncNextHarvestYear = reader.GetValue<short>("NextHarvestYear");
                                result.IsSyncPreviousHarvestYear = reader.GetValue<short>("PreviousHarvestYear");
                                result.SyncOnOrganismMobilityModeChanged =
                                    reader.GetValue<short>("SyncOnOrgaMobilityModeChanged");
                                result.FarmGroupThreshold = reader.GetValue<short>("FarmGroupThreshold");
                                result.SyncDaysLeft = reader.GetValue<short>("SyncDaysLeft");
                                result.CancelCountLeft = reader.GetValue<short>("CancelCountLeft");
                                result.LastCheckedDate = reader.GetNullableValue<DateTime>("LastCheckedDate");
                                result.LastFinishedDate = reader.GetNullableValue<DateTime>("LastFinishedDate");
                                result.IsRealizedActionReadonly = reader.GetValue<bool>("IsRealizedActionReadonly");
                                result.EnableActionDateFilter = reader.GetValue<short>("EnableActionDateFilter");
                                result.StartingActionFilterDate = reader.GetNullableValue<DateTime>("StartingActionFilterDate");
                                result.EndingActionFilterDate = reader.GetNullableValue<DateTime>("EndingActionFilterDate");
                            }
                        }
                    }
                }

                // The execution mode is read only when both row reads succeeded. It comes from the
                // domain-level SYNC task.
                if (businessResult.IsSuccess)
                {
                    var idResult = TaskPVManagerService.GetDomainTaskId(TaskPVKind.SYNC, session.Connection);
                    // Value is taken before Merge. If the lookup failed, the merge turns
                    // businessResult into a failure and the id is never used.
                    idTaskPVSyncSetting = idResult.Value;
                    businessResult.Merge(idResult);

                    // Three conditions are required: the lookup succeeded, some row was found, and
                    // the task id is not null or empty. Otherwise ExecutionMode keeps whatever
                    // value a new SyncSettings starts with.
                    if (businessResult.IsSuccess &&
                        result != null &&
                        !GuidHelper.IsNullOrEmpty(idTaskPVSyncSetting))
                    {
                        // The task setting is read at the caller's level, not at the level of the
                        // row actually found. A USER call served by the default row is therefore
                        // paired with the USER-level task setting.
                        var taskPVResult = TaskPVSettingDalService.GetTaskPVSetting(
                            level,
                            new TaskPV { Id = idTaskPVSyncSetting },
                            session.Connection);

                        businessResult.Merge(taskPVResult);

                        if (businessResult.IsSuccess)
                        {
                            result.ExecutionMode = taskPVResult.Value.ExecutionMode;
                        }
                    }
                }

                // Chargement des paniers personnalisés
                if (result != null &&
                    !GuidHelper.IsNullOrEmpty(result.ThirdId))
                {
                    // The new basket (IsInOldBasket false) is loaded first. The old basket is
                    // loaded only if that succeeded; otherwise OldSyncBasketFarmGroupIds is left
                    // unassigned.
                    var newPanierRes = LoadSyncSettingFarmGroups(session.Connection, result.SettingsId, false);
                    businessResult.Merge(newPanierRes);
                    if (businessResult.IsSuccess)
                    {
                        result.SyncBasketFarmGroupIds = newPanierRes.Value;

                        var oldPanierRes = LoadSyncSettingFarmGroups(session.Connection, result.SettingsId, true);
                        businessResult.Merge(oldPanierRes);
                        if (businessResult.IsSuccess)
                        {
                            result.OldSyncBasketFarmGroupIds = oldPanierRes.Value;
                        }
                    }
                }

                // Finalisation de la transaction
                if (businessResult.IsSuccess)
                {
                    // Skipped on any failure, so the session is disposed without being marked
                    // complete.
                    session.Complete();
                }
            }

            // Any failure returns null, even if a row was read. Callers must inspect
            // businessResult to tell a failure from a missing row, because both return null.
            return businessResult.IsSuccess
                       ? result
                       : null;
        }

        /// <summary>
        /// Permet de relever les groupes de fermes d'un panier
        /// </summary>
        /// <param name="connect">Le connect</param>
        /// <param name="syncSettingId">L'id des paramètres de synchro</param>
        /// <param name="isInOldBasket">Est dans l'ancien panier ?</param>
        /// <returns>Groupes de fermes</returns>
        private static BusinessResult<HashSet<Guid>> LoadSyncSettingFarmGroups(ConnectBase connect, Guid syncSettingId, bool isInOldBasket)
        {
            // Value stays null until the query succeeds. After a successful query it is a set,
            // which is empty when no rows match.
            var result = new Data.BusinessResult<HashSet<Guid>>();
            // Opens its own session on the given connection. Its outcome reaches the caller only
            // through the returned result, which the caller merges.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerSyncSettings>(connect, result))
            {
                var query =
                        @" SELECT 
                                                        PV.SyncSettings_FarmGroup.FarmGroupId
                                                    FROM 
                                                        PV.SyncSettings_FarmGroup
                                                    WHERE 
                                                        SyncSettingsId = @SyncSettingsId
                                                    AND 
                                                        DomainId = @DomainId
                                                    AND 
                                                        IsInOldBasket = @IsInOldBasket";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    // The domain comes from CreateDomainIdParameter, not from an argument. The
                    // bool flag is bound as a short, so false selects rows of the new basket and
                    // true those of the old basket.
                    command.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidParameter("@SyncSettingsId", syncSettingId));
                    command.Parameters.Add(Common.DalTools.SqlQueryService.CreateShortWithBoolParameter("@IsInOldBasket", isInOldBasket));

                    using (var reader = command.ExecuteReader())
                    {
                        if (result.IsSuccess)
                        {
                            // The set is created only after a successful execution. A HashSet
                            // drops duplicate ids: two rows holding the same FarmGroupId give a
                            // set of one.
                            result.Value = new HashSet<Guid>();

                            while (reader.Read())
                            {
                                result.Value.Add(reader.GetGuidValue("FarmGroupId"));
                            }
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Sauvegarder les paramètres de l'organisme
        /// </summary>
        /// <param name="level">Niveau contextuel</param>
        /// <param name="thirdId">Id de l'organisme</param>
        /// <param name="domainId">Id du domaine</param>
        /// <param name="settings">Paramètres</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Résultat</param>
        public override void SaveDataBaseSettings(
                                                  Common.Settings.PVContextLevel level,
                                                  Guid? thirdId,
                                                  int domainId,
                                                  Common.Settings.SettingsBase settings,
                                                  Connect connect,
                                                  out BusinessResult businessResult
                                                 )
        {
            businessResult = new BusinessResult();
            BusinessResult<Guid> idTaskResult = null;
            BusinessResult taskPVSettingsSaveResult = null;
            string query;
            DataAccessCommand command;
            var result = 0;
            // settings must be a SyncSettings. The as-cast yields null for any other type, and the
            // first property read below would then throw NullReferenceException.
            var syncSettings = (settings as SyncSettings);

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSyncSettings>(connect, businessResult))
            {
                // A two-step upsert: UPDATE the row for this level, and INSERT a new row only when
                // the update affected none.
                query =
                           @"  UPDATE PV.SyncSettings 
                                SET
                                    PV.SyncSettings.PreviousHarvestYear = @PreviousHarvestYear,
                                    PV.SyncSettings.CurrentHarvestYear = @CurrentHarvestYear,
                                    PV.SyncSettings.NextHarvestYear = @NextHarvestYear,
                                    PV.SyncSettings.EnableActionDateFilter = @EnableActionDateFilter,
                                    PV.SyncSettings.StartingActionFilterDate = @StartingActionFilterDate,
                                    PV.SyncSettings.EndingActionFilterDate = @EndingActionFilterDate,
                                    PV.SyncSettings.SyncOnOrgaMobilityModeChanged = @SyncOnOrgaMobilityModeChanged,
                                    PV.SyncSettings.FarmGroupThreshold = @FarmGroupThreshold,
                                    PV.SyncSettings.SyncDaysLeft = @SyncDaysLeft,
                                    PV.SyncSettings.CancelCountLeft = @CancelCountLeft,
                                    PV.SyncSettings.LastCheckedDate = @LastCheckedDate,
                                    PV.SyncSettings.LastFinishedDate = @LastFinishedDate,
                                    PV.SyncSettings.IsRealizedActionReadonly = @IsRealizedActionReadonly
                            WHERE PV.SyncSettings.DomainId = @DomainId";

                // Same level rule as the load: a USER level with a third id targets that third's
                // row, and everything else targets the default row.
                if (level == PVContextLevel.USER &&
                    thirdId.HasValue)
                {
                    query += " AND PV.SyncSettings.ThirdId = @ThirdId;";
                }
                else
                {
                    query += " AND PV.SyncSettings.ThirdId IS NULL;";
                }

                using (command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    // The domain filter comes from CreateDomainIdParameter. The domainId argument
                    // of this method is not bound by either the UPDATE or the INSERT.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    if (level == PVContextLevel.USER &&
                        thirdId.HasValue)
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                    }

                    // The short-valued flags and counters are widened to int before binding. The
                    // date values are passed through as nullable DateTime.
                    command.SetParam("@PreviousHarvestYear", (int)syncSettings.IsSyncPreviousHarvestYear);
                    command.SetParam("@CurrentHarvestYear", (int)syncSettings.IsSyncCurrentHarvestYear);
                    command.SetParam("@NextHarvestYear", (int)syncSettings.IsSyncNextHarvestYear);
                    command.SetParam("@EnableActionDateFilter", (int)syncSettings.EnableActionDateFilter);
                    command.SetParam("@StartingActionFilterDate", syncSettings.StartingActionFilterDate);
                    command.SetParam("@EndingActionFilterDate", syncSettings.EndingActionFilterDate);
                    command.SetParam("@SyncOnOrgaMobilityModeChanged", (int)syncSettings.SyncOnOrganismMobilityModeChanged);
                    command.SetParam("@FarmGroupThreshold", (int)syncSettings.FarmGroupThreshold);
                    command.SetParam("@SyncDaysLeft", (int)syncSettings.SyncDaysLeft);
                    command.SetParam("@CancelCountLeft", (int)syncSettings.CancelCountLeft);
                    command.SetParam("@LastCheckedDate", syncSettings.LastCheckedDate);
                    command.SetParam("@LastFinishedDate", syncSettings.LastFinishedDate);
                    command.SetParam("@IsRealizedActionReadonly", syncSettings.IsRealizedActionReadonly);

                    // CommandResult is taken as the affected-row count. A value of 0 means no row
                    // exists yet for this domain and level.
                    result = command.ExecuteNonQuery().CommandResult;
                }

                // The insert runs only when the update succeeded and touched nothing. Example: the
                // first save for a third makes the UPDATE affect 0 rows, so an INSERT keyed by
                // SettingsId follows.
                if (businessResult.IsSuccess && result == 0)
                {
                    // aucun enregistrement mis à jour, insertion
                    query = @"  INSERT INTO PV.SyncSettings (
                                    PV.SyncSettings.Id,
                                    PV.SyncSettings.DomainId,
                                    PV.SyncSettings.ThirdId,
                                    PV.SyncSettings.PreviousHarvestYear,
                                    PV.SyncSettings.CurrentHarvestYear,
                                    PV.SyncSettings.NextHarvestYear,
                                    PV.SyncSettings.EnableActionDateFilter,
                                    PV.SyncSettings.StartingActionFilterDate,
                                    PV.SyncSettings.EndingActionFilterDate,
                                    PV.SyncSettings.SyncOnOrgaMobilityModeChanged,
                                    PV.SyncSettings.FarmGroupThreshold,
                                    PV.SyncSettings.SyncDaysLeft,
                                    PV.SyncSettings.CancelCountLeft,
                                    PV.SyncSettings.LastCheckedDate,
                                    PV.SyncSettings.LastFinishedDate,
                                    PV.SyncSettings.IsRealizedActionReadonly)
                                VALUES (
                                    @Id,
                                    @DomainId,
                                    @ThirdId,
                                    @PreviousHarvestYear,
                                    @CurrentHarvestYear,
                                    @NextHarvestYear,
                                    @EnableActionDateFilter,
                                    @StartingActionFilterDate,
                                    @EndingActionFilterDate,
                                    @SyncOnOrgaMobilityModeChanged,
                                    @FarmGroupThreshold,
                                    @SyncDaysLeft,
                                    @CancelCountLeft,
                                    @LastCheckedDate,
                                    @LastFinishedDate,
                                    @IsRealizedActionReadonly);";

                    using (command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The row key is the object's SettingsId. An object produced by the load
                        // fallback carries a fresh id and is therefore inserted as a row of its
                        // own.
                        command.SetParam("@Id", syncSettings.SettingsId);
                        // @ThirdId is bound from the thirdId argument exactly as passed,
                        // regardless of the level. A null argument stores NULL.
                        command.SetParam("@ThirdId", thirdId);
                        command.SetParam("@PreviousHarvestYear", (int)syncSettings.IsSyncPreviousHarvestYear);
                        command.SetParam("@CurrentHarvestYear", (int)syncSettings.IsSyncCurrentHarvestYear);
                        command.SetParam("@NextHarvestYear", (int)syncSettings.IsSyncNextHarvestYear);
                        command.SetParam("@EnableActionDateFilter", (int)syncSettings.EnableActionDateFilter);
                        command.SetParam("@StartingActionFilterDate", syncSettings.StartingActionFilterDate);
                        command.SetParam("@EndingActionFilterDate", syncSettings.EndingActionFilterDate);
                        command.SetParam("@SyncOnOrgaMobilityModeChanged", (int)syncSettings.SyncOnOrganismMobilityModeChanged);
                        command.SetParam("@FarmGroupThreshold", (int)syncSettings.FarmGroupThreshold);
                        command.SetParam("@SyncDaysLeft", (int)syncSettings.SyncDaysLeft);
                        command.SetParam("@CancelCountLeft", (int)syncSettings.CancelCountLeft);
                        command.SetParam("@LastCheckedDate", syncSettings.LastCheckedDate);
                        command.SetParam("@LastFinishedDate", syncSettings.LastFinishedDate);
                        command.SetParam("@IsRealizedActionReadonly", syncSettings.IsRealizedActionReadonly);

                        // The insert's own row count is not inspected. Only failures recorded in
                        // businessResult affect the rest of the method.
                        command.ExecuteNonQuery();
                    }
                }

                // The execution mode is written to the domain SYNC task setting at the caller's
                // level, after the settings row itself.
                if (businessResult.IsSuccess)
                {
                    var taskPV = new TaskPV();
                    idTaskResult = TaskPVManagerService.GetDomainTaskId(TaskPVKind.SYNC, session.Connection);
                    taskPV.Id = idTaskResult.Value;
                    businessResult.Merge(idTaskResult);
                    // A NOT_AUTHORIZED mode is not written back, so the stored task setting stays
                    // as it was. IsAvailable is set to 1 on every write that does happen.
                    if (businessResult.IsSuccess && !GuidHelper.IsNullOrEmpty(taskPV.Id) && syncSettings.ExecutionMode != TaskPVExecutionMode.NOT_AUTHORIZED)
                    {
                        taskPV.ExecutionMode = syncSettings.ExecutionMode;
                        taskPV.IsAvailable = 1;
                        taskPVSettingsSaveResult = new TaskPVSettingDalService().UpdateTaskPVSetting(level, taskPV, session.Connection);
                        businessResult.Merge(taskPVSettingsSaveResult);
                    }
                }

                // Sauvegarde des paniers personnalisés
                if (syncSettings.SyncBasketFarmGroupIds != null)
                {
                    // The basket rewrite uses its own nested session on the same connection, and
                    // its returned result is merged into businessResult.
                    businessResult.Merge(UpdateBasket(
                                                                     syncSettings.SettingsId,
                                                                     syncSettings.SyncBasketFarmGroupIds,
                                                                     syncSettings.OldSyncBasketFarmGroupIds,
                                                                     session.Connection));
                }

                // Finalisation de la transaction
                if (businessResult.IsSuccess)
                {
                    // The basket step above runs only when SyncBasketFarmGroupIds is non-null, and
                    // it runs even after an earlier failure. Completion still depends on the
                    // merged result, so any failure leaves the session incomplete.
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Permet de sauvegarder les groupes de fermes des paniers
        /// </summary>
        /// <param name="settingsId">Id des paramètres</param>
        /// <param name="newBasket">Groupes de fermes du nouveau panier</param>
        /// <param name="oldBasket">Groupes de fermes de l'ancien panier</param>
        /// <param name="connect">Le connect</param>
        public static BusinessResult UpdateBasket(Guid settingsId, IEnumerable<Guid> newBasket, IEnumerable<Guid> oldBasket, ConnectBase connect)
        {
            // Rewrites both baskets of one settings id. Delete steps and insert steps are recorded
            // into this result and completed together.
            var result = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerSyncSettings>(connect, result))
            {
                // DeleteBasket removes the rows of both baskets for this settings id in the
                // current domain. Example: newBasket {A} with oldBasket null leaves only A,
                // flagged as new.
                using (var command = session.CreateSqlCommand(DeleteBasket))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncSettingsId", settingsId));

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess &&
                    newBasket != null)
                {
                    // Copying into a HashSet removes duplicates before insertion, so {A, A, B}
                    // produces two rows.
                    result.Merge(InsertSyncSettingFarmGroups(session.Connection, settingsId, new HashSet<Guid>(newBasket), false));
                }

                if (result.IsSuccess &&
                    oldBasket != null)
                {
                    // The old basket is inserted only when the delete and the new-basket insert
                    // both succeeded.
                    result.Merge(InsertSyncSettingFarmGroups(session.Connection, settingsId, new HashSet<Guid>(oldBasket), true));
                }

                // Finalisation de la transaction
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Permet d'insérer des groupes de fermes dans le panier des paramètres de synchro
        /// </summary>
        /// <param name="connect">Le connect</param>
        /// <param name="syncSettingId">ID des paramètres de synchro</param>
        /// <param name="farmGroupIds">IDs des groupes de fermes</param>
        /// <param name="isInOldBasket">Est dans l'ancien panier ?</param>
        /// <returns>Résultat du business</returns>
        private static BusinessResult InsertSyncSettingFarmGroups(ConnectBase connect, Guid syncSettingId, HashSet<Guid> farmGroupIds, bool isInOldBasket)
        {
            var result = new BusinessResult();
            DataAccessCommand command;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSyncSettings>(connect, result))
            {
                var query = @"INSERT INTO PV.SyncSettings_FarmGroup
                                                                (DomainId
                                                                ,SyncSettingsId
                                                                ,FarmGroupId
                                                                ,IsInOldBasket)
                                                            VALUES
                                                                (@DomainId
                                                                ,@SyncSettingsId
                                                                ,@FarmGroupId
                                                                ,@IsInOldBasket
                                                               )";

                // One command is reused for every id. ClearParams runs before each binding so
                // parameters from the previous iteration are not kept.
                using (command = session.CreateSqlCommand(query))
                {
                    // A null or empty set inserts nothing and the result stays successful, so the
                    // session still completes.
                    if (farmGroupIds != null)
                    {
                        foreach (var item in farmGroupIds)
                        {
                            command.ClearParams();
                            command.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidParameter("@SyncSettingsId", syncSettingId));
                            command.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidParameter("@FarmGroupId", item));
                            command.Parameters.Add(Common.DalTools.SqlQueryService.CreateShortWithBoolParameter("@IsInOldBasket", isInOldBasket));

                            // One statement per farm group: n ids lead to n separate INSERT round
                            // trips.
                            command.ExecuteNonQuery();
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Charger les paramètres de tous les niveaux client
        /// </summary>
        /// <param name="filterBase">Les filtres</param>
        /// <param name="thirdId">Id dossier</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Résultat</param>
        /// <returns>Liste des paramètres</returns>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(
                                                                           FilterBase filterBase,
                                                                           Guid? thirdId,
                                                                           Connect connect,
                                                                           out BusinessResult businessResult
                                                                          )
        {
            // Throws for a null filter before any state is touched.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");

            // Only receives whether the filter level is SYNC_DETECT_ADD; what that check does is
            // decided inside SyncSqlQueryService.
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.SYNC_DETECT_ADD);
            businessResult = new BusinessResult();
            var settings = new SettingsBaseCollection();
            // Ends up holding the last row read, or null when no row came back. It is passed to
            // GetTaskPVExecutionMode, which loads no modes when it is null.
            SyncSettings item = null;
            Connect connectLocal = null;
            // Returns the domain's default row plus the given third's row. When thirdId is null
            // the equality never holds in SQL, so only the default row comes back.
            var query =
                        @"  @SELECT 
                                    PV.SyncSettings.Id,
                                    PV.SyncSettings.ThirdId,
                                    PV.SyncSettings.PreviousHarvestYear,
                                    PV.SyncSettings.CurrentHarvestYear,
                                    PV.SyncSettings.NextHarvestYear,
                                    PV.SyncSettings.EnableActionDateFilter,
                                    PV.SyncSettings.StartingActionFilterDate,
                                    PV.SyncSettings.EndingActionFilterDate,
                                    PV.SyncSettings.FarmGroupThreshold,
                                    PV.SyncSettings.SyncOnOrgaMobilityModeChanged,
                                    PV.SyncSettings.SyncDaysLeft,
                                    PV.SyncSettings.CancelCountLeft,
                                    PV.SyncSettings.LastCheckedDate,
                                    PV.SyncSettings.LastFinishedDate,
                                    PV.SyncSettings.IsRealizedActionReadonly
                            @FROM
                                    PV.SyncSettings
                            @WHERE
                                    PV.SyncSettings.DomainId = @DomainId
                                    AND
                                        (PV.SyncSettings.ThirdId = @ThirdId
                                        OR
                                        PV.SyncSettings.ThirdId IS NULL) ; ";

            // The domain comes from the ambient ServiceContext, not from an argument.
            var idDomain = ServiceContext.Current.DomainId;

            // SYNC ACTION
            var syncAction = SyncSqlQueryService.GetSyncAction();
            try
            {
                // A local connection is derived from the caller's connection. The finally block
                // always hands it back through DisposeConnectLocal together with the original.
                connectLocal = DalHelper.GetConnectLocal(connect);

                using (var command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", idDomain));
                    // Nullable binding lets a null thirdId reach SQL as NULL.
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));

                    // Under SYNC_DETECT_ADD, the sync context's last added or last updated entity
                    // id is reset to the empty-Guid string, depending on the current action. This
                    // happens before the query is completed.
                    if (filterBase.FilterInfoLevels == FilterInfoLevels.SYNC_DETECT_ADD)
                    {
                        // Récupérer le plus grand id pour savoir quelles données retourner
                        if (syncAction == SyncAction.ADD)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                        }

                        if (syncAction == SyncAction.UPDATE)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }
                    }

                    // CompleteQuery receives the command, the table name and its key column before
                    // the command executes.
                    SqlQueryService.CompleteQuery(command, "PV.SyncSettings", "Id");

                    using (var reader = command.ExecuteReader())
                    {
                        // Every row becomes its own SyncSettings. Values are read through
                        // SqlQueryService helpers, with dates read as DateTimeKind.Unspecified.
                        while (reader.Read())
                        {
                            item = new SyncSettings();
                            item.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            item.IsSyncCurrentHarvestYear = SqlQueryService.GetSmallIntFromDataReader(reader, "CurrentHarvestYear");
                            item.IsSyncNextHarvestYear = SqlQueryService.GetSmallIntFromDataReader(reader, "NextHarvestYear");
                            item.IsSyncPreviousHarvestYear = SqlQueryService.GetSmallIntFromDataReader(reader, "PreviousHarvestYear");
                            item.SyncOnOrganismMobilityModeChanged =
                                SqlQueryService.GetSmallIntFromDataReader(reader, "SyncOnOrgaMobilityModeChanged");
                            item.FarmGroupThreshold = SqlQueryService.GetSmallIntFromDataReader(reader, "FarmGroupThreshold");
                            item.SyncDaysLeft = SqlQueryService.GetSmallIntFromDataReader(reader, "SyncDaysLeft");
                            item.CancelCountLeft = SqlQueryService.GetSmallIntFromDataReader(reader, "CancelCountLeft");
                            item.LastCheckedDate = SqlQueryService.GetNullableDateFromDataReader(reader, "LastCheckedDate", DateTimeKind.Unspecified);
                            item.LastFinishedDate = SqlQueryService.GetNullableDateFromDataReader(reader, "LastFinishedDate", DateTimeKind.Unspecified);
                            item.IsRealizedActionReadonly = SqlQueryService.GetBoolFromDataReader(reader, "IsRealizedActionReadonly");
                            item.EnableActionDateFilter = SqlQueryService.GetSmallIntFromDataReader(reader, "EnableActionDateFilter");
                            item.StartingActionFilterDate = SqlQueryService.GetNullableDateFromDataReader(reader, "StartingActionFilterDate", DateTimeKind.Unspecified);
                            item.EndingActionFilterDate = SqlQueryService.GetNullableDateFromDataReader(reader, "EndingActionFilterDate", DateTimeKind.Unspecified);
                            // thirdId is reused as a per-row scratch variable; its argument value
                            // is no longer needed once bound.
                            thirdId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");
                            // Both NULL and Guid.Empty leave item.ThirdId unset, so either one
                            // marks the default row for the basket loop below.
                            if (thirdId.HasValue &&
                                thirdId != Guid.Empty)
                            {
                                item.ThirdId = thirdId.Value;
                            }

                            settings.Add(item);
                        }
                    }
                }

                // Récupération des paniers personnalisés
                if (settings != null &&
                    settings.Count > 0)
                {
                    // Baskets are loaded row by row on the local connection. Once one load fails,
                    // the remaining rows skip theirs because businessResult is no longer
                    // successful.
                    foreach (var syncSettings in settings.Cast<SyncSettings>())
                    {
                        if (GuidHelper.IsNullOrEmpty(syncSettings.ThirdId))
                        {
                            continue; // Pas de panier personnalisé dans le cas d'un organisme par défaut
                        }

                        if (businessResult.IsSuccess)
                        {
                            var newPanierRes = LoadSyncSettingFarmGroups(connectLocal, syncSettings.SettingsId, false);
                            businessResult.Merge(newPanierRes);
                            // Each assignment checks that load's own result, so a failed load
                            // leaves that basket unassigned rather than setting it to a null
                            // Value.
                            if (newPanierRes.IsSuccess)
                            {
                                syncSettings.SyncBasketFarmGroupIds = newPanierRes.Value;
                            }
                        }

                        if (businessResult.IsSuccess)
                        {
                            var oldPanierRes = LoadSyncSettingFarmGroups(connectLocal, syncSettings.SettingsId, true);
                            businessResult.Merge(oldPanierRes);
                            if (oldPanierRes.IsSuccess)
                            {
                                syncSettings.OldSyncBasketFarmGroupIds = oldPanierRes.Value;
                            }
                        }
                    }
                }

                // Execution modes are fetched only after every basket load has succeeded.
                if (businessResult.IsSuccess)
                {
                    // On récupère l'ID de la tâche
                    businessResult.Merge(GetTaskPVExecutionMode(item, settings, connectLocal));
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException sqlError)
            {
                // A SQL error is mapped into businessResult and null is returned. The finally
                // block still releases the local connection.
                new SqlDataExceptionHandlerSyncSettings().Analyze(sqlError, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // On success every row is returned, including the default row, with baskets filled
            // only for rows of a third.
            return settings;
        }

        /// <summary>
        /// Charger les modes d'exécution pour tous les paramètres de synchro souhaités
        /// </summary>
        /// <param name="syncSettings">Paramètres de synchro à mettre à jour</param>
        /// <param name="settingsBases">Liste de paramètres de synchro souhaités pour lesquels on souhaite récupérer les modes</param>
        /// <param name="connect">Le connect</param>
        /// <returns>Résultat du business</returns>
        public static BusinessResult GetTaskPVExecutionMode(SyncSettings syncSettings, SettingsBaseCollection settingsBases, ConnectBase connect)
        {
            // Fills ExecutionMode in two passes. The first pass reads each row's own level; the
            // second gives rows still at NOT_AUTHORIZED the mode of the LANLAVIK_DOMAIN setting.
            var businessResult = new BusinessResult();
            var resultTaskPVId = TaskPVManagerService.GetDomainTaskId(TaskPVKind.SYNC, connect);
            var idTaskPVSyncSetting = resultTaskPVId.Value;
            businessResult.Merge(resultTaskPVId);

            // syncSettings only acts as a gate: null makes the method return after the id lookup
            // without touching any row. settingsBases must then hold only SyncSettings, because
            // Cast throws on any other type.
            if (businessResult.IsSuccess &&
                syncSettings != null &&
                !GuidHelper.IsNullOrEmpty(idTaskPVSyncSetting))
            {
                foreach (var syncSettingsItem in settingsBases.Cast<SyncSettings>())
                {
                    PVContextLevel pvContextLevel;
                    // The level follows the row: no ThirdId gives DOMAIN, otherwise USER. Example:
                    // a default row and one third row lead to one DOMAIN read and one USER read.
                    if (GuidHelper.IsNullOrEmpty(syncSettingsItem.ThirdId))
                    {
                        pvContextLevel = PVContextLevel.DOMAIN;
                    }
                    else
                    {
                        pvContextLevel = PVContextLevel.USER;
                    }

                    var loadTaskPVSetting = TaskPVSettingDalService.GetTaskPVSetting(
                                                                                     pvContextLevel,
                                                                                     new TaskPV { Id = idTaskPVSyncSetting },
                                                                                     connect);
                    businessResult.Merge(loadTaskPVSetting);

                    // After any failure, later rows keep their current mode, because the check is
                    // on the accumulated result.
                    if (businessResult.IsSuccess)
                    {
                        syncSettingsItem.ExecutionMode = loadTaskPVSetting.Value.ExecutionMode;
                    }
                }

                // Rows still NOT_AUTHORIZED after their own level was read inherit the mode of the
                // Lanlavik-domain SYNC task instead.
                var userDomainSyncSettings = settingsBases
                                                                                                                   .Cast<SyncSettings>()
                                                                                                                   .Where(item => item.ExecutionMode == TaskPVExecutionMode.NOT_AUTHORIZED)
                                                                                                                   .ToList();
                // Example: a third's row read as NOT_AUTHORIZED at USER level takes the
                // LANLAVIK_DOMAIN mode, while a row with any other mode keeps it. The second id
                // lookup is not merged; an empty id just skips this pass.
                if (userDomainSyncSettings.Any())
                {
                    resultTaskPVId = TaskPVManagerService.GetLanlavikDomainTaskId(TaskPVKind.SYNC, connect);
                    idTaskPVSyncSetting = resultTaskPVId.Value;
                    if (!GuidHelper.IsNullOrEmpty(idTaskPVSyncSetting))
                    {
                        foreach (var userDomainSyncSettingsItem in userDomainSyncSettings)
                        {
                            // The same Lanlavik-domain setting is read once per inheriting row, so
                            // every such row receives the same mode.
                            var domainTaskPVSettingResult =
                                TaskPVSettingDalService.GetTaskPVSetting(
                                    PVContextLevel.LANLAVIK_DOMAIN,
                                    new TaskPV { Id = idTaskPVSyncSetting },
                                    connect);
                            businessResult.Merge(domainTaskPVSettingResult);

                            if (businessResult.IsSuccess)
                            {
                                userDomainSyncSettingsItem.ExecutionMode = domainTaskPVSettingResult.Value.ExecutionMode;
                            }
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Sauvegarder les paramètres de tous les niveaux client
        /// </summary>
        /// <param name="settingsBases">Paramètres</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Résultat</param>
        public override void SaveAllClientLevelsSettings(
                                                         SettingsBaseCollection settingsBases,
                                                         Connect connect,
                                                         out BusinessResult businessResult
                                                        )
        {
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
            businessResult = new BusinessResult();
            Connect connectLocal = null;

            // SYNC ACTION
            var syncAction = SyncSqlQueryService.GetSyncAction();

            // Insert used by the ADD branch. It writes every column, including the row Id supplied
            // by the caller.
            const string queryInsert =
                                      @"  INSERT INTO PV.SyncSettings (
                                        PV.SyncSettings.Id,
                                        PV.SyncSettings.DomainId,
                                        PV.SyncSettings.ThirdId,
                                        PV.SyncSettings.PreviousHarvestYear,
                                        PV.SyncSettings.CurrentHarvestYear,
                                        PV.SyncSettings.NextHarvestYear,
                                        PV.SyncSettings.EnableActionDateFilter,
                                        PV.SyncSettings.StartingActionFilterDate,
                                        PV.SyncSettings.EndingActionFilterDate,
                                        PV.SyncSettings.SyncOnOrgaMobilityModeChanged,
                                        PV.SyncSettings.FarmGroupThreshold,
                                        PV.SyncSettings.SyncDaysLeft,
                                        PV.SyncSettings.CancelCountLeft,
                                        PV.SyncSettings.LastCheckedDate,
                                        PV.SyncSettings.LastFinishedDate,
                                        PV.SyncSettings.IsRealizedActionReadonly)
                                    VALUES  (
                                        @Id,
                                        @DomainId,
                                        @ThirdId,
                                        @PreviousHarvestYear,
                                        @CurrentHarvestYear,
                                        @NextHarvestYear,
                                        @EnableActionDateFilter,
                                        @StartingActionFilterDate,
                                        @EndingActionFilterDate,
                                        @SyncOnOrgaMobilityModeChanged,
                                        @FarmGroupThreshold,
                                        @SyncDaysLeft,
                                        @CancelCountLeft,
                                        @LastCheckedDate,
                                        @LastFinishedDate,
                                        @IsRealizedActionReadonly);";

            // Removes both baskets of one settings id before they are rewritten.
            const string deleteSyncSettingsFarmGroup =
                                                          @"DELETE FROM PV.SyncSettings_FarmGroup
                                                            WHERE PV.SyncSettings_FarmGroup.DomainId = @DomainId
                                                                AND PV.SyncSettings_FarmGroup.SyncSettingsId = @SyncSettingsId";

            // Every write for every item shares one transaction scope, whose option comes from the
            // caller's connection. The work is committed only if Complete is reached.
            using (var transactionScope =
                Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The foreach casts each element to SyncSettings, so the collection must hold
                    // only that type. Null entries pass the cast and are skipped.
                    foreach (SyncSettings settings in settingsBases)
                    {
                        if (settings == null)
                        {
                            continue;
                        }

                        // Only the UPDATE and ADD actions write the settings row. For any other
                        // action, only the basket block below runs.
                        if (syncAction == SyncAction.UPDATE)
                        {
                            // On enregistre les modes d'exécution
                            PVContextLevel pvContextLevel;
                            if (GuidHelper.IsNullOrEmpty(settings.ThirdId))
                            {
                                pvContextLevel = PVContextLevel.DOMAIN;
                            }
                            else
                            {
                                pvContextLevel = PVContextLevel.USER;
                            }

                            var taskPV = new TaskPV();
                            // The domain SYNC task id is looked up again for each item. Unlike the
                            // single save, this path writes the mode even when it is
                            // NOT_AUTHORIZED.
                            var resultTaskPV = TaskPVManagerService.GetDomainTaskId(TaskPVKind.SYNC, connectLocal);
                            taskPV.Id = resultTaskPV.Value;
                            businessResult.Merge(resultTaskPV);

                            taskPV.ExecutionMode = settings.ExecutionMode;
                            taskPV.IsAvailable = 1;

                            if (businessResult.IsSuccess)
                            {
                                var resultSave = new TaskPVSettingDalService().UpdateTaskPVSetting(
                                                                                                   pvContextLevel,
                                                                                                   taskPV,
                                                                                                   connectLocal);
                                businessResult.Merge(resultSave);
                            }

                            if (businessResult.IsSuccess)
                            {
                                try
                                {
                                    // No insert follows when this update matches no row; rows are
                                    // created only on the ADD path.
                                    var query =
                                               @"  UPDATE PV.SyncSettings
                                                SET 
                                                    PV.SyncSettings.PreviousHarvestYear = @PreviousHarvestYear,
                                                    PV.SyncSettings.CurrentHarvestYear = @CurrentHarvestYear,
                                                    PV.SyncSettings.NextHarvestYear = @NextHarvestYear,
                                                    PV.SyncSettings.EnableActionDateFilter = @EnableActionDateFilter,
                                                    PV.SyncSettings.StartingActionFilterDate = @StartingActionFilterDate,
                                                    PV.SyncSettings.EndingActionFilterDate = @EndingActionFilterDate,
                                                    PV.SyncSettings.SyncOnOrgaMobilityModeChanged = @SyncOnOrgaMobilityModeChanged,
                                                    PV.SyncSettings.FarmGroupThreshold = @FarmGroupThreshold,
                                                    PV.SyncSettings.SyncDaysLeft = @SyncDaysLeft,
                                                    PV.SyncSettings.CancelCountLeft = @CancelCountLeft,
                                                    PV.SyncSettings.LastCheckedDate = @LastCheckedDate,
                                                    PV.SyncSettings.LastFinishedDate = @LastFinishedDate,
                                                    PV.SyncSettings.IsRealizedActionReadonly = @IsRealizedActionReadonly
                                                WHERE
                                                    PV.SyncSettings.DomainId = @DomainId";

                                    // A null or empty ThirdId targets the default row. @ThirdId is
                                    // bound only when the clause uses it.
                                    if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                    {
                                        query += " AND PV.SyncSettings.ThirdId = @ThirdId;";
                                    }
                                    else
                                    {
                                        query += " AND PV.SyncSettings.ThirdId IS NULL;";
                                    }

                                    using (var command = connectLocal.CreateSqlCommand(query))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());

                                        if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                        {
                                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                        }

                                        // Values are bound through typed helpers (smallint,
                                        // nullable date, bool) rather than through SetParam as in
                                        // the single save.
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@PreviousHarvestYear", settings.IsSyncPreviousHarvestYear));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@CurrentHarvestYear", settings.IsSyncCurrentHarvestYear));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@NextHarvestYear", settings.IsSyncNextHarvestYear));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@EnableActionDateFilter", settings.EnableActionDateFilter));
                                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingActionFilterDate", settings.StartingActionFilterDate));
                                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingActionFilterDate", settings.EndingActionFilterDate));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@SyncOnOrgaMobilityModeChanged", settings.SyncOnOrganismMobilityModeChanged));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@FarmGroupThreshold", settings.FarmGroupThreshold));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@SyncDaysLeft", settings.SyncDaysLeft));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@CancelCountLeft", settings.CancelCountLeft));
                                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@LastCheckedDate", settings.LastCheckedDate));
                                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@LastFinishedDate", settings.LastFinishedDate));
                                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsRealizedActionReadonly", settings.IsRealizedActionReadonly));

                                        // Attaches the SYNC_SETTINGS concept to the command just
                                        // before it runs.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                        command.ExecuteNonQuery();
                                    }
                                }
                                catch (Microsoft.Data.SqlClient.SqlException sqlError)
                                {
                                    // A SQL error here is recorded and the loop goes on. Later
                                    // items fail their IsSuccess checks, but their basket blocks
                                    // still run because those blocks are not gated on the result.
                                    new SqlDataExceptionHandlerSyncSettings().Analyze(sqlError, businessResult);
                                }
                            }
                        }
                        else if (syncAction == SyncAction.ADD)
                        {
                            // On enregistre les modes d'exécution
                            PVContextLevel pvContextLevel;
                            if (GuidHelper.IsNullOrEmpty(settings.ThirdId))
                            {
                                pvContextLevel = PVContextLevel.DOMAIN;
                            }
                            else
                            {
                                pvContextLevel = PVContextLevel.USER;
                            }

                            var taskPV = new TaskPV();
                            var resultTaskPV = TaskPVManagerService.GetDomainTaskId(TaskPVKind.SYNC, connectLocal);
                            taskPV.Id = resultTaskPV.Value;
                            businessResult.Merge(resultTaskPV);

                            taskPV.ExecutionMode = settings.ExecutionMode;
                            taskPV.IsAvailable = 1;

                            if (businessResult.IsSuccess)
                            {
                                var resultSave = new TaskPVSettingDalService().UpdateTaskPVSetting(
                                                                                                   pvContextLevel,
                                                                                                   taskPV,
                                                                                                   connectLocal);
                                businessResult.Merge(resultSave);
                            }

                            if (businessResult.IsSuccess)
                            {
                                try
                                {
                                    using (var command = connectLocal.CreateSqlCommand(queryInsert))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                                        // The Id comes from the item, so the caller decides the
                                        // key of the new row.
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));

                                        if (!GuidHelper.IsNullOrEmpty(settings.ThirdId))
                                        {
                                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", settings.ThirdId));
                                        }
                                        else
                                        {
                                            // Default rows receive an explicit NULL ThirdId, which
                                            // the ThirdId IS NULL lookups elsewhere rely on.
                                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                        }

                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@PreviousHarvestYear", settings.IsSyncPreviousHarvestYear));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@CurrentHarvestYear", settings.IsSyncCurrentHarvestYear));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@NextHarvestYear", settings.IsSyncNextHarvestYear));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@EnableActionDateFilter", settings.EnableActionDateFilter));
                                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingActionFilterDate", settings.StartingActionFilterDate));
                                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingActionFilterDate", settings.EndingActionFilterDate));
                                        // SyncOnOrgaMobilityModeChanged is always stored as 0 on
                                        // insert, whatever the item carries. Only the UPDATE path
                                        // writes the item's value.
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@SyncOnOrgaMobilityModeChanged", 0));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@FarmGroupThreshold", settings.FarmGroupThreshold));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@SyncDaysLeft", settings.SyncDaysLeft));
                                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@CancelCountLeft", settings.CancelCountLeft));
                                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@LastCheckedDate", settings.LastCheckedDate));
                                        command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@LastFinishedDate", settings.LastFinishedDate));
                                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsRealizedActionReadonly", settings.IsRealizedActionReadonly));

                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                        command.ExecuteNonQuery();
                                    }
                                }
                                catch (Microsoft.Data.SqlClient.SqlException sqlError)
                                {
                                    new SqlDataExceptionHandlerSyncSettings().Analyze(sqlError, businessResult);
                                }
                            }
                        }

                        // Si la liste des fermes pour le panier n'est pas null alors on doit supprimer les enregistrements existants et insérer les fermes 
                        // passées en paramètre sinon on ne fait rien car cela signifie que le paramètre n'a pas été chargé
                        if (settings.SyncBasketFarmGroupIds != null)
                        {
                            // on supprime les enregistrements existants
                            using (var command = connectLocal.CreateSqlCommand(deleteSyncSettingsFarmGroup))
                            {
                                // This delete runs without a businessResult check and clears both
                                // baskets of the settings id.
                                command.Parameters.Clear();
                                command.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidParameter("@SyncSettingsId", settings.SettingsId));

                                command.ExecuteNonQuery();
                            }

                            // on insère les groupes de ferme
                            var insertResult = InsertSyncSettingFarmGroups(connectLocal, settings.SettingsId, settings.SyncBasketFarmGroupIds, false);
                            // A null SyncBasketFarmGroupIds skips the whole block. A null old
                            // basket only inserts nothing, because InsertSyncSettingFarmGroups
                            // accepts null.
                            businessResult.Merge(insertResult);

                            if (businessResult.IsSuccess)
                            {
                                // The old basket is inserted only when the new-basket insert
                                // succeeded.
                                insertResult = InsertSyncSettingFarmGroups(connectLocal, settings.SettingsId, settings.OldSyncBasketFarmGroupIds, true);
                                businessResult.Merge(insertResult);
                            }
                        }
                    }

                    // Finalisation de la transaction
                    if (!businessResult.HasViolations())
                    {
                        // The commit is gated on HasViolations rather than IsSuccess, as in Delete
                        // below.
                        transactionScope.Complete();
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlError)
                {
                    // A SQL error raised outside the inner handlers ends the loop. It is recorded,
                    // Complete is not reached, and the local connection is still released.
                    new SqlDataExceptionHandlerSyncSettings().Analyze(sqlError, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Suppression paramètres de synchro à partir des identifiants des organismes
        /// </summary>
        /// <param name="thirdIds">Identifiants des organismes à supprimer</param>
        /// <param name="connect">Le connect</param>
        /// <param name="businessResult">Résultat du business</param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Throws for a null list. An empty list passes, and the deletes then match no row.
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");

            // A null argument is replaced by a local result so the steps below can record into it.
            // The caller still holds null and sees none of it.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            Connect connectLocal = null;

            using (var transactionScope =
                Data.TransactionScopeHelper.GetNewTransactionScope(
                                                                   DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // Basket rows are deleted first through a join to their settings rows. Those
                    // settings rows must still exist for the join to find them, so running the
                    // settings delete first would leave the basket rows in place.
                    var deleteSyncSettingsFarmGroup =
                        @"DELETE SS_FG FROM PV.SyncSettings_FarmGroup SS_FG
INNER JOIN PV.SyncSettings SS ON (SS_FG.SyncSettingsId = SS.Id AND SS_FG.DomainId = SS.DomainId)
WHERE SS_FG.DomainId = @DomainId
AND SS.ThirdId IN (SELECT Id FROM @ThirdIds);";

                    // IN on ThirdId never matches NULL, so default rows always survive this
                    // delete.
                    var deleteSyncSettings =
                        @"DELETE PV.SyncSettings 
WHERE PV.SyncSettings.DomainId = @DomainId
AND PV.SyncSettings.ThirdId IN (SELECT Id FROM @ThirdIds);";

                    using (var command = connectLocal.CreateSqlCommand(deleteSyncSettingsFarmGroup))
                    {
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        // The ids are passed as a table-valued parameter, which the SQL reads with
                        // SELECT Id. The same binding is repeated for the second command.
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                        command.ExecuteNonQuery();
                    }

                    using (var command = connectLocal.CreateSqlCommand(deleteSyncSettings))
                    {
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                        command.ExecuteNonQuery();
                    }

                    // Suppression des TASKPVSettings (tâches suite à la mise à jour des mode d'exécution)
                    if (businessResult.IsSuccess)
                    {
                        // The thirds' task settings are removed in the same scope. This step is
                        // skipped when an earlier step has recorded a failure.
                        var deleteTaskPVSettings =
                            new TaskPVSettingDalService()
                                .DeleteTaskPVSettings(thirdIds, connectLocal);
                        businessResult.Merge(deleteTaskPVSettings);
                    }

                    // Commit the transaction
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlError)
                {
                    new SqlDataExceptionHandlerSyncSettings().Analyze(sqlError, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Suppression paramètres de synchro à partir des identifiants des groups de fermes
        /// </summary>
        /// <param name="farmGroupIds">Identifiants des groups de fermes à supprimer</param>
        /// <param name="connect">Le connect</param>
        /// <returns>Résultat du business</returns>
        public static BusinessResult DeleteFromFarmGroupIds(IEnumerable<Guid> farmGroupIds, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(farmGroupIds, "farmGroupIds");

            var result = new BusinessResult();

            // Uses the generic exception handler instead of the sync-settings one.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // Removes the given farm groups from every basket, new and old, of every settings
                // row in the current domain.
                var deleteSyncSettingsFarmGroup =
                    @"   DELETE PV.SyncSettings_FarmGroup
                                    WHERE FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
                                    AND DomainId = @DomainId;";

                using (var command = session.CreateSqlCommand(deleteSyncSettingsFarmGroup))
                {
                    command.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    // The value returned by ExecuteNonQuery is disposed at once; nothing from it
                    // is read.
                    using (command.ExecuteNonQuery())
                    {
                    }
                }

                // Completed without checking result, unlike the other sessions in this class.
                session.Complete();
            }

            return result;
        }
    }
}
