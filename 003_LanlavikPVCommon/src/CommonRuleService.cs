using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Service de regles de récupération de données générique pour l'ensemble du projet.
    /// </summary>
    public class CommonRuleService
    {
        /// <summary>
        /// Obtenir le nombre.
        /// </summary>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">Connection à la base de données.</param>
        /// <returns>Le nombre.</returns>
        public static BusinessResult<int> GetCount(string tableName, DataKinds dataKinds, ConnectBase connect)
        {
            // The session reports data errors into this result, so callers should check its
            // success before trusting Value.
            BusinessResult<int> result = new BusinessResult<int>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(BuildGetCountQuery(tableName, dataKinds)))
                {
                    AddGetCountParameters(dataKinds, command);
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // If no row is read, the Value of the result stays at its default of
                            // 0.
                            result.Value = SqlQueryService.GetInt32FromDataReader(reader, "Count");
                        }
                    }
                }
            }

            return result;
        }

        private static string BuildGetCountQuery(string tableName, DataKinds dataKinds)
        {
            string query = "SELECT COUNT(1) AS Count FROM " + tableName;

            // Both flags together match rows of the current domain or the shared domain. A single
            // flag filters on @DomainId only, and with neither flag every row of the table is
            // counted.
            if (dataKinds.HasFlag(DataKinds.Database) && dataKinds.HasFlag(DataKinds.Dictionary))
            {
                query += " WHERE DomainId = @DomainId OR DomainId = @LanlavikDomainId;";
            }
            else if (dataKinds.HasFlag(DataKinds.Database) || dataKinds.HasFlag(DataKinds.Dictionary))
            {
                query += " WHERE DomainId = @DomainId";
            }

            return query;
        }

        private static void AddGetCountParameters(DataKinds dataKinds, DataAccessCommand command)
        {
            // The parameters added here must follow the same branches as BuildGetCountQuery, so
            // that each placeholder in the query gets a value.
            if (dataKinds.HasFlag(DataKinds.Database) && dataKinds.HasFlag(DataKinds.Dictionary))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            }
            else if (dataKinds.HasFlag(DataKinds.Database))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }
            else if (dataKinds.HasFlag(DataKinds.Dictionary))
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
            }
        }

        /// <summary>
        /// Obtenir la liste des identifiants existants.
        /// </summary>
        /// <typeparam name="T">Le type de la liste des identifiants à vérifier.</typeparam>
        /// <param name="ids">Liste d'identifiants à vérifier.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableConceptId">Le nom du partie du concept correspondant à l'identifiant.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">Le connecteur.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Liste des identifiants existants.</returns>
        public List<T> GetExistingIds<T>(
            List<T> ids,
            string tableName,
            string tableConceptId,
            DataKinds dataKinds = DataKinds.Database,
            Connect connect = null,
            BusinessResult businessResult = null) where T : struct
        {
            List<T> existingIds = null;
            // The id column is passed as both the key and the value, so GetValues maps each
            // existing id to itself and only the keys are kept.
            existingIds = GetValues(ids, tableName, tableConceptId, tableConceptId, dataKinds, connect, businessResult).Select(item => item.Key).ToList();
            return existingIds;
        }

        /// <summary>
        /// Obtenir la liste des identifiants existants.
        /// </summary>
        /// <typeparam name="T">Le type de la liste des identifiants à vérifier.</typeparam>
        /// <param name="ids">Liste d'identifiants à vérifier.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableConceptId">Le nom du partie du concept correspondant à l'identifiant.</param>
        /// <param name="connect">Le connecteur.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Liste des identifiants existants.</returns>
        public List<T> GetExistingIds<T>(
               List<T> ids,
               string tableName,
               string tableConceptId,
               Connect connect,
               BusinessResult businessResult) where T : struct
        {
            // Defaults to the current domain only.
            return this.GetExistingIds(ids, tableName, tableConceptId, DataKinds.Database, connect, businessResult);
        }

        /// <summary>
        /// Obtenir la liste des identifiants qui n'existent pas.
        /// </summary>
        /// <typeparam name="T">Le type de la liste des identifiants à vérifier.</typeparam>
        /// <param name="ids">Liste d'identifiants à vérifier.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableConceptId">Le nom du partie du concept correspondant à l'identifiant.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">Le connecteur.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Liste des identifiants qui n'existent pas.</returns>
        public List<T> GetUnexistingIds<T>(
            List<T> ids,
            string tableName,
            string tableConceptId,
            DataKinds dataKinds = DataKinds.Database,
            Connect connect = null,
            BusinessResult businessResult = null) where T : struct
        {
            ParameterHelper.CheckNullParameter(ids, "ids");
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(tableConceptId, "tableConceptId");

            List<T> existingIds = null;
            List<T> unexistingIds = null;

            existingIds = this.GetExistingIds(ids, tableName, tableConceptId, dataKinds, connect, businessResult);

            // Returns null when the existence lookup failed, not an empty list.
            if (businessResult.IsSuccess)
            {
                // Except also removes duplicates, so an id that is listed twice and missing
                // appears only once.
                unexistingIds = ids.Except(existingIds).ToList();
            }

            return unexistingIds;
        }

        /// <summary>
        /// Obtenir la liste des identifiants qui n'existent pas.
        /// </summary>
        /// <typeparam name="T">Le type de la liste des identifiants à vérifier.</typeparam>
        /// <param name="ids">Liste d'identifiants à vérifier.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableConceptId">Le nom du partie du concept correspondant à l'identifiant.</param>
        /// <param name="connect">Le connecteur.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Liste des identifiants qui n'existent pas.</returns>
        public List<T> GetUnexistingIds<T>(
            List<T> ids,
            string tableName,
            string tableConceptId,
            Connect connect,
            BusinessResult businessResult)  where T : struct
        {
            // Defaults to the current domain only.
            return this.GetUnexistingIds(ids, tableName, tableConceptId, DataKinds.Database, connect, businessResult);
        }

        /// <summary>The ids found in the table's field, the data being of the kind given (the names the document sync
        /// services give the arguments: documentIds, fieldName, validationKind, result).</summary>
        public List<T> GetExistingIds<T>(List<T> documentIds, string tableName, string fieldName, DataKinds validationKind, BusinessResult result) where T : struct
        {
            return GetExistingIds(documentIds, tableName, fieldName, validationKind, null, result);
        }

        /// <summary>The ids not found in the table's field (the document sync services' names of the arguments).</summary>
        public List<T> GetUnexistingIds<T>(List<T> ids, string tableName, string fieldName, DataKinds validationKind, BusinessResult result) where T : struct
        {
            return GetUnexistingIds(ids, tableName, fieldName, validationKind, null, result);
        }

        /// <summary>
        /// Obtenir la liste des couples (identifiant, identifiant associé) existants.
        /// </summary>
        /// <typeparam name="T1">Le type de la liste des identifiants à vérifier.</typeparam>
        /// <typeparam name="T2">Le type de la liste des identifiants associés à vérifier.</typeparam>
        /// <param name="ids">Liste d'identifiants à vérifier.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableConcept1Id">Le nom de la première partie du concept.</param>
        /// <param name="tableConcept2Id">Le nom de la deuxième partie du concept.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">Le connecteur.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Liste des couples (Identifiant, Identifiant associé) existants.</returns>
        public List<KeyValuePair<T1, T2>> GetExistingIds<T1, T2>(List<KeyValuePair<T1, T2>> ids, string tableName, string tableConcept1Id, string tableConcept2Id, DataKinds dataKinds, Connect connect, BusinessResult businessResult)
            where T1 : struct
            where T2 : struct
        {
            ParameterHelper.CheckNullParameter(ids, "ids");
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(tableConcept1Id, "tableConcept1Id");
            ParameterHelper.CheckNullParameter(tableConcept2Id, "tableConcept2Id");
            ParameterHelper.CheckNullParameter(dataKinds, "dataKinds");

            string selectQuery = null;
            Microsoft.Data.SqlClient.SqlCommand command = null;
            Microsoft.Data.SqlClient.SqlDataReader reader = null;
            Connect connectLocal = null;
            T1 concept1Id;
            T2 concept2Id;
            List<int> domainIds = null;
            List<KeyValuePair<T1, T2>> existingIds = new List<KeyValuePair<T1, T2>>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            /// Créér les valeurs du DomainId.
            domainIds = new List<int>();

            // Database adds the current domain and Dictionary adds the shared domain. Both flags
            // together give a list of two domains.
            if ((dataKinds & DataKinds.Database) == DataKinds.Database)
            {
                domainIds.Add(SqlQueryService.GetCurrentDomainId());
            }

            if ((dataKinds & DataKinds.Dictionary) == DataKinds.Dictionary)
            {
                BusinessResult domainBusinessResult;
                domainIds.Add(PVContextService.GetLanlavikDomain(out domainBusinessResult));
                businessResult.Merge(domainBusinessResult);
            }

            // An empty list skips the query and returns an empty list.
            if (ids.Any())
            {
                selectQuery = string.Format(CultureInfo.InvariantCulture, @"    SELECT 
                                                                    {0}.{1},
                                                                    {0}.{2}
                                                            FROM 
                                                                    {0}
                                                            WHERE 
                                                                    {0}.{1} = @ConceptId1
                                                            AND 
                                                                    {0}.{2} = @ConceptId2
                                                            AND 
                                                                    {0}.DomainId IN (SELECT Id FROM @DomainIds);", tableName, tableConcept1Id, tableConcept2Id);

                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    try
                    {
                        connectLocal = DalHelper.GetConnectLocal(connect);
                        // One query runs for each pair, all on one connection and inside one
                        // scope. The cost therefore grows with the number of pairs.
                        foreach (var item in ids)
                        {
                            using (command = connectLocal.CreateSqlCommand(selectQuery))
                            {
                                command.Parameters.Clear();
                                // Both ids are sent as strings built with ToString, so the column
                                // types must accept that text form, for example a Guid in its "D"
                                // format.
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@ConceptId1", item.Key.ToString()));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@ConceptId2", item.Value.ToString()));
                                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@DomainIds", domainIds));

                                using (reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        concept1Id = DataReaderHelper.GetValue<T1>(reader, tableConcept1Id);
                                        concept2Id = DataReaderHelper.GetValue<T2>(reader, tableConcept2Id);

                                        existingIds.Add(new KeyValuePair<T1, T2>(concept1Id, concept2Id));
                                    }
                                }
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException exception)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }

                    // The scope is completed only when no violation was recorded, so a SQL error
                    // rolls back the enclosing work.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }

            return existingIds;
        }

        /// <summary>
        /// Vérifier les entités ajoutées qui existent déjà et les basculer dans la liste des entités mises à jour.
        /// </summary>
        /// <typeparam name="TEntity">Le type d'entité.</typeparam>
        /// <param name="addedEntities">Les entités à ajouter.</param>
        /// <param name="updatedEntities">Les entités à mettre à jour.</param>
        /// <param name="idSelector">Délégué pour obtenir l'identifiant d'une entité.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="idColumn">La colonne de l'identifiant.</param>
        /// <param name="businessResult">Résultat métier.</param>
        public static void CheckExistingAddedEntities<TEntity>(List<TEntity> addedEntities, List<TEntity> updatedEntities, Func<TEntity, Guid> idSelector, string tableName, string idColumn, BusinessResult businessResult)
            where TEntity : class
        {
            List<Guid> ids = null;
            List<Guid> existingIds = null;

            // Nothing is done when the result has already failed or the list is null or empty. The
            // lists are modified in place.
            if (businessResult.IsSuccess && addedEntities != null && addedEntities.Any())
            {
                ids = addedEntities.Select(item => idSelector(item)).ToList();
                // A null connector is passed, so the lookup uses whatever connection the helpers
                // choose for that case, within the current Database domain only.
                existingIds = new CommonRuleService().GetExistingIds(ids, tableName, idColumn, null, businessResult);

                if (businessResult.IsSuccess && existingIds != null && existingIds.Any())
                {
                    // Added entities whose id already exists are moved to the updated list. They
                    // are copied first and then removed, so each one ends up in exactly one list.
                    updatedEntities.AddRange(addedEntities.Where(item => existingIds.Contains(idSelector(item))));
                    addedEntities.RemoveAll(item => existingIds.Contains(idSelector(item)));
                }
            }
        }

        /// <summary>
        /// Vérifier les entités à mettre à jour qui n'existent pas et les basculer dans la liste des entités ajoutées ou les supprimer.
        /// </summary>
        /// <typeparam name="TEntity">Le type d'entité.</typeparam>
        /// <param name="updatedEntities">Les entités à mettre à jour.</param>
        /// <param name="addedEntities">Les entités à ajouter.</param>
        /// <param name="idSelector">Délégué pour obtenir l'identifiant d'une entité.</param>
        /// <param name="removeUnexistingEntities">Supprimer les entités à mettre à jour n'existant pas ou les basculer dans la liste des entités à ajouter.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="idColumn">La colonne de l'identifiant.</param>
        /// <param name="businessResult">Résultat métier.</param>
        public static void CheckExistingUpdatedEntities<TEntity>(List<TEntity> updatedEntities, List<TEntity> addedEntities, Func<TEntity, Guid> idSelector, bool removeUnexistingEntities, string tableName, string idColumn, BusinessResult businessResult)
            where TEntity : class
        {
            List<Guid> ids = null;
            List<Guid> existingIds = null;

            if (businessResult.IsSuccess && updatedEntities != null && updatedEntities.Any())
            {
                ids = updatedEntities.Select(item => idSelector(item)).ToList();
                existingIds = new CommonRuleService().GetExistingIds(ids, tableName, idColumn, null, businessResult);

                if (businessResult.IsSuccess && existingIds != null)
                {
                    if (!removeUnexistingEntities && addedEntities != null)
                    {
                        // Entities to update whose id is absent are moved to the added list,
                        // unless the caller asked for them to be removed or gave no added list. In
                        // those cases they are dropped.
                        addedEntities.AddRange(updatedEntities.Where(item => !existingIds.Contains(idSelector(item))));
                    }

                    // This always runs, so afterwards the update list holds only entities whose id
                    // exists.
                    updatedEntities.RemoveAll(item => !existingIds.Contains(idSelector(item)));
                }
            }
        }

        /// <summary>
        /// Obtenir le sous-query DomainId.
        /// </summary>
        /// <param name="domainIds">Liste d'identifiants à vérifier.</param>
        /// <returns>Retourner la chaîne de caractère.</returns>
        private string GetDomainSubQuery(List<int> domainIds)
        {
            ParameterHelper.CheckNullParameter(domainIds, "domainIds");
            string domainIdsSubQuery;

            // The SQL fragment chosen here and the parameter each caller adds must agree on the
            // count. With more than one domain it is a table-valued IN; otherwise it is an
            // equality against @DomainId.
            if (domainIds.Count > 1)
            {
                domainIdsSubQuery = "IN (SELECT Id FROM @DomainIds)";
            }
            else
            {
                domainIdsSubQuery = "= @DomainId";
            }

            return domainIdsSubQuery;
        }

        /// <summary>
        /// Obtenir les valeurs correspondant aux identifiants.
        /// </summary>
        /// <typeparam name="T">Le type de la liste des identifiants à vérifier.</typeparam>
        /// <param name="ids">Liste d'identifiants à vérifier.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableConceptId">Le nom du partie du concept correspondant à l'identifiant.</param>
        /// <param name="tableConceptValue">Le nom du partie du concept correspondant à la valeur.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">Le connecteur.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Liste des valeurs correspondant aux identifiants.</returns>
        public Dictionary<T, T> GetValues<T>(List<T> ids, string tableName, string tableConceptId, string tableConceptValue, DataKinds dataKinds, ConnectBase connect, BusinessResult businessResult)
             where T : struct
        {
            ParameterHelper.CheckNullParameter(ids, "ids");
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(tableConceptId, "tableConceptId");
            ParameterHelper.CheckNullParameter(dataKinds, "dataKinds");

            Dictionary<T, T> existingIds = new Dictionary<T, T>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The domain list is computed before the empty-id check, so the domain lookup runs
            // even when no query follows.
            List<int> domainIds = SqlQueryService.GetDomainIds(dataKinds, businessResult);
            // An empty id list returns an empty dictionary without opening a connection or a
            // transaction.
            if (ids.Count == 0)
            {
                return existingIds;
            }

            string columnsQuery = string.Format(CultureInfo.InvariantCulture, " {0}.{1}", tableName, tableConceptId);
            // When the id column is also the value column, it is selected only once and each id
            // maps to itself. This is how GetExistingIds reuses this method.
            if (tableConceptId != tableConceptValue)
            {
                columnsQuery += string.Format(CultureInfo.InvariantCulture, " , {0}.{1}", tableName, tableConceptValue);
            }

            string selectQuery = string.Format(CultureInfo.InvariantCulture, @"    SELECT 
                                                                {0} 
                                                        FROM 
                                                                {1}
                                                        WHERE 
                                                                {1}.{2} IN (SELECT Id FROM @Ids)
                                                        AND 
                                                                {1}.DomainId {3};", columnsQuery, tableName, tableConceptId, this.GetDomainSubQuery(domainIds));

            // The transaction scope option comes from the caller's connector, so the read can
            // enlist in the caller's transaction. The scope is completed only when the business
            // result is still successful; otherwise disposing it rolls back.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);

                /// Vérifier l'existence des identifiants.
                try
                {
                    using (Microsoft.Data.SqlClient.SqlCommand command = connectLocal.CreateSqlCommand(selectQuery))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", ids));

                        // The parameter added here must match the form produced by
                        // GetDomainSubQuery. More than one domain uses the @DomainIds table and a
                        // single domain uses the scalar @DomainId.
                        if (domainIds.Count > 1)
                        {
                            command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@DomainIds", domainIds));
                        }
                        else
                        {
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainIds.First()));
                        }

                        using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                T id = DataReaderHelper.GetValue<T>(reader, tableConceptId);
                                T value;

                                // Cette colonne peut etre vide dans la base de données.
                                if (tableConceptId != tableConceptValue)
                                {
                                    // A NULL in the value column becomes default(T), for example
                                    // Guid.Empty. A stored NULL and a stored default value
                                    // therefore look the same to the caller.
                                    value = DataReaderHelper.GetValue<T>(reader, tableConceptValue, default(T));
                                }
                                else
                                {
                                    value = id;
                                }

                                // Duplicate rows for the same id, such as one row per matching
                                // domain, keep only the first value read.
                                if (!existingIds.ContainsKey(id))
                                {
                                    existingIds.Add(id, value);
                                }
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException exception)
                {
                    new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                }
                finally
                {
                    // The local connector is released in finally, so it is freed even after a SQL
                    // error, before the scope is completed or disposed.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                if (businessResult.IsSuccess)
                {
                    transactionScope.Complete();
                }
            }

            return existingIds;
        }

        /// <summary>
        /// Obtenir les valeurs correspondant aux identifiants.
        /// </summary>
        /// <typeparam name="TConceptId">Le type de la liste des identifiants à vérifier.</typeparam>
        /// <typeparam name="TConceptValue">Le type des valeurs correspondant.</typeparam>
        /// <param name="ids">Liste d'identifiants à vérifier.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableConceptId">Le nom du partie du concept correspondant à l'identifiant.</param>
        /// <param name="tableConceptValue">Le nom du partie du concept correspondant à la valeur.</param>
        /// <param name="queryJoints">La liste des jointures de la requête.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">Le connecteur.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Liste des valeurs correspondant aux identifiants.</returns>
        public Dictionary<TConceptId, TConceptValue> GetValues<TConceptId, TConceptValue>(
            IEnumerable<TConceptId> ids,
            string tableName,
            string tableConceptId,
            string tableConceptValue,
            List<string> queryJoints,
            DataKinds dataKinds,
            ConnectBase connect,
            BusinessResult businessResult)
        {
            Dictionary<TConceptId, List<TConceptValue>> existingIds = null;
            Dictionary<TConceptId, TConceptValue> existingUniqueIds = null;

            existingIds = this.GetAnyValues<TConceptId, TConceptValue>(ids, tableName, tableConceptId, tableConceptValue, queryJoints, dataKinds, connect, businessResult);
            // Returns null rather than an empty dictionary when the lookup failed. Callers must
            // test for null as well as for an empty result.
            if (businessResult.IsSuccess && existingIds != null)
            {
                existingUniqueIds = new Dictionary<TConceptId, TConceptValue>();
                foreach (var item in existingIds)
                {
                    // Only the first value read for each identifier is kept, and the rest are
                    // dropped. Without an ORDER BY in the query, which row counts as first is
                    // decided by the server.
                    existingUniqueIds.Add(item.Key, item.Value[0]);
                }
            }

            return existingUniqueIds;
        }

        /// <summary>
        /// Obtenir les valeurs correspondant aux identifiants.
        /// </summary>
        /// <typeparam name="TConceptId">Le type de la liste des identifiants à vérifier.</typeparam>
        /// <typeparam name="TConceptValue">Le type des valeurs correspondant.</typeparam>
        /// <param name="ids">Liste d'identifiants à vérifier.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableConceptId">Le nom du partie du concept correspondant à l'identifiant.</param>
        /// <param name="tableConceptValue">Le nom du partie du concept correspondant à la valeur.</param>
        /// <param name="queryJoints">La liste des jointures de la requête.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">Le connecteur.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Liste des valeurs correspondant aux identifiants.</returns>
        public Dictionary<TConceptId, List<TConceptValue>> GetAnyValues<TConceptId, TConceptValue>(
            IEnumerable<TConceptId> ids,
            string tableName,
            string tableConceptId,
            string tableConceptValue,
            List<string> queryJoints,
            DataKinds dataKinds,
            ConnectBase connect,
            BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(ids, "ids");
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(tableConceptId, "tableConceptId");
            ParameterHelper.CheckNullParameter(dataKinds, "dataKinds");

            TConceptId id;
            TConceptValue value = default(TConceptValue);
            Dictionary<TConceptId, List<TConceptValue>> existingIds = new Dictionary<TConceptId, List<TConceptValue>>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            List<int> domainIds = SqlQueryService.GetDomainIds(dataKinds, businessResult);
            if (ids.Any() == false)
            {
                return existingIds;
            }

            // The id column is always qualified with the main table name.
            string columnsQuery = string.Format(CultureInfo.InvariantCulture, " {0}.{1}", tableName, tableConceptId);
            if (tableConceptId != tableConceptValue)
            {
                // A value column that starts with "PV" is emitted as written, without the table
                // prefix. This lets a caller name a column from a joined table, given as
                // "Table.Column", or an expression.
                if (tableConceptValue.StartsWith("PV", StringComparison.Ordinal))
                {
                    columnsQuery += string.Format(CultureInfo.InvariantCulture, " , {0}", tableConceptValue);
                }
                else
                {
                    columnsQuery += string.Format(CultureInfo.InvariantCulture, " , {0}.{1}", tableName, tableConceptValue);
                }

            }

            // The @Ids table is filtered on its Code column when the identifiers are strings and
            // on its Id column otherwise. Each joint is prefixed with "JOIN ", so a joint string
            // should not include the keyword itself.
            string selectQuery = string.Format(CultureInfo.InvariantCulture, @"    SELECT 
                                                                    {0} 
                                                            FROM 
                                                                    {1}
                                                            {5}
                                                            WHERE 
                                                                    {1}.{2} IN (SELECT {4} FROM @Ids)
                                                            AND 
                                                                    {1}.DomainId {3};", columnsQuery, tableName, tableConceptId, this.GetDomainSubQuery(domainIds), (typeof(TConceptId) == typeof(string)) ? "Code" : "Id", (queryJoints != null && queryJoints.Any()) ? "JOIN " + string.Join(" JOIN ", queryJoints.ToArray()) : null);

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);

                /// Vérifier l'existence des identifiants.
                try
                {
                    using (Microsoft.Data.SqlClient.SqlCommand command = connectLocal.CreateSqlCommand(selectQuery))
                    {
                        command.Parameters.Clear();
                        // Null identifiers are dropped before the table parameter is built, so
                        // they never reach the query. They are still counted by the empty check
                        // above, so a list of only nulls runs the query with an empty @Ids table.
                        command.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", ids.Where(item => item != null).ToList()));

                        if (domainIds.Count > 1)
                        {
                            command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@DomainIds", domainIds));
                        }
                        else
                        {
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainIds.First()));
                        }

                        using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Only the part after the last dot names the reader column. For
                                // example, "PVLabel.Text" is read as "Text", because the result
                                // set carries bare column names.
                                id = (TConceptId)reader[tableConceptId.Split('.').Last()];

                                // Cette colonne peut etre vide dans la base de données.
                                if (tableConceptId != tableConceptValue)
                                {
                                    if (reader[tableConceptValue.Split('.').Last()] != DBNull.Value)
                                    {
                                        value = (TConceptValue)reader[tableConceptValue.Split('.').Last()];
                                    }
                                    else
                                    {
                                        value = default(TConceptValue);
                                    }
                                }

                                // One identifier can match several rows, for example through a
                                // join, and every value is kept in the order read. When the id
                                // column is also the value column, the value stays at
                                // default(TConceptValue).
                                if (!existingIds.ContainsKey(id))
                                {
                                    existingIds.Add(id, new List<TConceptValue>() { value });
                                }
                                else
                                {
                                    existingIds[id].Add(value);
                                }
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException exception)
                {
                    new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                // The scope is completed only when no violation was recorded.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }

            return existingIds;
        }

        /// <summary>
        /// Obtenir la liste des valeurs correspondant aux identifiants.
        /// </summary>
        /// <typeparam name="T">Le type de la liste des identifiants à vérifier.</typeparam>
        /// <param name="ids">Liste d'identifiants à vérifier.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableConceptId">Le nom du partie du concept correspondant à l'identifiant.</param>
        /// <param name="tableConceptValue">Le nom du partie du concept correspondant à la valeur.</param>
        /// <param name="connect">Le connecteur.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Liste des valeurs correspondant aux identifiants.</returns>
        public Dictionary<T, T> GetValues<T>(List<T> ids, string tableName, string tableConceptId, string tableConceptValue, Lanlavik.Data.ConnectBase connect, BusinessResult businessResult) where T : struct
        {
            // Defaults to the current domain only.
            return this.GetValues(ids, tableName, tableConceptId, tableConceptValue, DataKinds.Database, connect, businessResult);
        }

        /// <summary>
        /// Obtenir la liste des entités dont les identifiants ne sont pas null et qui n'existent pas.
        /// </summary>
        /// <typeparam name="TEntity">Le type d'entité.</typeparam>
        /// <param name="entities">Les entités.</param>
        /// <param name="selector">Le délégué de sélection de l'identifiant de l'entité.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableId">Le nom du partie du concept correspondant à l'identifiant.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">Le connecteur.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Liste d'entités dont les identifiants ne sont pas null et qui n'existent pas.</returns>
        public List<TEntity> GetUnexistingDataEntities<TEntity>(
            List<TEntity> entities,
            Func<TEntity, Guid?> selector,
            string tableName,
            string tableId,
            DataKinds dataKinds,
            Connect connect,
            BusinessResult businessResult)
            where TEntity : class
        {
            ParameterHelper.CheckNullParameter(entities, "entities");
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(tableId, "tableId");

            List<Guid> ids = null;
            List<Guid> unExistingIds = null;
            List<TEntity> unExistingEntities = new List<TEntity>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Null and empty Guids are excluded and duplicates are removed before the lookup, so
            // each distinct id is checked only once.
            ids = entities.Select(selector).Where(item =>!Lanlavik.GuidHelper.IsNullOrEmpty(item)).Select(item => item.Value).Distinct().ToList();
            // When no entity has a usable id, the method returns an empty list without querying.
            if (ids.Any())
            {
                unExistingIds = this.GetUnexistingIds(ids, tableName, tableId, dataKinds, connect, businessResult);

                // unExistingIds is null when the lookup failed, and the success test is made first
                // so that Any is never called on null.
                if (businessResult.IsSuccess && unExistingIds.Any())
                {
                    // Every entity whose id is missing is returned, including several entities
                    // that share the same missing id.
                    unExistingEntities = entities.Where(item => !Lanlavik.GuidHelper.IsNullOrEmpty(selector(item)) && unExistingIds.Contains(selector(item).Value)).ToList();
                }
            }

            return unExistingEntities;
        }

        /// <summary>
        /// Obtenir la liste des entités dont les identifiants ne sont pas null et qui n'existent pas.
        /// </summary>
        /// <typeparam name="TEntity">Le type d'entité.</typeparam>
        /// <param name="entities">Les entités.</param>
        /// <param name="selector">Le délégué de sélection de l'identifiant de l'entité.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableId">Le nom du partie du concept correspondant à l'identifiant.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Liste d'entités dont les identifiants ne sont pas null et qui n'existent pas.</returns>
        public List<TEntity> GetUnexistingDataEntities<TEntity>(
            List<TEntity> entities,
            Func<TEntity, Guid?> selector,
            string tableName,
            string tableId,
            BusinessResult businessResult)
            where TEntity : class
        {
            // Defaults to the current domain only, with a null connector.
            return this.GetUnexistingDataEntities(entities, selector, tableName, tableId, DataKinds.Database, null, businessResult);
        }

        /// <summary>
        /// Basculer les ids d'une entité d'un ancien à un nouveau.
        /// </summary>
        /// <typeparam name="T">Le type de la liste des identifiants à vérifier.</typeparam>
        /// <param name="tableAndColumnNames">Les noms des tables et de leurs colonnes.</param>
        /// <param name="oldAndNewIds">Les anciens identifiants et les nouveaux.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">Le connecteur.</param>
        /// <param name="businessResult">Résultat métier.</param>
        public void SwitchEntityIds<T>(Dictionary<string, string> tableAndColumnNames, Dictionary<T, T> oldAndNewIds, DataKinds dataKinds, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
            where T : struct
        {
            ParameterHelper.CheckNullParameter(tableAndColumnNames, "tableAndColumnNames");
            ParameterHelper.CheckNullParameter(oldAndNewIds, "oldAndNewIds");
            ParameterHelper.CheckNullParameter(dataKinds, "dataKinds");

            string updateQuery;
            Microsoft.Data.SqlClient.SqlCommand command;
            Connect connectLocal;
            string tableName;
            string columnName;
            T oldId;
            T newId;
            List<int> domainIds = new List<int>();
            BusinessResult localBusinessResult = new BusinessResult();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if ((dataKinds & DataKinds.Database) == DataKinds.Database)
            {
                domainIds.Add(SqlQueryService.GetCurrentDomainId());
            }

            if ((dataKinds & DataKinds.Dictionary) == DataKinds.Dictionary)
            {
                BusinessResult domainBusinessResult;
                domainIds.Add(PVContextService.GetLanlavikDomain(out domainBusinessResult));
                businessResult.Merge(domainBusinessResult);
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    // Every table and column pair is updated for every old and new id pair, all
                    // inside one transaction scope. That scope is completed only if no violation
                    // was recorded.
                    foreach (KeyValuePair<string, string> tableAndColumn in tableAndColumnNames)
                    {
                        tableName = tableAndColumn.Key;
                        columnName = tableAndColumn.Value;

                        foreach (KeyValuePair<T, T> oldAndNewId in oldAndNewIds)
                        {
                            oldId = oldAndNewId.Key;
                            newId = oldAndNewId.Value;
                            // A pair whose new id is default(T), such as Guid.Empty or 0, is
                            // skipped, so the old id is left in place rather than being
                            // overwritten with an empty value.
                            if (!EqualityComparer<T>.Default.Equals(newId, default(T)))
                            {
                                // The update is limited to rows in the selected domains, so rows
                                // belonging to other domains keep the old id.
                                updateQuery = string.Format(CultureInfo.InvariantCulture, @" UPDATE {0}
                                                SET {0}.{1} = @NewId
                                                WHERE
                                                    {0}.{1} = @OldId
                                                    AND 
                                                    {0}.DomainId IN (SELECT Id FROM @DomainIds) ", tableName, columnName);

                                // A SQL error on one update is recorded and the loops carry on, so
                                // later updates still run. The whole scope is then left incomplete
                                // because of the recorded violation.
                                try
                                {
                                    using (command = connectLocal.CreateSqlCommand(updateQuery))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@DomainIds", domainIds));
                                        command.Parameters.Add(SqlParameterHelper.GetParameter("@OldId", oldId.ToString()));
                                        command.Parameters.Add(SqlParameterHelper.GetParameter("@NewId", newId.ToString()));
                                        SqlQueryService.ExecuteUpdateQuery(command, localBusinessResult);
                                    }
                                }
                                catch (Microsoft.Data.SqlClient.SqlException exception)
                                {
                                    new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                                }
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Obtenir les clés, valeurs correspondant aux identifiants.
        /// </summary>
        /// <param name="ids"> listes d'identifiants à vérifier.</param>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableId">Le nom du partie du concept correspondant à l'identifiant.</param>
        /// <param name="tableCriteria1">le pourtant qui doit etre concatené avec.</param>
        /// <param name="tableCriteria2">le pourtant qui doit etre concatené avec.</param>
        /// <param name="tableWhereCriteria">le pourtant qui doit etre concatené avec.</param>
        /// <param name="connect">Le connecteur.</param>
        /// <param name="businessResult">Résultatmétier</param>
        /// <returns>le résultat </returns>
        public Dictionary<KeyValuePair<Guid, Guid>, List<Guid>> GetIdsSortedBy2Elements(List<Guid> ids, string tableName, string tableId, string tableCriteria1, string tableCriteria2, string tableWhereCriteria, Connect connect, BusinessResult businessResult)
        {
            /// <summary>
            /// Les parameters
            /// </summary>
            ParameterHelper.CheckNullParameter(ids, "ids");
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(tableId, "tableId");
            ParameterHelper.CheckNullParameter(tableCriteria1, "tableCriteria1");
            ParameterHelper.CheckNullParameter(tableCriteria2, "tableCriteria2");
            ParameterHelper.CheckNullParameter(tableWhereCriteria, "tableWhereCriteria");

            /// <summary>
            /// Les variables
            /// </summary>

            Lanlavik.Progiciel.Data.Connect connectLocal;
            string selectQuery;
            Dictionary<KeyValuePair<Guid, Guid>, List<Guid>> existingIds = new Dictionary<KeyValuePair<Guid, Guid>, List<Guid>>();
            // The starting key is the default pair of two empty Guids. The first row always
            // creates a group, even when its criteria are both empty.
            KeyValuePair<Guid, Guid> key = new KeyValuePair<Guid, Guid>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty id list returns an empty dictionary without opening a transaction.
            if (ids.Any())
            {
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    try
                    {
                        /// <summary>
                        /// La requéte SQL.
                        /// </summary>
                        selectQuery = string.Format
                        (
                            CultureInfo.InvariantCulture,
                            @"  SELECT 
                                        {0}.{1}, 
                                        {0}.{2}, 
                                        {0}.{3}
                                    FROM 
                                        {0}
                                    WHERE 
                                        {0}.{4} IN (SELECT Id FROM @Ids)
                                    AND
                                        {0}.DomainId = @DomainId
                                    ORDER BY 
                                        {2}, {3};",
                            tableName, tableId, tableCriteria1, tableCriteria2, tableWhereCriteria
                        );

                        /// <summary>
                        /// Les valeurs sont stockées dans un KeyValuePair
                        /// </summary>

                        try
                        {
                            using (Microsoft.Data.SqlClient.SqlCommand command = connectLocal.CreateSqlCommand(selectQuery))
                            {
                                /// <summary>
                                /// La creation des paramétres.
                                /// </summary>
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                                // Only the current domain is searched here, whatever domains other
                                // methods would allow.
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader())
                                {
                                    /// <summary>
                                    /// on boucle et on stock les données en mémoire.
                                    /// </summary>
                                    existingIds = new Dictionary<KeyValuePair<Guid, Guid>, List<Guid>>();
                                    while (reader.Read())
                                    {
                                        Guid id = SqlQueryService.GetGuidFromDataReader(reader, tableId);
                                        Guid criteria1Value = SqlQueryService.GetGuidFromDataReader(reader, tableCriteria1);
                                        Guid criteria2Value = SqlQueryService.GetGuidFromDataReader(reader, tableCriteria2);

                                        // Rows arrive sorted by the two criteria columns, so equal
                                        // pairs are contiguous and a new group starts only when
                                        // the pair changes. For example, rows with pairs (A,B),
                                        // (A,B), (A,C) give two keys: (A,B) holding two ids and
                                        // (A,C) holding one.
                                        if (existingIds.Count == 0 || key.Key != criteria1Value || key.Value != criteria2Value)
                                        {
                                            key = new KeyValuePair<Guid, Guid>(criteria1Value, criteria2Value);
                                            existingIds.Add(key, new List<Guid>());
                                        }

                                        existingIds[key].Add(id);
                                    }
                                }
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException exception)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                            // Returning here skips completing the scope, so it rolls back. The
                            // finally block still releases the connector.
                            return null;
                        }

                        // Reached only when the read succeeded. The scope is completed unless a
                        // violation was already present in the result.
                        if (!businessResult.HasViolations())
                        {
                            transactionScope.Complete();
                        }
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }

            return existingIds;
        }

        /// <summary>
        /// Lock les tables par des locks en lecture.
        /// </summary>
        /// <param name="tableNamesAndIds">Les noms de la table et de l'identifiant de la table.</param>
        /// <param name="ids">Les identifiants de la table mère.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">La connection à la base de données.</param>
        /// <param name="businessResult">Résultat métier.</param>
        public void LockDatabasePages2(List<KeyValuePair<string, string>> tableNamesAndIds, HashSet<Guid> ids, DataKinds dataKinds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(tableNamesAndIds, "tableNamesAndIds");

            List<int> domainIds = null;
            Connect connectLocal;
            string lockQuery;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            domainIds = SqlQueryService.GetDomainIds(dataKinds, businessResult);

            if (businessResult.IsSuccess && ids.Any())
            {
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    try
                    {
                        // This takes exactly two table entries. The first is the locked child
                        // table and its key column, and the second is the parent table and its
                        // column joined to it. The parent is filtered by its ActionId column, and
                        // both sides must share the same DomainId.
                        lockQuery = string.Format(
                            CultureInfo.InvariantCulture,
                            @"SELECT {0}.{1}
                                                FROM {0} WITH (PAGLOCK, XLOCK)
                                                INNER JOIN {2} ON {2}.{3} = {0}.{1} 
                                                    AND {2}.DomainId = {0}.DomainId
                                                WHERE {2}.{4} in (Select Id From @Ids)
                                                AND {0}.DomainId {5};",
                            tableNamesAndIds[0].Key,
                            tableNamesAndIds[0].Value,
                            tableNamesAndIds[1].Key,
                            tableNamesAndIds[1].Value,
                            "ActionId",
                            this.GetDomainSubQuery(domainIds));

                        using (Microsoft.Data.SqlClient.SqlCommand command = connectLocal.CreateSqlCommand(lockQuery))
                        {
                            /// <summary>
                            /// CommandTimeout est en seconde.
                            /// </summary>
                            if (command.CommandTimeout < 60)
                            {
                                command.CommandTimeout = 60;
                            }

                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

                            if (domainIds.Count > 1)
                            {
                                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@DomainIds", domainIds));
                            }
                            else
                            {
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainIds.First()));
                            }

                            // The SELECT results are ignored. The statement is run only to take
                            // exclusive page or row locks, which are held until the enclosing
                            // transaction ends.
                            command.ExecuteNonQuery();
                        }

                        if (!businessResult.HasViolations())
                        {
                            transactionScope.Complete();
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException exception)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
        }

        /// <summary>
        /// Lock les tables par des locks en lecture.
        /// </summary>
        /// <param name="tableNamesAndIds">Les noms de la table et de l'identifiant de la table.</param>
        /// <param name="ids">Les identifiants de la table mère.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">La connection à la base de données.</param>
        /// <param name="businessResult">Résultat métier.</param>
        public void LockDatabasePages(List<KeyValuePair<string, string>> tableNamesAndIds, HashSet<Guid> ids, DataKinds dataKinds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(tableNamesAndIds, "tableNamesAndIds");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            foreach (KeyValuePair<string, string> table in tableNamesAndIds)
            {
                BusinessResult localBusinessResult = new BusinessResult();
                this.LockDatabasePages(table.Key, table.Value, ids, dataKinds, connect, localBusinessResult);

                // Each table gets its own result, which is merged into the caller's result. The
                // loop stops at the first table that fails, so later tables are not locked.
                businessResult.Merge(localBusinessResult);
                if (!localBusinessResult.IsSuccess)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Lock les pages des tables par des locks en lecture.
        /// </summary>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableId">Le nom de la colonne contenant l'id.</param>
        /// <param name="ids">Les identifiants de la table mère.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">La connection à la base de données.</param>
        /// <param name="businessResult">Résultat métier.</param>
        public void LockDatabasePages(string tableName, string tableId, HashSet<Guid> ids, DataKinds dataKinds, Connect connect, BusinessResult businessResult)
        {
            // Takes exclusive page locks on the matching rows' pages.
            this.LockDatabase(tableName, tableId, ids, dataKinds, LockType.Page, connect, businessResult);
        }

        /// <summary>
        /// Lock les lignes des tables par des locks en lecture.
        /// </summary>
        /// <param name="tableNamesAndIds">Les noms de la table et de l'identifiant de la table.</param>
        /// <param name="ids">Les identifiants de la table mère.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">La connection à la base de données.</param>
        /// <param name="businessResult">Résultat métier.</param>
        public void LockDatabaseRows(List<KeyValuePair<string, string>> tableNamesAndIds, HashSet<Guid> ids, DataKinds dataKinds, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(tableNamesAndIds, "tableNamesAndIds");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            foreach (KeyValuePair<string, string> table in tableNamesAndIds)
            {
                BusinessResult localBusinessResult = new BusinessResult();
                this.LockDatabaseRows(table.Key, table.Value, ids, dataKinds, connect, localBusinessResult);

                businessResult.Merge(localBusinessResult);
                if (!localBusinessResult.IsSuccess)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Lock les ligne des tables par des locks en lecture.
        /// </summary>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableId">Le nom de la colonne contenant l'id.</param>
        /// <param name="ids">Les identifiants de la table mère.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="connect">La connection à la base de données.</param>
        /// <param name="businessResult">Résultat métier.</param>
        public void LockDatabaseRows(string tableName, string tableId, HashSet<Guid> ids, DataKinds dataKinds, ConnectBase connect, BusinessResult businessResult)
        {
            // Takes exclusive row locks on the matching rows.
            this.LockDatabase(tableName, tableId, ids, dataKinds, LockType.Row, connect, businessResult);
        }

        /// <summary>
        /// Lock la table par des locks en lecture.
        /// </summary>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="tableId">Le nom de la colonne contenant l'id.</param>
        /// <param name="ids">Les identifiants de la table mère.</param>
        /// <param name="dataKinds">La liste de types de données à récupérer.</param>
        /// <param name="lockType">Le type de lock à la table.</param>
        /// <param name="connect">La connection à la base de données.</param>
        /// <param name="businessResult">Résultat métier.</param>
        public void LockDatabase(string tableName, string tableId, HashSet<Guid> ids, DataKinds dataKinds, LockType lockType, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(tableId, "tableId");
            ParameterHelper.CheckNullParameter(ids, "ids");
            ParameterHelper.CheckNullParameter(dataKinds, "dataKinds");
            ParameterHelper.CheckNullParameter(lockType, "lockType");

            string lockQuery;
            List<int> domainIds = null;
            string lockTypeQueryPart = string.Empty;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            domainIds = SqlQueryService.GetDomainIds(dataKinds, businessResult);

            // When the domain lookup fails or the set is empty, the method returns without opening
            // a transaction or taking any lock.
            if (businessResult.IsSuccess && ids.Any())
            {
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    /// Le connecteur.
                    ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);

                    try
                    {
                        /// Le type de lock.
                        switch (lockType)
                        {
                            case LockType.Page:
                                lockTypeQueryPart = "PAGLOCK";
                                break;
                            case LockType.Row:
                                lockTypeQueryPart = "ROWLOCK";
                                break;
                            default:
                                break;
                        }

                        // XLOCK combined with the granularity hint takes exclusive locks on the
                        // matching rows of this table for the domains selected.
                        lockQuery = string.Format(CultureInfo.InvariantCulture, @"SELECT {0}.{1}
                                                    FROM {0} WITH ({3},XLOCK)
                                                    WHERE {0}.{1} IN (SELECT Id FROM @Ids)
                                                    AND {0}.DomainId {2} ;", tableName, tableId, this.GetDomainSubQuery(domainIds), lockTypeQueryPart);

                        using (Microsoft.Data.SqlClient.SqlCommand command = connectLocal.CreateSqlCommand(lockQuery))
                        {
                            /// <summary>
                            /// CommandTimeout est en seconde.
                            /// </summary>
                            if (command.CommandTimeout < 60)
                            {
                                command.CommandTimeout = 60;
                            }

                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

                            if (domainIds.Count > 1)
                            {
                                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@DomainIds", domainIds));
                            }
                            else
                            {
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainIds.First()));
                            }

                            command.ExecuteNonQuery();
                        }

                        // The scope is completed only when no violation was recorded. If it is
                        // left incomplete, disposing it rolls back, and the locks are released
                        // with that rollback.
                        if (!businessResult.HasViolations())
                        {
                            transactionScope.Complete();
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException exception)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
        }
    }
}
