/*
 * Stores and tidies per-synchronisation PC format data in SQL Server, always filtered on the
 * current domain. Entity fragments staged in PV.SyncDeviceHistoryPCFormatEntity are folded into
 * one XML document per concept in PV.SyncDeviceHistoryPCFormatConcept. Conflicted entity ids are
 * written and read back, and temporary rows are deleted. Each database method follows the same
 * steps: open a TransactionScope chosen from the caller's Connect, get a local connection, run
 * parameterised SQL, complete the scope only when the BusinessResult reports success, and release
 * the connection in finally. Two instance caches, _folderProperties and _supportPlotIds, keep
 * folder attributes and support-to-plot mappings between calls; overloads without a Connect pass
 * null.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// (Non exposé WCF)
    /// </summary>
    public partial class SyncPCFormatService : ISyncPCFormatService
    {
        #region Méthodes

        /// <summary>
        /// Supprimer le concept
        /// </summary>
        /// <param name="syncDeviceHistoryId">Identifient</param>
        /// <param name="pcFormatNodes">Liste des PCFormatNode</param>
        /// <param name="connect">Connect</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult DeletePCFormatConcept(Guid syncDeviceHistoryId, List<PCFormatNode> pcFormatNodes, Connect connect)
        {
            // The result is only written to in the catch below, so it reports success whenever the
            // delete does not throw.
            BusinessResult businessResult = new BusinessResult();
            Connect connectLocal = null;
            string sqlQuery = string.Empty;
            using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // création de la requete
                    sqlQuery = @"  DELETE  PV.SyncDeviceHistoryPCFormatConcept
                                WHERE   PV.SyncDeviceHistoryPCFormatConcept.SyncDeviceHistoryId = @SyncDeviceHistoryId
                                AND     PV.SyncDeviceHistoryPCFormatConcept.PCFormatConcept IN (SELECT code FROM @PCFormatConcepts)
                                AND     PV.SyncDeviceHistoryPCFormatConcept.DomainId = @DomainId;";

                    // Removes the concept rows of this history whose concept code appears in the
                    // table-valued parameter. An empty node list matches nothing and deletes
                    // nothing.
                    using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                        // Each node is sent as its enum name, so stored PCFormatConcept codes must
                        // equal those names for a row to match.
                        command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@PCFormatConcepts", pcFormatNodes
                            .Select(item => item.ToString()).ToList()));

                        command.ExecuteNonQuery();
                    }

                    // succès de la suppression?
                    if (!businessResult.HasViolations())
                    {
                        // No violation can be added before this point, so the scope completes
                        // whenever ExecuteNonQuery returned normally.
                        transactionScope.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    // The SQL error becomes violations in the returned result instead of being
                    // rethrown. The scope is left uncompleted, so disposing it rolls back this
                    // delete, or dooms the enclosing transaction when one was joined.
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
                finally
                {
                    // Runs on success and on failure; both the local and the caller's connection
                    // are handed over.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Mettre en cache les propriétés des folders à appliquer lors du calcul des champs de format PC.
        /// </summary>
        /// <param name="deviceSyncFilter">DeviceSyncFilter</param>
        /// <param name="syncDirection">sens de la synchro</param>
        /// <param name="connect">connexion</param>
        /// <returns>BusinessResult</returns>
        private BusinessResult CacheFolderProperties(DeviceSyncFilter deviceSyncFilter, SyncMobilityDirection syncDirection, Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();

            // Folder attributes are read for this sync history and direction. Merging copies any
            // violation into the result returned to the caller.
            BusinessResult<Dictionary<PCFormatFolderProperty, object>> foldersProperties = GetFolderAttributes(deviceSyncFilter.SyncDeviceHistoryId, syncDirection, connect);
            businessResult.Merge(foldersProperties);

            if (businessResult.IsSuccess)
            {
                // The cache now holds the very dictionary returned by the read, so the FarmGroup
                // entry written below lands in that same instance.
                _folderProperties = foldersProperties.Value;

                // L'exploitation du groupe sélectionné avant chargement se remplit de manière aléatoire.
                // Les folders properties ne sont plus stockés en base, dc s'il ya un groupe de ferme on l'ajoute dans les folder
                // properties
                if (deviceSyncFilter.FarmGroupIds != null && deviceSyncFilter.FarmGroupIds.Any()
                    && !GuidHelper.IsNullOrEmpty(deviceSyncFilter.FarmGroupIds[0]))
                {
                    // Only the first farm group id is used. If the list is null or empty, or its
                    // first id is null or empty, FarmGroup keeps whatever the read returned. For
                    // example, FarmGroupIds [A, B] gives FarmGroup = A.
                    _folderProperties[PCFormatFolderProperty.FarmGroup] = deviceSyncFilter.FarmGroupIds[0];
                }

                // Set only on success. When the read fails, both the cache and this flag keep
                // their values from any earlier call.
                _isFolderPropertiesCacheFull = true;
            }

            return businessResult;
        }

        /// <summary>
        /// Retourne la parcelle parent des supports mère/enfant
        /// </summary>
        /// <param name="supportIds">Liste des identifiants</param>
        /// <param name="connect">Connect</param>
        /// <returns>La collection, clé = id du support enfant, valeur = id de la parcelle parent</returns>
        private BusinessResult<Dictionary<Guid, Guid>> GetSupportPlotIds(List<Guid> supportIds, Connect connect)
        {
            // The list is checked before it is copied and iterated below.
            ParameterHelper.CheckNullParameter(supportIds, nameof(supportIds));

            var businessResult = new BusinessResult<Dictionary<Guid, Guid>>
            {
                Value = new Dictionary<Guid, Guid>()
            };

            // Assure la création de la collection
            if (_supportPlotIds == null)
            {
                // The cache lives on the service instance, so it persists across calls made on the
                // same object.
                _supportPlotIds = new Dictionary<Guid, Guid>();
            }

            // The copy keeps the caller's list unchanged by RemoveAll. Only ids missing from the
            // cache are queried. For example, with supportIds [S1, S2, S3] and S2 already cached,
            // only S1 and S3 go to the database.
            List<Guid> tmpSupportIds = new List<Guid>(supportIds);
            // Exclue les identifiants de support déjà chargés
            tmpSupportIds.RemoveAll(item => _supportPlotIds.ContainsKey(item));

            // S'il existe des identifiants de support à charger
            if (tmpSupportIds.Any())
            {
                // Database errors are recorded in businessResult rather than thrown, and are
                // checked just after.
                Dictionary<Guid, Guid> supportPlotIdsTmp = PlotDalService.GetSupportPlotIds(tmpSupportIds, connect, businessResult);
                // On failure or an empty answer the cache is left unchanged. Ids with no parent
                // plot are never cached, so they are queried again on every call.
                if (businessResult.IsSuccess && !supportPlotIdsTmp.IsNullOrEmpty())
                {
                    // Ids already cached were removed from the query list, so Add only meets keys
                    // that are new to the cache, provided the query returns requested ids only.
                    foreach (Guid supportId in supportPlotIdsTmp.Keys)
                    {
                        // Enregistre les supports dans le cache du service
                        _supportPlotIds.Add(supportId, supportPlotIdsTmp[supportId]);
                    }
                }
            }

            // The answer is built from the cache in the caller's order, and ids without a parent
            // plot are omitted. A support id listed twice makes Dictionary.Add throw. Cached ids
            // are still returned even when the database read failed.
            foreach (Guid supportId in supportIds)
            {
                if (_supportPlotIds.ContainsKey(supportId))
                {
                    businessResult.Value.Add(supportId, _supportPlotIds[supportId]);
                }
            }

            // Value can be partly filled while the result also carries violations from the read.
            return businessResult;
        }

        /// <summary>
        /// Ajoute les entités en conflit
        /// </summary>
        /// <param name="syncDeviceHistoryId">Identifient</param>
        /// <param name="syncConcept">syncConcept</param>
        /// <param name="conflictedEntityIds">List Guid</param>
        /// <param name="connect">Connect</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult AddConflictedEntityIds(Guid syncDeviceHistoryId, SyncConcept syncConcept, List<Guid> conflictedEntityIds, Connect connect)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, nameof(syncDeviceHistoryId));
            ParameterHelper.CheckNullParameter(syncConcept, nameof(syncConcept));
            ParameterHelper.CheckNullParameter(conflictedEntityIds, nameof(conflictedEntityIds));

            // Created inside the try, just before the insert loop.
            BusinessResult businessResult = null;
            Connect connectLocal = null;
            string sqlQuery = string.Empty;
            using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // Insertions en BDD
                    sqlQuery = @"  INSERT INTO PV.SyncDeviceConflictedEntityIds
                                (SyncDeviceHistoryId
                                , EntityId
                                , SyncConcept
                                , DomainId)
                                VALUES
                                (@SyncDeviceHistoryId
                                , @EntityId
                                , @SyncConcept
                                , @DomainId);";

                    businessResult = new BusinessResult();

                    // One INSERT runs per id, each with its own command, all inside this one
                    // scope. An empty list inserts nothing and the scope still completes.
                    foreach (Guid entityId in conflictedEntityIds)
                    {
                        try
                        {
                            using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EntityId", entityId));
                                // The concept is stored as its enum name. GetConflictedEntityIds
                                // filters on the same ToString value, so writer and reader must
                                // stay consistent.
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@SyncConcept", syncConcept.ToString(), false));
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                            sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                            // The first failing insert ends the method. The scope is not
                            // completed, so inserts already made by this call are rolled back. The
                            // outer finally still releases the connection.
                            return businessResult;
                        }
                    }

                    // succès
                    if (businessResult.IsSuccess)
                    {
                        // Violations come only from the catch above, which returns, so reaching
                        // this point means every insert succeeded.
                        transactionScope.Complete();
                    }
                }
                finally
                {
                    // No catch at this level: an exception other than SqlException propagates
                    // after the connection is released, with the scope uncompleted.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Ajoute les entités en conflit
        /// </summary>
        /// <param name="syncDeviceHistoryId">Identifient</param>
        /// <param name="syncConcept">syncConcept</param>
        /// <param name="conflictedEntityIds">List Guid</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult AddConflictedEntityIds(Guid syncDeviceHistoryId, SyncConcept syncConcept, List<Guid> conflictedEntityIds)
        {
            // Passes no connection.
            return AddConflictedEntityIds(syncDeviceHistoryId, syncConcept, conflictedEntityIds, null);
        }

        /// <summary>
        /// Récupère les entités en conflit
        /// </summary>
        /// <param name="syncDeviceHistoryId">Identifient</param>
        /// <param name="syncConcept">syncConcept</param>
        /// <param name="connect">Connect</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult<List<Guid>> GetConflictedEntityIds(Guid syncDeviceHistoryId, SyncConcept syncConcept, Connect connect)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, nameof(syncDeviceHistoryId));
            ParameterHelper.CheckNullParameter(syncConcept, nameof(syncConcept));

            BusinessResult<List<Guid>> businessResult = null;
            Connect connectLocal = null;
            string sqlQuery = string.Empty;
            Guid guid;
            using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    sqlQuery = @"  SELECT PV.SyncDeviceConflictedEntityIds.EntityId AS EntityId
                                FROM PV.SyncDeviceConflictedEntityIds
                                WHERE PV.SyncDeviceConflictedEntityIds.DomainId = @DomainId
                                AND PV.SyncDeviceConflictedEntityIds.SyncDeviceHistoryId = @SyncDeviceHistoryId
                                AND PV.SyncDeviceConflictedEntityIds.SyncConcept = @SyncConcept;";

                    // Created after the connection is obtained. An error raised before this line
                    // leaves businessResult null when it reaches the handler.
                    businessResult = new BusinessResult<List<Guid>>();
                    using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@SyncConcept", syncConcept.ToString(), false));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Set before the first read, so a query with no rows yields an empty
                            // list, not null.
                            businessResult.Value = new List<Guid>();
                            // Duplicate EntityId rows are dropped with List.Contains, which is a
                            // linear scan, so n rows cost up to n² comparisons. Rows A, B, A give
                            // [A, B]. The query has no ORDER BY, so the order is whatever SQL
                            // Server returns.
                            while (reader.Read())
                            {
                                // Récupération de l'identifiant
                                guid = SqlQueryService.GetGuidFromDataReader(reader, "EntityId");
                                // Si l'entité n'est pas déjà ajoutée
                                if (!businessResult.Value.Contains(guid))
                                {
                                    businessResult.Value.Add(guid);
                                }
                            }
                        }
                    }

                    // succès
                    if (businessResult.IsSuccess)
                    {
                        // Completing a read-only scope commits nothing of its own, but lets an
                        // enclosing transaction carry on.
                        transactionScope.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                    // If ExecuteReader itself fails, Value is still null. Callers should check the
                    // result status before reading Value.
                    return businessResult;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Récupère les entités en conflit
        /// </summary>
        /// <param name="syncDeviceHistoryId">Identifient</param>
        /// <param name="syncConcept">syncConcept</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult<List<Guid>> GetConflictedEntityIds(Guid syncDeviceHistoryId, SyncConcept syncConcept)
        {
            // Passes no connection.
            return GetConflictedEntityIds(syncDeviceHistoryId, syncConcept, null);
        }

        /// <summary>
        /// Supprimez en fonction d'une liste d'identifiants
        /// </summary>
        /// <param name="syncDeviceHistoryIds">Liste d'identifiants</param>
        /// <param name="connect">Connect</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult DeleteTemporaryData(List<Guid> syncDeviceHistoryIds, Connect connect)
        {
            // A null list is rejected before any transaction or connection is opened.
            ParameterHelper.CheckNullParameter(syncDeviceHistoryIds, nameof(syncDeviceHistoryIds));

            BusinessResult businessResult = new BusinessResult();
            Connect connectLocal = null;

            using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                // Both deletes share connectLocal and this scope. Their results are merged, so a
                // failure in either leaves the scope uncompleted and undoes both.
                businessResult.Merge(DeleteSyncDeviceHistoryPCFormatEntity(syncDeviceHistoryIds, connectLocal));
                businessResult.Merge(DeleteSyncDeviceConflictedEntityIds(syncDeviceHistoryIds, connectLocal));

                // succès?
                if (businessResult.IsSuccess)
                {
                    transactionScope.Complete();
                }
            }
            catch (SqlException sqlException)
            {
                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                sqlDataExceptionHandler.Analyze(sqlException, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            // Violations from either delete, or from the SQL handler, are reported together.
            return businessResult;
        }

        /// <summary>
        /// Supprimez en fonction d'une liste d'identifiants
        /// </summary>
        /// <param name="syncDeviceHistoryIds">Liste d'identifiants</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult DeleteTemporaryData(List<Guid> syncDeviceHistoryIds)
        {
            // Passes no connection.
            return DeleteTemporaryData(syncDeviceHistoryIds, null);
        }

        /// <summary>
        /// Supprime dans la table des entités PCFormat la concept et ses entités selectionnées
        /// </summary>
        /// <param name="syncDeviceHistoryId">Identifient</param>
        /// <param name="conceptName">Concept Name</param>
        /// <param name="connect">Connect</param>
        /// <returns>BusinessResult</returns>
        private static BusinessResult DeleteSyncDeviceHistoryPCFormatEntity(Guid syncDeviceHistoryId, string conceptName, Connect connect)
        {
            // Removes the staged fragments of one concept for one history.
            // AddSyncDevicePCFormatConcept calls it once those fragments are merged into the
            // concept XML.
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, nameof(syncDeviceHistoryId));
            ParameterHelper.CheckNullParameter(conceptName, nameof(conceptName));

            BusinessResult businessResult = new BusinessResult();
            Connect connectLocal = null;
            string sqlQuery = string.Empty;
            using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                sqlQuery = @"  DELETE 
                                FROM PV.SyncDeviceHistoryPCFormatEntity
                                WHERE PV.SyncDeviceHistoryPCFormatEntity.DomainId = @DomainId
                                AND PV.SyncDeviceHistoryPCFormatEntity.SyncDeviceHistoryId = @SyncDeviceHistoryId
                                AND PV.SyncDeviceHistoryPCFormatEntity.PCFormatConcept = @PCFormatConcept;";

                using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@PCFormatConcept", conceptName, false));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    command.ExecuteNonQuery();
                }

                // succès?
                if (businessResult.IsSuccess)
                {
                    // Nothing writes to businessResult before this point, so the scope completes
                    // whenever the delete does not throw.
                    transactionScope.Complete();
                }
            }
            catch (SqlException sqlException)
            {
                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                sqlDataExceptionHandler.Analyze(sqlException, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return businessResult;
        }

        /// <summary>
        /// Ajoutez dans la table des concepts les informations correspondantes à la concept choisi
        /// </summary>
        /// <param name="syncDeviceHistoryId">Identifient</param>
        /// <param name="nodeName">Node Name</param>
        /// <param name="conceptName">Concept Name</param>
        /// <param name="connect">Connect</param>
        /// <returns>BusinessResult</returns>
        private static BusinessResult AddSyncDevicePCFormatConcept(Guid syncDeviceHistoryId, string nodeName, string conceptName, Connect connect)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, nameof(syncDeviceHistoryId));
            BusinessResult businessResult = null;
            Connect connectLocal = null;
            string sqlQuery = string.Empty;
            string sqlQueryFormat = string.Empty;
            string nodeOpening = string.Empty;
            string nodeClosing = string.Empty;
            using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                // The SQL below does nothing when no staging rows exist for the concept.
                // Otherwise, FOR XML PATH('') joins every staged PCFormatEntity into one value;
                // STUFF with length 0 and '' leaves each value unchanged. .value() turns the typed
                // XML back into nvarchar. If a concept row already exists, the new fragments are
                // placed before the old content, with the old wrapper tags stripped by REPLACE. If
                // not, a row is inserted with the fragments wrapped.
                businessResult = new BusinessResult();
                // Insertions en BDD
                sqlQueryFormat = @"  IF EXISTS (
                                SELECT 1		                               
                                FROM PV.SyncDeviceHistoryPCFormatEntity		                               
                                WHERE PV.SyncDeviceHistoryPCFormatEntity.DomainId = @DomainId		                               
                                AND PV.SyncDeviceHistoryPCFormatEntity.SyncDeviceHistoryId = @SyncDeviceHistoryId		                               
                                AND PV.SyncDeviceHistoryPCFormatEntity.PCFormatConcept = @PCFormatConcept)
                                    IF EXISTS (
                                    SELECT 1 
                                    FROM PV.SyncDeviceHistoryPCFormatConcept
                                    WHERE PV.SyncDeviceHistoryPCFormatConcept.DomainId = @DomainId		                               
                                    AND PV.SyncDeviceHistoryPCFormatConcept.SyncDeviceHistoryId = @SyncDeviceHistoryId		                               
                                    AND PV.SyncDeviceHistoryPCFormatConcept.PCFormatConcept = @PCFormatConcept)                                  
                                        WITH CTE AS
                                        (                                
                                        SELECT @SyncDeviceHistoryId AS SyncDeviceHistoryId
                                        , @PCFormatConcept AS PCFormatConcept
                                        , PCFormatXML = (                               
                                            SELECT STUFF(PV.SyncDeviceHistoryPCFormatEntity.PCFormatEntity, 1, 0, '')                               
                                            FROM PV.SyncDeviceHistoryPCFormatEntity                                 
                                            WHERE PV.SyncDeviceHistoryPCFormatEntity.DomainId = @DomainId                              
                                            AND PV.SyncDeviceHistoryPCFormatEntity.SyncDeviceHistoryId = @SyncDeviceHistoryId                                
                                            AND PV.SyncDeviceHistoryPCFormatEntity.PCFormatConcept = @PCFormatConcept                               
                                            FOR XML PATH(''), TYPE).value('(./text())[1]','nvarchar(max)')
                                        , @DomainId AS DomainId
                                        )
                                        UPDATE PV.SyncDeviceHistoryPCFormatConcept
                                        SET PCFormatXML = ( SELECT TOP 1 CAST('{0}' 
                                                            + PCFormatXML 
                                                            + (SELECT TOP 1 REPLACE (REPLACE(CAST(PV.SyncDeviceHistoryPCFormatConcept.PCFormatXML AS NVARCHAR(MAX)), '{1}', ''), '{0}', '')
                                                            FROM PV.SyncDeviceHistoryPCFormatConcept
                                                            WHERE PV.SyncDeviceHistoryPCFormatConcept.DomainId = @DomainId
                                                            AND PV.SyncDeviceHistoryPCFormatConcept.SyncDeviceHistoryId = @SyncDeviceHistoryId                               
                                                            AND PV.SyncDeviceHistoryPCFormatConcept.PCFormatConcept = @PCFormatConcept) 
                                                            + '{1}' AS XML)
                                                            FROM CTE)
                                        WHERE PV.SyncDeviceHistoryPCFormatConcept.DomainId = @DomainId
                                        AND PV.SyncDeviceHistoryPCFormatConcept.SyncDeviceHistoryId = @SyncDeviceHistoryId                                
                                        AND PV.SyncDeviceHistoryPCFormatConcept.PCFormatConcept = @PCFormatConcept
                                    ELSE
                                        WITH CTE AS
                                        (                                
                                        SELECT @SyncDeviceHistoryId AS SyncDeviceHistoryId
                                        , @PCFormatConcept AS PCFormatConcept
                                        , PCFormatXML = (   SELECT STUFF(PV.SyncDeviceHistoryPCFormatEntity.PCFormatEntity, 1, 0, '')                               
                                                            FROM PV.SyncDeviceHistoryPCFormatEntity                                 
                                                            WHERE PV.SyncDeviceHistoryPCFormatEntity.DomainId = @DomainId                              
                                                            AND PV.SyncDeviceHistoryPCFormatEntity.SyncDeviceHistoryId = @SyncDeviceHistoryId                                
                                                            AND PV.SyncDeviceHistoryPCFormatEntity.PCFormatConcept = @PCFormatConcept                               
                                                            FOR XML PATH(''), TYPE).value('(./text())[1]','nvarchar(max)')
                                        , @DomainId AS DomainId
                                        )                            
                                        INSERT INTO PV.SyncDeviceHistoryPCFormatConcept
                                            (SyncDeviceHistoryId
                                            , PCFormatConcept
                                            , PCFormatXML
                                            , DomainId)                                
                                        SELECT SyncDeviceHistoryId
                                            , PCFormatConcept
                                            , CAST('{0}' + PCFormatXML + '{1}' AS XML)
                                            , DomainId
                                        FROM CTE;";

                // Pour le node Exploitation pas d'ajout d'entités de type exploitation.
                if (!conceptName.Equals(PCFormatNode.FarmingUnit.ToString()))
                {
                    // For every concept except FarmingUnit, fragments are wrapped as
                    // <FarmingUnit><node>…</node></FarmingUnit>. The FarmingUnit concept itself is
                    // stored without a wrapper.
                    nodeOpening = string.Format(CultureInfo.CurrentCulture, "<{0}><{1}>", PCFormatNode.FarmingUnit.ToString(), nodeName);
                    nodeClosing = string.Format(CultureInfo.CurrentCulture, "</{1}></{0}>", PCFormatNode.FarmingUnit.ToString(), nodeName);
                }

                // The two tags replace {0} and {1} in the SQL text. For example, with nodeName
                // Support, existing XML <FarmingUnit><Support><a/></Support></FarmingUnit> and a
                // staged <b/>, the row becomes
                // <FarmingUnit><Support><b/><a/></Support></FarmingUnit>.
                sqlQuery = string.Format(CultureInfo.CurrentCulture, sqlQueryFormat, nodeOpening, nodeClosing);

                using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
                {
                    // Gives the merge up to 600 seconds instead of the SqlClient default of 30.
                    command.CommandTimeout = 600; // 10 min
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                    // The concept name selects both the staged rows and the target concept row in
                    // every clause of the query.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@PCFormatConcept", conceptName, false));
                    command.ExecuteNonQuery();
                }

                // Suppression dans la table des concepts les entités déjà enregistrées (doublons)
                businessResult.Merge(DeleteSyncDeviceHistoryPCFormatEntity(syncDeviceHistoryId, conceptName, connectLocal));

                // succès?
                if (businessResult.IsSuccess)
                {
                    // The merge and the later delete of the staged rows share connectLocal and
                    // this scope. A failed delete therefore also undoes the merge, and staged rows
                    // are never folded in twice by a later call.
                    transactionScope.Complete();
                }
            }
            catch (SqlException sqlException)
            {
                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                // Because the staged rows are only deleted after the merge succeeds, a failure
                // leaves them in place for a later attempt.
                sqlDataExceptionHandler.Analyze(sqlException, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return businessResult;
        }

        /// <summary>
        /// Ajoutez dans la table des concepts les informations correspondantes à la concept choisi
        /// </summary>
        /// <param name="syncDeviceHistoryId">Identifient</param>
        /// <param name="syncConcept">syncConcept</param>
        /// <param name="connect">Connect</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult AddSyncDevicePCFormatConcept(Guid syncDeviceHistoryId, SyncConcept syncConcept, Connect connect)
        {
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, nameof(syncDeviceHistoryId));
            ParameterHelper.CheckNullParameter(syncConcept, nameof(syncConcept));

            // Created inside the try; no SqlException is caught at this level, since each private
            // call handles its own.
            BusinessResult businessResult = null;

            using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            Connect connectLocal = null;
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                businessResult = new BusinessResult();
                List<SyncConcept> syncConcepts = new List<SyncConcept>();
                syncConcepts.Add(syncConcept);
                // Iterates every SyncPCFormatConcept value that the description attribute maps
                // from this single SyncConcept. If none is returned, nothing is written and the
                // scope completes.
                foreach (SyncPCFormatConcept pcFormatConcept in SyncPCFormatDescriptionAttribute.GetValuesFromSyncConcepts<SyncPCFormatConcept>(syncConcepts))
                {
                    // Gives the concept name and node used for the main entry of this concept.
                    GetParticularConceptInfos(pcFormatConcept, out string conceptName, out PCFormatNode pcFormatNode);
                    businessResult.Merge(AddSyncDevicePCFormatConcept(syncDeviceHistoryId, pcFormatNode.ToString(), conceptName, connectLocal));

                    // Ajouter la descriptions des autres concepts
                    switch (pcFormatConcept)
                    {
                        // For these three ids, a second entry is written under the node named by
                        // the description attribute, using the enum name of the concept as the
                        // concept name.
                        case SyncPCFormatConcept.SectorId:
                        case SyncPCFormatConcept.WindSectorId:
                        case SyncPCFormatConcept.FarmingUnitId:
                            pcFormatNode = SyncPCFormatDescriptionAttribute.GetNodeValue(pcFormatConcept);
                            businessResult.Merge(AddSyncDevicePCFormatConcept(syncDeviceHistoryId, pcFormatNode.ToString(), pcFormatConcept.ToString(), connectLocal));
                            break;

                        case SyncPCFormatConcept.SupportBarCode:
                            // Barcodes are merged as concept BarCode under the Support node.
                            businessResult.Merge(AddSyncDevicePCFormatConcept(syncDeviceHistoryId, PCFormatNode.Support.ToString(), PCFormatNode.BarCode.ToString(), connectLocal));
                            break;

                        case SyncPCFormatConcept.PlotPlan:
                        case SyncPCFormatConcept.FarmingUnitPlan:
                            // Plot plans and farm plans both merge into concept Medium under
                            // Plans. Staging rows are deleted after each merge, so repeating the
                            // call with nothing newly staged does nothing, because the IF EXISTS
                            // fails.
                            pcFormatNode = PCFormatNode.Plans;
                            businessResult.Merge(AddSyncDevicePCFormatConcept(syncDeviceHistoryId, pcFormatNode.ToString(), PCFormatNode.Medium.ToString(), connectLocal));
                            break;

                        case SyncPCFormatConcept.InformationItem:
                            // Déclaration de tous les éléments d'informations utilisés sur la ferme
                            foreach (PCFormatNode nodeInformationItem in this.SyncPCFormatRule.ChildEnumValuesOf(PCFormatNode.FarmingUnit))
                            {
                                // Picks the children whose enum name starts with Used, except
                                // InformationItemUsedNameTime. For each, its first child is
                                // written as the concept under that node. First() throws if such a
                                // node has no children.
                                if (nodeInformationItem.ToString().StartsWith("Used", StringComparison.Ordinal) &&
                                    nodeInformationItem != PCFormatNode.InformationItemUsedNameTime)
                                {
                                    businessResult.Merge(AddSyncDevicePCFormatConcept(syncDeviceHistoryId, nodeInformationItem.ToString(), this.SyncPCFormatRule.ChildEnumValuesOf(nodeInformationItem).First().ToString(), connectLocal));
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
                // succès?
                if (businessResult.IsSuccess)
                {
                    // The private calls report failures through their merged results, so one
                    // failed concept leaves the scope uncompleted and undoes every concept written
                    // here.
                    transactionScope.Complete();
                }
            }
            finally
            {
                // Runs even when an exception other than SqlException escapes the loop; the scope
                // is then disposed uncompleted.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return businessResult;
        }

        /// <summary>
        /// Ajoutez dans la table des concepts les informations correspondantes à la concept choisi
        /// </summary>
        /// <param name="syncDeviceHistoryId">Identifient</param>
        /// <param name="syncConcept">syncConcept</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult AddSyncDevicePCFormatConcept(Guid syncDeviceHistoryId, SyncConcept syncConcept)
        {
            // Passes no connection.
            return AddSyncDevicePCFormatConcept(syncDeviceHistoryId, syncConcept, null);
        }
        #endregion
    }
}
