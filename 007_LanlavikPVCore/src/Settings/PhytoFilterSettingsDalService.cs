/*
 * Reads and writes phyto filter settings: parent rows in PV.PhytoFilterSettings, keyed by domain
 * and an optional third, and child rows in PV.PhytoFilterSettings_SupplyKind that hold the
 * selected supply kind ids. The load methods join the two tables and fold consecutive rows sharing
 * an Id into one PhytoFilterSettings, whose PhytoKinds list collects the non-null kind ids. The
 * save methods find or insert the parent row, then replace its kinds by deleting them all and
 * inserting the current list. Every method works inside a TransactionScope, passes SqlException to
 * a SqlDataExceptionHandler with the BusinessResult, and completes the scope only when that result
 * holds no violations. Delete uses the caller's connect in a new independent transaction; the
 * others take a local connection from DalHelper and release it in finally.
 */
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Transactions;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Supply.Seed;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Enregistrement dans une table de base de données des réglages de l'écran Paramètres pour les phyto.
    /// </summary>
    public class PhytoFilterSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Concept handed to SyncSqlQueryService when a PV.PhytoFilterSettings row is inserted or
        /// locked by the save methods.
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.PhytoFilterSettings; } }

        /// <summary>
        /// Load the PhytoFilterSettings
        /// </summary>
        /// <param name="thirdId">Id du tiers</param>
        /// <param name="domainId">Id du domaine</param>
        /// <param name="connect">Classe qui ouvre une connection avec la base.</param>
        /// <param name="businessResult">Liste des erreurs et violations</param>
        /// <returns>Instance contenant les donnees sur les eléments filtres pour plus lors des sélections de phytos.</returns>
        public override SettingsBase LoadDataBaseSettings(
            PVContextLevel level,
            Guid? thirdId,
            Int32 domainId,
            Connect connect,
            out BusinessResult businessResult)
        {
            // Returns null in two cases, when no settings row matches and after a SqlException, so
            // callers tell them apart through businessResult. A Client level with a third id reads
            // that third's row. Any other call, including Client without a third id, reads only
            // the domain-wide row whose ThirdId is NULL.
            businessResult = new BusinessResult();
            // Stays null until a row is read; whatever it holds after the loop is returned.
            PhytoFilterSettings phytoFilterSettings = null;
            Connect l_connect = null;

            // Using est nécessaire car le TS qui vient de la couche service contient une erreur alors que l'on est dans une 
            // exception catchée, car la récupération de l'info se fait en deux temps
            // GERE-25005:
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {

                    // DalHelper chooses the connection to use from the caller's connect, and the
                    // finally block passes both back to DisposeConnectLocal.
                    l_connect = DalHelper.GetConnectLocal(connect);

                    // Si le niveau est un tier on recupere les filtres de ce tier 
                    String query = @"SELECT Id,
                                                    SupplyKindId
                                      			    FROM PV.PhytoFilterSettings
                                                    LEFT OUTER JOIN PV.PhytoFilterSettings_SupplyKind 
                                                        ON (PV.PhytoFilterSettings.Id = PV.PhytoFilterSettings_SupplyKind.PhytoFilterSettingsId AND 
                                                            PV.PhytoFilterSettings.DomainId = @DomainId ) 
				                                WHERE PV.PhytoFilterSettings.DomainId = @DomainId";

                    // This test must match the one guarding the @ThirdId parameter below, because
                    // the query names @ThirdId only when this branch appends it.
                    if (level == PVContextLevel.Client && thirdId.HasValue)
                    {
                        query += @" AND PV.PhytoFilterSettings.ThirdId = @ThirdId";
                    }
                    else
                    {
                        // The domain-wide row is stored with a NULL ThirdId; a plain equality test
                        // against NULL would match nothing, hence IS NULL.
                        query += @" AND PV.PhytoFilterSettings.ThirdId IS NULL;";
                    }

                    using (var command = l_connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();

                        // A single @DomainId parameter serves both the join condition and the
                        // WHERE clause.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        if (level == PVContextLevel.Client && thirdId.HasValue)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        }

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Guid.Empty means that no settings object has been started yet. If a
                            // stored Id equalled Guid.Empty, no object would be created, which is
                            // why the add below also checks for null.
                            Guid currentSettingId = Guid.Empty;
                            Guid settingId;

                            while (reader.Read())
                            {
                                settingId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                // Each settings row comes back once per kind, and a new object is
                                // started whenever the Id changes. Example: rows
                                // (A,3),(A,7),(B,NULL) build A with [3,7], then B with an empty
                                // list, and B is the one returned.
                                if (settingId != currentSettingId)
                                {
                                    phytoFilterSettings = new PhytoFilterSettings();
                                    phytoFilterSettings.SettingsId = settingId;
                                    currentSettingId = phytoFilterSettings.SettingsId;
                                    phytoFilterSettings.PhytoKinds = new List<Int32>();
                                }
                                // SupplyKindId is NULL when the outer join found no kind, so such
                                // a settings row yields an object with an empty PhytoKinds list.
                                Int32? phytoKindId = SqlQueryService.GetNullableIntFromDataReader(reader, "SupplyKindId");
                                if (phytoKindId.HasValue && phytoFilterSettings != null)
                                {
                                    phytoFilterSettings.PhytoKinds.Add((Int32)phytoKindId);
                                }
                            }
                        }
                    }

                    // An uncompleted TransactionScope rolls back when disposed, so the scope
                    // commits only when businessResult has no violations.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // The SQL error is recorded in businessResult. Returning from inside the using
                    // leaves the scope uncompleted, and the finally block still releases the
                    // connection.
                    new SqlDataExceptionHandler<PhytoFilterSettings>().Analyze(e, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(l_connect, connect);
                }
            }
            // Holds the last settings object built, or null if the query returned no row.
            return phytoFilterSettings;
        }

        /// <summary>
        /// On sauvegarde les règlages.
        /// </summary>
        /// <param name="thirdId"></param>
        /// <param name="domainId"></param>
        /// <param name="settings">Les réglages sauvegardés</param>
        /// <param name="businessResult">Liste des erreurs et violations</param>
        /// <param name="connect">Classe qui ouvre une connection avec la base.</param>
        public override void SaveDataBaseSettings(
            PVContextLevel level,
            Guid? thirdId,
            Int32 domainId,
            SettingsBase settings,
            Connect connect,
            out BusinessResult businessResult)
        {
            // An insert gives the new row the Id already in settings.SettingsId. An update
            // overwrites settings.SettingsId with the existing row's Id, so the caller's object is
            // changed. Here, whether thirdId has a value is all that picks the third's row or the
            // domain-wide row.
            businessResult = new BusinessResult();

            // The cast throws InvalidCastException when settings is another SettingsBase type, and
            // that exception is not caught here.
            PhytoFilterSettings phytoFilterSettings = (PhytoFilterSettings)settings;

            // Despite its name, this receives the Id of an existing PV.PhytoFilterSettings row. It
            // stays null when none matches, and that selects the insert path.
            Guid? associatedThirdId = null;

            Connect l_connect = null;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // The local connection is obtained before the try, so a failure here skips the
                // finally that releases it.
                l_connect = DalHelper.GetConnectLocal(connect);
                try
                {
                    // Tentative de récupération de l'identifiant de la colonne pour savoir si on doit faire une mise à jour ou une création.
                    String query = @"SELECT PV.PhytoFilterSettings.Id
                                                    FROM PV.PhytoFilterSettings                                                    
                                                    WHERE DomainId = @DomainId ";
                    // A null thirdId targets the domain-wide row. An equality test with a NULL
                    // parameter matches nothing, so IS NULL is written out.
                    if (!thirdId.HasValue)
                    {
                        query += " AND ThirdId IS NULL;";
                    }
                    else
                    {
                        query += " AND ThirdId = @ThirdId;";
                    }

                    using (var command = l_connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // @ThirdId is bound in both branches; the IS NULL text simply does not
                        // refer to it.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        // A SqlException from this lookup is recorded and processing goes on.
                        // associatedThirdId then stays null and the insert path runs. If the
                        // handler recorded a violation, the scope is not completed at the end.
                        try
                        {
                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                // If several rows match, the Id of the last one read is kept.
                                while (dataReader.Read())
                                {
                                    associatedThirdId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                }
                            }
                        }
                        catch (SqlException e)
                        {
                            new SqlDataExceptionHandler<PhytoFilterSettings>().Analyze(e, businessResult);
                        }
                    }

                    if (!associatedThirdId.HasValue)
                    {
                        // New parent row built from the settings object's own Id, the given third
                        // (or NULL) and the domain.
                        query = @"INSERT INTO PV.PhytoFilterSettings(Id, ThirdId, DomainId)
                                        			VALUES(@Id, @ThirdId, @DomainId);";
                        using (var command = l_connect.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", phytoFilterSettings.SettingsId));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                            try
                            {
                                // The sync context for SyncConcept is applied to the command
                                // before the insert runs.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException e)
                            {
                                new SqlDataExceptionHandler<PhytoFilterSettings>().Analyze(e, businessResult);
                            }
                        }
                    }
                    else
                    {
                        // Verrou synchro si mise à jour
                        phytoFilterSettings.SettingsId = associatedThirdId.Value;
                        // The existing row's Id was copied into the object just above, so the kind
                        // rows below attach to that row. The row is then locked through the sync
                        // service keyed on that Id, with businessResult passed along.
                        SyncSqlQueryService.LockRecordWithSyncContext(
                            SyncConcept,
                            "PV.PhytoFilterSettings",
                            new List<TableKeyColumn> { new TableKeyColumn() { Name = "Id", Value = phytoFilterSettings.SettingsId.ToString() } },
                            l_connect,
                            businessResult);
                    }

                    // Every kind row of this settings Id is deleted and then reinserted from
                    // PhytoKinds, so the stored list ends up equal to the object's list. Example:
                    // stored [1,2], object [2,5]; both stored rows are deleted, then 2 and 5 are
                    // inserted.
                    query = @"DELETE FROM PV.PhytoFilterSettings_SupplyKind
                                                WHERE PhytoFilterSettingsId = @SettingsId;";
                    using (var command = l_connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", phytoFilterSettings.SettingsId));
                        // This statement has no inner catch, so a SqlException here jumps to the
                        // outer handler and skips the inserts.
                        command.ExecuteNonQuery();
                    }

                    // Kinds are inserted against phytoFilterSettings.SettingsId, which on update
                    // has taken the id of the existing row found above.
                    if (phytoFilterSettings.PhytoKinds != null && phytoFilterSettings.PhytoKinds.Count > 0)
                    {
                        // A null or empty PhytoKinds leaves the settings row with no kinds once
                        // the delete above has run.
                        query = @"INSERT INTO PV.PhytoFilterSettings_SupplyKind(PhytoFilterSettingsId, SupplyKindId, DomainId)
                                                VALUES  (@SettingsId, @SupplyKindId, @DomainId);";
                        // One command is reused: its parameters are cleared and rebound for each
                        // kind, giving one INSERT per entry. A kind id listed twice is sent twice.
                        using (var command = l_connect.CreateSqlCommand(query))
                        {
                            foreach (Int32 phytoKind in phytoFilterSettings.PhytoKinds)
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", phytoFilterSettings.SettingsId));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", phytoKind));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                                command.ExecuteNonQuery();
                            }
                        }
                    }

                    // Errors caught by the inner handlers do not stop the method; they only
                    // prevent this Complete if they recorded a violation.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandler<PhytoFilterSettings>().Analyze(e, businessResult);
                }
                finally
                {
                    // The local connection is released whether the save succeeded or not; the
                    // caller's own connect is passed so DalHelper can tell the two apart.
                    DalHelper.DisposeConnectLocal(l_connect, connect);
                }
            }
        }

        /// <summary>
        /// Supprime l'ensemble des réglages des tiers contenus dans la liste tierIds en base de données
        /// </summary>
        /// <param name="thirdIds">Identifiant des tiers, dont les settings d'écran doivent être supprimés dans la base de données</param>
        /// <param name="connect">Connect à utiliser pour la connection base de donnée</param>
        /// <param name="businessResult">Contient la liste des éventuelles verions avec la base qui on eu lieue durant l'exécution de la méthode.</param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Null arguments are rejected before any transaction opens.
            ParameterHelper.CheckNullParameter(thirdIds, nameof(thirdIds));
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));
            ParameterHelper.CheckNullParameter(connect, nameof(connect));

            // RequiresNew runs both deletes in their own transaction, independent of any ambient
            // one, on the caller's connect rather than a local connection.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    // Kind rows go first. Their subquery finds the settings Ids through the parent
                    // rows, which the second statement then removes.
                    string query = @"DELETE FROM PV.PhytoFilterSettings_SupplyKind
                                            WHERE PhytoFilterSettingsId IN (SELECT Id
                                                    FROM PV.PhytoFilterSettings 
                                                    WHERE PV.PhytoFilterSettings.DomainId = @DomainId
                                                    AND PV.PhytoFilterSettings.ThirdId IN (Select id FROM @thirdIds)
                                                );";

                    using (var command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // The domain parameter comes from CreateDomainIdParameter, which takes no
                        // argument, rather than from a domainId passed in.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The third ids travel as one table-valued parameter, so a list of any
                        // length needs a single statement; an empty list matches no rows.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        command.ExecuteNonQuery();
                    }

                    // Only third-level rows are removed; a NULL ThirdId never satisfies IN, so
                    // domain-wide settings survive.
                    query = @" DELETE PV.PhytoFilterSettings 
                                  WHERE PV.PhytoFilterSettings.DomainId = @DomainId
                                  AND PV.PhytoFilterSettings.ThirdId IN (Select id FROM @thirdIds);";

                    using (var command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        command.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // The error goes into the caller's businessResult. Nothing is rethrown, and
                    // the scope is left uncompleted, so neither delete is kept.
                    new SqlDataExceptionHandler<SeedFilterSettings>().Analyze(e, businessResult);
                }
            }
        }

        /// <summary>
        /// Load toutes les instances de PhytoFilterSettings
        /// </summary>
        /// <param name="filterBase">le filtre qui permet de charger des PhytoFilterSettings avec les filtres appropriés.</param>
        /// <param name="thirdId">Id du tiers</param>
        /// <param name="connect">Classe qui ouvre une connection avec la base.</param>
        /// <param name="businessResult">Liste des erreurs et violations</param>
        /// <returns>Instance contenant les donnees sur les eléments filtrés pour plus lors des sélections de phytos.</returns>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(
            FilterBase filterBase,
            Guid? thirdId,
            Connect connect,
            out BusinessResult businessResult)
        {
            // filterBase must be non-null; CheckSyncNullParameter is then told whether filterBase
            // is in Pagination mode.
            ParameterHelper.CheckNullParameter(filterBase, nameof(filterBase));
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.Pagination);
            businessResult = new BusinessResult();

            // The collection is returned even when it is empty; null is returned only after a
            // SqlException.
            SettingsBaseCollection settings = new SettingsBaseCollection();
            PhytoFilterSettings phytoFilterSettings = null;
            Connect l_connect = null;

            // The domain comes from the current service context, not from a parameter.
            int domainId = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.DomainId;
            // The sync action is read once and used below to decide which last entity id to reset
            // when paginating.
            var syncAction = SyncSqlQueryService.GetSyncAction();

            // Using est nécessaire car le TS qui vient de la couche service contient une erreur alors que l'on est dans une 
            // exception catchée, car la récupération de l'info se fait en deux temps
            // GERE-25005:
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    l_connect = DalHelper.GetConnectLocal(connect);

                    // Si le niveau est un tier on recupere les filtres de ce tier 
                    String query = @"@SELECT
                                                    PV.PhytoFilterSettings.Id,
                                                    PV.PhytoFilterSettings_SupplyKind.SupplyKindId,
                                                    PV.PhytoFilterSettings.ThirdId
                                      			 @FROM
                                                    PV.PhytoFilterSettings
                                                    LEFT OUTER JOIN PV.PhytoFilterSettings_SupplyKind ON (PV.PhytoFilterSettings.Id = PV.PhytoFilterSettings_SupplyKind.PhytoFilterSettingsId AND PV.PhytoFilterSettings.DomainId = PV.PhytoFilterSettings_SupplyKind.DomainId ) 
				                                 @WHERE
                                                    PV.PhytoFilterSettings.DomainId = @DomainId
                                                    AND
                                                    (PV.PhytoFilterSettings.ThirdId = @ThirdId
                                                    OR
                                                    PV.PhytoFilterSettings.ThirdId IS NULL) ; ";

                    // The text carries @SELECT, @FROM and @WHERE markers and goes through
                    // SqlQueryService.CompleteQuery with the table and key column before it runs.
                    // It returns the domain-wide rows together with the given third's rows. Unlike
                    // the single load, the join also matches the kind row's DomainId.
                    using (var command = l_connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        // A null or empty third id is bound as NULL. Under SQL NULL comparison,
                        // ThirdId = @ThirdId then matches nothing, and only domain-wide rows come
                        // back.
                        if (thirdId != null && thirdId != Guid.Empty)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }

                        else
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                        }

                        // In Pagination mode the sync context's last added id, or its last updated
                        // id, chosen by the current sync action, is set to the empty Guid text
                        // before CompleteQuery.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.Pagination)
                        {
                            if (syncAction == SyncAction.Add)
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            if (syncAction == SyncAction.Update)
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }

                        // CompleteQuery receives the command with parameters already bound and the
                        // sync context already adjusted.
                        SqlQueryService.CompleteQuery(command, "PV.PhytoFilterSettings", "Id");

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            Guid currentSettingId = Guid.Empty;
                            Guid settingId;

                            while (reader.Read())
                            {
                                // Row Ids are read through SyncSqlQueryService.GetEntityId, not
                                // through the plain Guid reader used by the single load.
                                settingId = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
                                // Same grouping as the single load: a change of Id starts a new
                                // object with an empty kind list.
                                if (settingId != currentSettingId)
                                {
                                    phytoFilterSettings = new PhytoFilterSettings();
                                    phytoFilterSettings.SettingsId = settingId;
                                    currentSettingId = phytoFilterSettings.SettingsId;
                                    phytoFilterSettings.PhytoKinds = new List<Int32>();
                                }
                                Int32? phytoKindId = SqlQueryService.GetNullableIntFromDataReader(reader, "SupplyKindId");
                                if (phytoKindId.HasValue)
                                {
                                    phytoFilterSettings.PhytoKinds.Add((Int32)phytoKindId);
                                }

                                // The thirdId parameter is reused to hold each row's ThirdId. A
                                // NULL or empty value leaves the object's ThirdId as it was.
                                thirdId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");
                                if (thirdId != null && thirdId != Guid.Empty)
                                {
                                    phytoFilterSettings.ThirdId = thirdId.Value;
                                }

                                // Each new object is added once. Later rows of the same Id find it
                                // already present and only extend its PhytoKinds through the
                                // shared reference. Example: rows (A,1,T),(A,4,T),(B,NULL,NULL)
                                // give A with kinds [1,4] and ThirdId T, then B with no kinds.
                                if (settings.Find(item => item.SettingsId == phytoFilterSettings.SettingsId && (item as PhytoFilterSettings).ThirdId == phytoFilterSettings.ThirdId) == null)
                                { settings.Add(phytoFilterSettings); }
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandler<PhytoFilterSettings>().Analyze(e, businessResult);
                    // After a SqlException the method returns null rather than the partly filled
                    // collection.
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(l_connect, connect);
                }
            }
            // Holds one entry per settings Id and third pair, in the order the rows were read.
            return settings;
        }

        /// <summary>
        /// On sauvegarde les règlages.
        /// </summary>
        /// <param name="settingsBases">Les réglages sauvegardés</param>
        /// <param name="businessResult">Liste des erreurs et violations</param>
        /// <param name="connect">Classe qui ouvre une connection avec la base.</param>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // A null collection is rejected; null elements inside it are skipped by the check in
            // the loop.
            ParameterHelper.CheckNullParameter(settingsBases, nameof(settingsBases));
            businessResult = new BusinessResult();

            string query;
            Connect l_connect = null;
            // The sync action decides whether parent rows are written. Only Add inserts one; any
            // other action leaves PV.PhytoFilterSettings untouched and only rewrites the kind
            // rows.
            var syncAction = SyncSqlQueryService.GetSyncAction();

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    l_connect = DalHelper.GetConnectLocal(connect);
                    // foreach casts each element to PhytoFilterSettings. An element of another
                    // type throws InvalidCastException, which the SqlException catch does not
                    // handle.
                    foreach (PhytoFilterSettings phytoFilterSettings in settingsBases)
                    {
                        #region Supprime Settings
                        if (phytoFilterSettings != null)
                        {
                            if (syncAction != SyncAction.Update)
                            {
                                // Si on est en création alors on fait un insert dans la base
                                if (syncAction == SyncAction.Add)
                                {
                                    // An insert failure is recorded, and the loop still goes on to
                                    // rewrite the kind rows of the same item.
                                    try
                                    {
                                        query = @"INSERT INTO PV.PhytoFilterSettings(
                                                                        Id,
                                                                        ThirdId,
                                                                        DomainId)
                                        			                VALUES(
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId);";

                                        using (var command = l_connect.CreateSqlCommand(query))
                                        {
                                            command.Parameters.Clear();
                                            // The domain here comes from CreateDomainIdParameter,
                                            // not from the settings object.
                                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", phytoFilterSettings.SettingsId));
                                            // An empty ThirdId is stored as NULL, which makes the
                                            // row domain-wide.
                                            if (phytoFilterSettings.ThirdId != Guid.Empty)
                                            {
                                                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", phytoFilterSettings.ThirdId));
                                            }
                                            else
                                            {
                                                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                            }

                                            // The sync context for SyncConcept is applied to the
                                            // command before the parent row is inserted.
                                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                    catch (SqlException e)
                                    {
                                        new SqlDataExceptionHandler<PhytoFilterSettings>().Analyze(e, businessResult);
                                    }
                                }
                            }

                            // On fait une suppression des supplyKind qui sont associés au seetings dans la base lors d'une modification d'encours pour enlever les valeurs qui ne remplissent plus les filtres
                            // et pour pas avoir de doublon dans la base.
                            {
                                // The delete runs for every non-null item, whether or not a parent
                                // row was just inserted, and clears its kinds before they are
                                // reinserted.
                                query = @"DELETE FROM PV.PhytoFilterSettings_SupplyKind
                                                    WHERE PhytoFilterSettingsId = @SettingsId;";
                                using (var command = l_connect.CreateSqlCommand(query))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", phytoFilterSettings.SettingsId));
                                    command.ExecuteNonQuery();
                                }
                            }
                            #endregion

                            #region Sauvegarder
                            // An item with a null or empty PhytoKinds ends with no kind rows.
                            if (phytoFilterSettings.PhytoKinds != null && phytoFilterSettings.PhytoKinds.Count > 0)
                            {
                                query = @"INSERT INTO PV.PhytoFilterSettings_SupplyKind(
                                                            PhytoFilterSettingsId,
                                                            SupplyKindId,
                                                            DomainId)
                                                        VALUES(
                                                            @SettingsId,
                                                            @SupplyKindId,
                                                            @DomainId);";
                                // One INSERT per kind id on a reused command, rebinding all three
                                // parameters each time.
                                using (var command = l_connect.CreateSqlCommand(query))
                                {
                                    foreach (Int32 phytoKind in phytoFilterSettings.PhytoKinds)
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SettingsId", phytoFilterSettings.SettingsId));
                                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", phytoKind));
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        command.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        #endregion
                    }

                    #region Enregistrer Base de donnée
                    // One scope covers every item, so a violation recorded for any item leaves all
                    // of them uncommitted.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                    #endregion
                }
                catch (SqlException e)
                {
                    // A SqlException from a statement without its own catch ends the loop, and the
                    // remaining items are not processed.
                    new SqlDataExceptionHandler<PhytoFilterSettings>().Analyze(e, businessResult);
                }
                finally
                {
                    // The local connection is released after all items, whether the loop finished
                    // or was interrupted.
                    DalHelper.DisposeConnectLocal(l_connect, connect);
                }
            }
        }

    }
}
