/*
 * Reads and writes farm filter settings, stored as one parent row in PV.FarmFilterSettings per
 * domain and optional third party, plus one PV.FarmFilterSettings_City row per selected city.
 * Every method works inside a TransactionScope and completes it only when businessResult holds no
 * violations, so a recorded error rolls back everything written in that call. Load and save get a
 * working connection from DalHelper.GetConnectLocal and hand it back in a finally block.
 * SqlExceptions are passed to SqlDataExceptionHandler, which records them in businessResult; the
 * load methods then return null. Saves replace a settings row's whole city list by deleting its
 * child rows and then inserting the new ones.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Data access for FarmFilterSettings that implements the SettingsBaseDalService overrides:
    /// single-level load and save, delete by third party, and the client-level load and save used
    /// during authentication, which also go through the sync services.
    /// </summary>
    public class FarmFilterSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Passed to SyncSqlQueryService when inserting or locking a parent row, so the sync
        /// context tags those operations with the farm filter settings concept.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.FarmFilterSettings;

        #region Public Methods
        /// <summary>
        /// Charge les paramétres de filtre des fermes depuis la base de données.
        /// </summary>
        /// <param name="level">Niveau de profil</param>
        /// <param name="thirdId">Tier sur lequel s'applique les paramétres</param>
        /// <param name="domainId">Domaine</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Contient les infos sur les erreurs retournées</param>
        /// <returns>Le paramétrage chargé</returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // The out parameter is assigned first, so the caller gets a result object even when
            // the method returns null from the catch block.
            businessResult = new BusinessResult();
            // Stays null when the query returns no row, so a missing parent row reaches the caller
            // as null and not as an empty settings object.
            FarmFilterSettings entity = null;

            Connect localConnect = null;
            
            // The join returns one row per city, all carrying the same parent Id. Only the first
            // row creates the entity; later rows only add their CityId to it.
            bool isFirst = true;
            Guid? citieId;

            // The scope option is chosen by DalHelper from the caller's connection. Disposing the
            // scope without Complete rolls back the work.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Whatever connection is obtained here is released in the finally block, which
                    // receives both the local connection and the caller's connection.
                    localConnect = DalHelper.GetConnectLocal(connect);

                    var sbCommands = new System.Text.StringBuilder();
                    // The LEFT OUTER JOIN keeps a parent that has no cities. That parent comes
                    // back as one row with a null CityId, which yields an entity with an empty
                    // CityIds list.
                    sbCommands.AppendLine(@"SELECT PV.FarmFilterSettings.Id as Id,
			                                      PV.FarmFilterSettings_City.CityId as CityId
                                                FROM PV.FarmFilterSettings
                                                LEFT OUTER JOIN PV.FarmFilterSettings_City ON PV.FarmFilterSettings_City.FarmFilterSettingsId = PV.FarmFilterSettings.Id");

                    // filtre sur le DomainId
                    sbCommands.AppendLine(@"				                              WHERE PV.FarmFilterSettings.DomainId = @DomainId");

                    // filtre sur le ThirdId uniquement si PVContextLevel est ThirdId
                    if (level == PVContextLevel.ThirdId && thirdId != null)
                    {
                        // The exact third-party row is read only when the level is ThirdId and an
                        // id is supplied. For example, level ThirdId with a null thirdId falls
                        // through to the IS NULL branch below.
                        sbCommands.AppendLine(@" AND PV.FarmFilterSettings.ThirdId = @ThirdId");
                    }
                    else
                    {
                        // Every other case reads only the domain-level row, whose ThirdId is NULL.
                        // AppendFormat is given no arguments here, so the text is appended
                        // unchanged.
                        sbCommands.AppendFormat(@" AND PV.FarmFilterSettings.ThirdId IS NULL;");
                    }

                    using (var command = localConnect.CreateSqlCommand(sbCommands.ToString()))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // @ThirdId is added whichever filter branch was built, even though only
                        // the ThirdId branch refers to it.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // lecture des paramétre du Filter / transformer le lecteur en entité .
                                if (isFirst)
                                {
                                    entity = new FarmFilterSettings();
                                    entity.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                    entity.CityIds = new List<string>();
                                    isFirst = false;
                                }

                                // A null CityId comes only from the outer join on a parent without
                                // cities, so it is skipped and adds nothing to the list. Other
                                // values are stored in the Guid's default string form.
                                citieId = SqlQueryService.GetNullableGuidFromDataReader(reader, "CityId");
                                if (citieId != null)
                                {
                                    entity.CityIds.Add(citieId.ToString());
                                }
                            }
                        }
                    }

                    // Nothing in the try block adds violations here, so the scope completes
                    // whenever the read succeeds.
                    if (!businessResult.HasViolations())
                    {
                        ts.Complete();
                    }
                }
                catch (SqlException exc)
                {
                    // Analyze d'abord l'erreur en cas de d'erreurs en rapport avec la base de données
                    new SqlDataExceptionHandler<FarmFilterSettings>().Analyze(exc, businessResult);
                    // A SQL failure returns null, not a partial entity. The finally block still
                    // releases the connection, and the scope is disposed without Complete.
                    return null;
                }
                // libère les ressources
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
            // The result is null when no parent row matched the domain and third-party filter.
            return entity;
        }

        /// <summary>
        /// Sauvegarde un paramétrage dans la base de données.
        /// </summary>
        /// <param name="level">Niveau de profil</param>
        /// <param name="thirdId">Tier sur lequel s'applique les paramétres</param>
        /// <param name="domainId">Domaine</param>
        /// <param name="settings">Paramétres à enregistrer</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Contient les infos sur les erreurs retournées</param>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId,
            SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            // A fresh result is created. Violations from the lookup, the insert or the lock are
            // all gathered here and decide whether the scope completes.
            businessResult = new BusinessResult();
            // param and settings refer to the same object. A settings instance of another type
            // makes this cast throw InvalidCastException.
            FarmFilterSettings param = (FarmFilterSettings)settings;

            Connect localConnect = null;

            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // The connection is obtained before the try block, so the finally block releases
                // only connections obtained from this line onward.
                localConnect = DalHelper.GetConnectLocal(connect);

                try
                {
                    // Remains null when no parent row exists, and that selects the insert branch
                    // below.
                    Guid? settingsId = null;

                    #region verifier si les paramètres sont déjà enregirtés .
                    // The existence check depends only on whether thirdId is given and ignores
                    // level, unlike LoadDataBaseSettings.
                    string sqlCommand = @"SELECT PV.FarmFilterSettings.Id
                                              FROM PV.FarmFilterSettings
                                              WHERE DomainId = @DomainId ";

                    // filtre sur le ThirdId uniquement si un tiers est donné
                    if (thirdId == null)
                    {
                        sqlCommand += " AND ThirdId IS NULL;";
                    }
                    else
                    {
                        sqlCommand += " AND ThirdId = @ThirdId;";
                    }

                    using (var command = localConnect.CreateSqlCommand(sqlCommand))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        // A lookup failure is recorded and execution continues with settingsId
                        // still null. The recorded violation keeps the scope from completing at
                        // the end.
                        try
                        {
                           using(SqlDataReader reader = command.ExecuteReader())
                            {
                                // If several parent rows match, the Id read last is the one kept.
                                while(reader.Read())
                                {
                                    settingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                }
                            }
                        }
                        catch (SqlException exc)
                        {
                            new SqlDataExceptionHandler<FarmFilterSettings>().Analyze(exc, businessResult);
                        }
                    }
                    #endregion

                    #region Si les paramétres n'existent pas on les insérrent
                    // A new parent row uses the SettingsId already carried by settings, so the
                    // caller must provide that id before saving.
                    if (settingsId == null)
                    {
                        sqlCommand = @"INSERT INTO PV.FarmFilterSettings(Id, ThirdId, DomainId)
                                        			VALUES(@Id, @ThirdId, @DomainId);";
                        using (var command = localConnect.CreateSqlCommand(sqlCommand))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));


                            try
                            {
                                // The sync context is attached to the command before it runs, so
                                // the insert is tied to SyncConcept.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                command.ExecuteNonQuery();
                            }
                            catch (SqlException exc)
                            {
                                new SqlDataExceptionHandler<FarmFilterSettings>().Analyze(exc, businessResult);
                            }
                        }
                    }
                    #endregion
                    else
                    {
                        // An existing row is locked through the sync context, keyed by the id
                        // found above, which the settings take for the city rows below. Violations
                        // from the lock go to businessResult and block the commit.
                        settings.SettingsId = settingsId.Value;
                        SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.FarmFilterSettings", 
                            new List<TableKeyColumn>() { new TableKeyColumn() { Name = "Id", Value = settings.SettingsId.ToString() } }, 
                            localConnect, businessResult);
                    }

                    #region Suppression des paramètres déjà insérrés pour le DomainId
                    // The city rows are replaced as a whole: delete every row for this settings id
                    // and domain, then insert the current list. For a newly inserted parent this
                    // delete removes nothing.
                    sqlCommand = @"DELETE FROM PV.FarmFilterSettings_City
                                            WHERE PV.FarmFilterSettings_City.FarmFilterSettingsId = @SettingsId
                                            AND PV.FarmFilterSettings_City.DomainId = @DomainId;";

                    using (var command = localConnect.CreateSqlCommand(sqlCommand))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", settings.SettingsId));

                        command.ExecuteNonQuery();
                    }
                    #endregion

                    #region Insertion des paramètres dans la base
                    // A null or empty CityIds list leaves the parent without city rows, and a
                    // later load returns it with an empty list.
                    if (param.CityIds != null && param.CityIds.Any())
                    {
                        sqlCommand = @"INSERT INTO PV.FarmFilterSettings_City(FarmFilterSettingsId, CityId, DomainId)
                                                VALUES (@SettingsId, @CityId, @DomainId);";
                        // One command serves every city, and its parameters are cleared on each
                        // pass. A cityId that is not a valid Guid makes new Guid throw
                        // FormatException, which is not caught here, so the scope rolls back.
                        using (var command = localConnect.CreateSqlCommand(sqlCommand))
                        {
                            foreach (string cityId in param.CityIds)
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CityId", new Guid(cityId)));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", settings.SettingsId));
                                command.ExecuteNonQuery();

                            }
                        }
                    }
                    #endregion

                    // Completes only if the lookup, the insert and the lock recorded no violation.
                    // Otherwise the parent insert and the city changes all roll back together.
                    if (!businessResult.HasViolations())
                    {
                        ts.Complete();
                    }
                }
                catch (SqlException exc)
                {
                    // SQL failures in the delete or the city inserts end up here. The scope is not
                    // completed, so any earlier writes in this call roll back.
                    new SqlDataExceptionHandler<FarmFilterSettings>().Analyze(exc, businessResult);
                }
                // libère les ressources
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }

        /// <summary>
        /// Supprime les paramétrages associés a la liste de tiers donnée
        /// </summary>
        /// <param name="thirdIds">Id des tiers</param>
        /// <param name="connect">La connexion</param>
        /// <param name="businessResult">Les erreurs rencontrées</param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // The arguments are checked before any transaction or command is created.
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(connect, "connect");

            // RequiresNew runs these deletes in their own transaction, apart from any ambient one.
            // The caller's connection is used directly, and this method does not release it.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    string sqlCommand;

                    #region Suppression des enfants
                    // Child rows are deleted first and found through their parents' ThirdId,
                    // because that lookup would find nothing once the parents were deleted.
                    sqlCommand = @" DELETE PV.FarmFilterSettings_City
                                  WHERE PV.FarmFilterSettings_City.DomainId = @DomainId
                                  AND PV.FarmFilterSettings_City.FarmFilterSettingsId IN (Select id FROM PV.FarmFilterSettings
                                                                                            WHERE PV.FarmFilterSettings.ThirdId IN (Select id from @thirdIds));";

                    using (var command = connect.CreateSqlCommand(sqlCommand))
                    {
                        command.Parameters.Clear();
                        // The domain parameter is built without an explicit domain, unlike the
                        // load and save methods, which receive domainId.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The third-party ids are passed as a table-valued parameter and read
                        // through its id column. An empty list deletes nothing, and rows whose
                        // ThirdId is NULL never match the IN filter.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        command.ExecuteNonQuery();
                    }
                    #endregion

                    #region Suppression dans la table parente
                    sqlCommand = @" DELETE PV.FarmFilterSettings 
                                                  WHERE PV.FarmFilterSettings.DomainId = @DomainId
                                                  AND PV.FarmFilterSettings.ThirdId IN (Select id FROM @thirdIds);";

                    using (var command = connect.CreateSqlCommand(sqlCommand))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        command.ExecuteNonQuery();
                    }
                    #endregion

                    // businessResult comes from the caller and is not reset here, so a violation
                    // already recorded before this call also stops the scope from completing.
                    if (!businessResult.HasViolations())
                    {
                        ts.Complete();
                    }
                }
                catch (SqlException exc)
                {
                    new SqlDataExceptionHandler<FarmFilterSettings>().Analyze(exc, businessResult);
                }
            }
        }

        #region methodes utilisées lors de l'authentification

        /// <summary>
        /// Charge les paramétrages de filtre des fermes pour un DomainId donné.
        /// </summary>
        /// <param name="filterBase">Le filtre d'informations</param>
        /// <param name="thirdId">Id du tier / user</param>
        /// <param name="connect">La connexion</param>
        /// <param name="businessResult">Les erreurs rencontrées</param>
        /// <returns>La collection de paramétres</returns>
        /// <remarks>
        /// Charge les paramétrages de filtre des fermes depuis la base de données.
        /// 
        /// NORMALEMENT IL N y a PAS DE PARAMETRE CLIENT / UTILISATEUR POUR CETTE SETTINGS;
        /// Les thirdId du service contexte sont null
        /// </remarks>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // Only filterBase is checked for null. thirdId may be null or empty, and both cases
            // are handled below.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");

            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.FarmFilterSettings);

            businessResult = new BusinessResult();

            SettingsBaseCollection settingsBases = new SettingsBaseCollection();
            FarmFilterSettings entity = null;

            Connect localConnect = null;

            Guid? citieId;
            // The domain comes from the current service context, not from a parameter.
            int domainId = ServiceContext.Current.DomainId;
            // The sync action is read once and decides below whether the context's last added or
            // updated entity id is cleared.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);

                    // The query returns the third party's rows together with the domain-level rows
                    // whose ThirdId is NULL. The @SELECT, @FROM and @WHERE markers are part of the
                    // text passed to SqlQueryService.CompleteQuery with the table name and key
                    // column before the reader runs.
                    string sqlCommand = @"@SELECT
                                                    PV.FarmFilterSettings.Id as Id,
			                                        PV.FarmFilterSettings_City.CityId as CityId,
                                                    PV.FarmFilterSettings.ThirdId
                                                @FROM
                                                    PV.FarmFilterSettings
                                                    LEFT OUTER JOIN PV.FarmFilterSettings_City ON (PV.FarmFilterSettings_City.FarmFilterSettingsId = PV.FarmFilterSettings.Id AND PV.FarmFilterSettings_City.DomainId = PV.FarmFilterSettings.DomainId)
				                                @WHERE
                                                    PV.FarmFilterSettings.DomainId = @DomainId
                                                    AND
                                                    (PV.FarmFilterSettings.ThirdId = @ThirdId
                                                    OR
                                                    PV.FarmFilterSettings.ThirdId IS NULL) ; ";

                    using (var command = localConnect.CreateSqlCommand(sqlCommand))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        // Guid.Empty is treated like null. With a NULL @ThirdId the equality test
                        // never matches, so only domain-level rows come back.
                        if (thirdId != null && thirdId.Value != Guid.Empty)
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        else
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));

                        if (filterBase.FilterInfoLevels == FilterInfoLevels.FarmFilterSettings)
                        {
                            // renvoyer aucune info lors d'un ajout / modification
                            if (syncAction == SyncAction.Added)
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            // The same clearing applies to the last updated entity id when the
                            // sync action is Updated.
                            if (syncAction == SyncAction.Updated)
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }

                        // Runs after every parameter and sync context value is set, and before the
                        // reader executes.
                        SqlQueryService.CompleteQuery(command, "PV.FarmFilterSettings", "Id");

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // lecture des paramétre du Filter / transformer le lecteur en entité .

                                var rowSettingsId = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
                                // The rows are grouped by parent Id. For example, parent A with
                                // cities C1 and C2 returns two rows: the first creates A with
                                // [C1], and the second finds A and adds C2.
                                entity = settingsBases.Find(item => item.SettingsId == rowSettingsId) as FarmFilterSettings;
                                if (entity == null)
                                {
                                    entity = new FarmFilterSettings();
                                    entity.SettingsId = rowSettingsId;

                                    entity.CityIds = new List<string>();
                                }

                                citieId = SqlQueryService.GetNullableGuidFromDataReader(reader, "CityId");

                                if (citieId != null)
                                {
                                    entity.CityIds.Add(citieId.ToString());
                                }

                                // The thirdId parameter is reused to hold this row's ThirdId. That
                                // is safe because the query parameters were already built from its
                                // original value.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");
                                if (thirdId != null && thirdId.Value != Guid.Empty)
                                {
                                    // A NULL or empty ThirdId leaves the entity's ThirdId at its
                                    // default, which marks a domain-level row.
                                    entity.ThirdId = thirdId.Value;
                                }
                                // n'ajouter le paramètre que s'il n'est pas déjà dans la liste des résultats
                                if (settingsBases.Find(item => item.SettingsId == entity.SettingsId && (item as FarmFilterSettings).ThirdId == entity.ThirdId) == null)
                                    settingsBases.Add(entity);
                            }
                        }
                    }
                    // Nothing in the try block adds violations, so the scope completes whenever
                    // the read succeeds.
                    if (!businessResult.HasViolations())
                    {
                        ts.Complete();
                    }
                }
                catch (SqlException exc)
                {
                    // Analyze d'abord l'erreur en cas de d'erreurs en rapport avec la base de données
                    new SqlDataExceptionHandler<FarmFilterSettings>().Analyze(exc, businessResult);
                    // A SQL failure returns null instead of a partly filled collection. The
                    // connection is still released in the finally block.
                    return null;
                }
                // libère les ressources
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
            // Holds one entity per distinct settings id and ThirdId, each with all its cities, or
            // an empty collection when no row matched.
            return settingsBases;
        }

        /// <summary>
        /// Sauvegarde la collection de paramétrages donnée dans la base de données
        /// </summary>
        /// <param name="settingsBases">Collections des paramétrages</param>
        /// <param name="connect">La connexion</param>
        /// <param name="businessResult">Contient les infos sur les erreurs retournées</param>
        /// <remarks>
        /// NORMALEMENT IL N y a PAS DE PARAMETRE CLIENT / UTILISATEUR POUR CETTE SETTINGS; 
        /// Les thirdId du service contexte sont null
        /// </remarks>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // The collection must be non-null. An empty collection writes nothing, and the scope
            // completes.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
            businessResult = new BusinessResult();

            Connect localConnect = null;
            // The sync action is read once and applies to every item in the collection.
            var syncAction = SyncSqlQueryService.GetSyncAction();

            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);
                    // The explicit loop variable type casts each element, so an element that is
                    // not a FarmFilterSettings throws InvalidCastException.
                    foreach (FarmFilterSettings param in ((IEnumerable<SettingsBase>)settingsBases))
                    {
                        // Null entries are skipped without recording a violation.
                        if (param != null)
                        {
                            string sqlCommand;

                            #region Si les paramétres n'existent pas on les insérrent
                            // The condition holds only when the action is Added. For any other
                            // action no parent row is inserted, and only the item's city rows are
                            // rewritten.
                            if (syncAction != SyncAction.Updated && syncAction == SyncAction.Added)
                            {
                                try
                                {
                                    sqlCommand = @"INSERT INTO PV.FarmFilterSettings(
                                                                        Id,
                                                                        ThirdId,
                                                                        DomainId)
                                        			                VALUES(
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId);";
                                    using (var command = localConnect.CreateSqlCommand(sqlCommand))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", param.SettingsId));
                                        // An empty ThirdId is stored as NULL, which
                                        // LoadAllClientLevelsSettings reads back as a domain-level
                                        // row.
                                        if (param.ThirdId != Guid.Empty)
                                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", param.ThirdId));
                                        else
                                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));

                                        // The sync context is attached before the insert runs, so
                                        // the new row is tied to SyncConcept.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                        command.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException exc)
                                {
                                    // A failed parent insert is recorded, and processing goes on
                                    // to the city rows. The recorded violation keeps the whole
                                    // batch from completing.
                                    new SqlDataExceptionHandler<FarmFilterSettings>().Analyze(exc, businessResult);
                                }
                            }
                            #endregion

                            #region Suppression des paramètres déjà insérrés pour le DomainId
                            // The same replace pattern as SaveDataBaseSettings, applied to each
                            // item by its SettingsId in the context domain.
                            sqlCommand = @"DELETE FROM PV.FarmFilterSettings_City
                                                    WHERE
                                                        PV.FarmFilterSettings_City.FarmFilterSettingsId = @SettingsId
                                                        AND
                                                        PV.FarmFilterSettings_City.DomainId = @DomainId ;";
                            using (var command = localConnect.CreateSqlCommand(sqlCommand))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", param.SettingsId));
                                command.ExecuteNonQuery();
                            }
                            #endregion

                            #region Insertion des paramètres dans la base
                            // A null or empty CityIds leaves the item with no city rows after the
                            // delete above.
                            if (param.CityIds != null && param.CityIds.Any())
                            {
                                sqlCommand = @"INSERT INTO PV.FarmFilterSettings_City(
                                                        FarmFilterSettingsId,
                                                        CityId,
                                                        DomainId)
                                                   VALUES (
                                                            @SettingsId,
                                                            @CityId,
                                                            @DomainId);";
                                // One command is reused for all cities of the item. A cityId that
                                // is not a Guid throws FormatException, which escapes the
                                // SqlException handlers and rolls back the scope.
                                using (var command = localConnect.CreateSqlCommand(sqlCommand))
                                {
                                    foreach (string cityId in param.CityIds)
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CityId", new Guid(cityId)));
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", param.SettingsId));
                                        command.ExecuteNonQuery();
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                    // The scope is completed once for the whole collection, so a violation from
                    // any item rolls back every item.
                    if (!businessResult.HasViolations())
                    {
                        ts.Complete();
                    }
                }
                catch (SqlException exc)
                {
                    // Analyze d'abord l'erreur en cas de d'erreurs en rapport avec la base de données
                    new SqlDataExceptionHandler<FarmFilterSettings>().Analyze(exc, businessResult);
                }
                // libère les ressources
                finally
                {
                    // Runs on success and on SQL failure alike, and releases the connection
                    // obtained at the start of the try block.
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }
        #endregion

        #endregion
    }
}
