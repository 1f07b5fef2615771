/*
 * Reads and writes guidance points in PV.GuidancePoint, limited to the current domain, and keeps
 * their map objects in step through MapObjectDalService. Add and update first tag each map object
 * that a point references with the sheet's guidance-point business kind. They then write those map
 * objects and run one INSERT or UPDATE command per point. Delete collects the map object ids
 * before removing the points and then removes those map objects. Loading builds its SELECT from a
 * FROM block and a WHERE block, and their placeholders must match a parameter list that is built
 * separately; copying reuses that loader. Each INSERT, UPDATE and DELETE passes through
 * SyncSqlQueryService with the Guidance concept, and SqlExceptions from these commands become
 * BusinessResult violations.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Config.Sheet;

using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Service d'accès a la base de donnée pour les données de la carte de guidage
    /// </summary>
    public class GuidancePointDalService
    {
        /// <summary>
        /// SyncConcept du service de synchronisation 
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.Guidance;

        /// <summary>
        /// Ajouter des points de guidage
        /// </summary>
        /// <param name="guidancePointFilter">Filtre à appliquer</param>
        /// <param name="guidancePoints">Points guidage</param>
        /// <param name="mapObjects">Objets carte associés</param>
        /// <param name="sheetId">Identifiant de la ressource carte</param>
        /// <param name="connect">Connection</param>
        /// <returns>Business result</returns>
        public BusinessResult AddGuidancePoints(GuidancePointFilter guidancePointFilter, GuidancePointCollection guidancePoints, List<PVMapObject> mapObjects, System.Guid sheetId, Progiciel.Data.Connect connect)
        {
            // Both collections must be non-null. An empty guidancePoints collection still lets the
            // map objects be added below but inserts no rows.
            ParameterHelper.CheckNullParameter(guidancePoints, nameof(guidancePoints));
            ParameterHelper.CheckNullParameter(mapObjects, nameof(mapObjects));
            // guidancePointFilter is dereferenced here, so it must not be null. Whether the call
            // runs at sync level is handed to the sync parameter check.
            SyncSqlQueryService.CheckSyncNullParameter(guidancePointFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            BusinessResult businessResult = new BusinessResult();

            // One parameterized INSERT text is reused for every point. DomainId comes from the
            // domain parameter, not from the point.
            System.String addGuidancePointsQuerySQL = @"INSERT INTO PV.GuidancePoint (Id, DomainId, MapObjectId, Name, Comment, GuidanceId) 
                                            VALUES (@Id, @DomainId, @MapObjectId, @Name, @Comment, @GuidanceId);";

            // Resolved once per call. The sheet's business kind is read first and then mapped to
            // the id for ObjectKind.GuidancePoint. Both lookups share this connection and
            // businessResult.
            System.Guid sheetBusinessKindId = Core.Map.MapObjectDalService.GetObjectBusinessKindId(ObjectKind.GuidancePoint, SheetDalService.GetSheetBusinessKindKind(sheetId, connect, businessResult), connect, businessResult);
            // Tags each map object referenced by a point with that id. Map objects that no point
            // refers to keep their current business kind.
            foreach (GuidancePoint guidancePoint in guidancePoints)
            {
                // Null points and points without a map object id are skipped by the tagging.
                if (guidancePoint != null && !GuidHelper.IsNullOrEmpty(guidancePoint.MapObjectId))
                {
                    // The first map object whose Id matches is the one updated. A point whose map
                    // object is not in the list leaves the list unchanged.
                    if (mapObjects.Find(mo => mo.Id == guidancePoint.MapObjectId) != null)
                    {
                        mapObjects.Find(mo => mo.Id == guidancePoint.MapObjectId).ObjectBusinessKindId = sheetBusinessKindId;
                    }
                }
            }

            // Map objects are written before the guidance points, and only when there is at least
            // one and sheetId is set. With an empty sheetId nothing is added to the map objects
            // here, although tagging has already happened.
            if (mapObjects.Any() && sheetId != System.Guid.Empty)
            {
                // Violations from this insert are collected in businessResult but do not stop the
                // guidance point inserts below.
                new Lanlavik.PV.Core.Map.MapObjectDalService().AddMapObjects(sheetId, mapObjects, connect, businessResult);
            }

            // No transaction scope is opened here, so the inserts run under whatever transaction
            // the caller's connection is part of.
            foreach (var guidancePoint in guidancePoints)
            {
                try
                {
                    using (SqlCommand addGuidancePointsCommand = connect.CreateSqlCommand(addGuidancePointsQuerySQL))
                    {
                        // A new command is created per point and its parameters are filled before
                        // the sync context is applied, which happens right before execution.
                        SetAddingSqlParameters(addGuidancePointsCommand, guidancePoint);
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, addGuidancePointsCommand);
                        addGuidancePointsCommand.ExecuteNonQuery();
                    }
                }
                catch (SqlException e)
                {
                    // The first SqlException is analyzed against the failing point and ends the
                    // loop. Later points are not inserted, and earlier ones are not undone by this
                    // method. Example: with P1, P2 and P3 and a SQL error on P2, P1 stays
                    // inserted, P2 gets a violation and P3 is never tried.
                    SqlDataExceptionHandlerGuidancePoint handler = new SqlDataExceptionHandlerGuidancePoint();
                    handler.Analyze(e, guidancePoint, businessResult);
                    break;
                }
            }

            // Carries map object violations and insert violations together; callers inspect it
            // rather than catching SqlException.
            return businessResult;
        }

        /// <summary>
        /// Setting Sql Parameters for addition query.
        /// </summary>
        /// <param name="addGuidancePointCommand">Command to add a guidance point.</param>
        /// <param name="guidancePoint">Guidance point.</param>
        private void SetAddingSqlParameters(SqlCommand addGuidancePointCommand, GuidancePoint guidancePoint)
        {
            // Clearing first keeps the parameter set exact even if a command is reused. The names
            // must match the placeholders in the INSERT text.
            addGuidancePointCommand.Parameters.Clear();
            // Takes no argument, so the DomainId value is supplied by SqlQueryService and ties
            // each row to the current domain.
            addGuidancePointCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            addGuidancePointCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", guidancePoint.Id));
            addGuidancePointCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", guidancePoint.MapObjectId));
            addGuidancePointCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", guidancePoint.Name, false));
            addGuidancePointCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", guidancePoint.Comment, false));
            addGuidancePointCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@GuidanceId", guidancePoint.GuidanceId));
        }

        /// <summary>
        /// Supprimer des points de guidage
        /// </summary>
        /// <param name="guidancePointFilter">Filtre à appliquer</param>
        /// <param name="guidanceIds">Identifiant du guidage associé</param>
        /// <returns>Business result</returns>
        public BusinessResult DeleteGuidancePoints(GuidancePointFilter guidancePointFilter, System.Collections.Generic.List<System.Guid> guidanceIds, ConnectBase connect)
        {
            // Only guidanceIds is null-checked. The filter is dereferenced on the next line, so it
            // must be non-null as well.
            ParameterHelper.CheckNullParameter(guidanceIds, nameof(guidanceIds));
            SyncSqlQueryService.CheckSyncNullParameter(guidancePointFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            System.String deleteGuidancePointQuerySQL;
            SqlCommand deleteGuidancePointCommand;
            BusinessResult businessResult = new BusinessResult();
            //On récupère la transaction si elle existe ou on la crée
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                //On récupère la connection si elle existe ou on la crée
                ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);
                // A SqlException anywhere in this block skips Complete. The scope is then disposed
                // without completion, so the point deletion and the map object removal roll back
                // together.
                try
                {
                    // Must run before the DELETE below, because afterwards the point rows that
                    // reference these map objects are gone. Empty ids are already dropped by the
                    // helper.
                    System.Collections.Generic.List<System.Guid> mapObjectIds = GetGuidancePointMapObjectsIds(guidanceIds, connectLocal);

                    // Removes every guidance point that belongs to any listed guidance within the
                    // current domain. An empty guidanceIds list matches no rows.
                    deleteGuidancePointQuerySQL = @"  DELETE PV.GuidancePoint 
                                                    FROM PV.GuidancePoint
													WHERE PV.GuidancePoint.GuidanceId IN (SELECT Id FROM @GuidanceIds) 
													AND DomainId = @DomainId;";
                    using (deleteGuidancePointCommand = connectLocal.CreateSqlCommand(deleteGuidancePointQuerySQL))
                    {
                        deleteGuidancePointCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The ids go in as a table-valued parameter, so the size of the list never
                        // changes the SQL text.
                        deleteGuidancePointCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, deleteGuidancePointCommand);
                        deleteGuidancePointCommand.ExecuteNonQuery();
                    }

                    // At sync level only the guidance point rows are removed, and the collected
                    // map objects stay in place.
                    if (guidancePointFilter == null || guidancePointFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                    {
                        // Shares connectLocal, the transaction scope and businessResult with the
                        // point deletion.
                        new Lanlavik.PV.Core.Map.MapObjectDalService().DeleteMapObjects(mapObjectIds, connectLocal, businessResult);
                    }

                    // Any violation, including one raised by the map object deletion, leaves the
                    // scope uncompleted, so everything done inside it rolls back.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // The reference point handler records the SQL error in businessResult, and the
                    // method still returns normally.
                    SqlDataExceptionHandlerReferencePoint handler = new SqlDataExceptionHandlerReferencePoint();
                    handler.Analyze(e, businessResult);
                }
                finally
                {
                    // Runs on both success and failure, before the scope is disposed. It receives
                    // both the local connection and the caller's connection.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
                // Returned from inside the using block, so the scope's Dispose runs afterwards and
                // commits only if Complete was called.
                return businessResult;
            }
        }

        /// <summary>
        /// Charger un ou des points de guidage
        /// </summary>
        /// <param name="level">Niveau de chargement</param>
        /// <param name="ids">Identifiants des points de guidage que l'on souhaite charger</param>
        /// <param name="filter">Filtre à appliquer</param>
        /// <returns>Business result</returns>
        public BusinessResult<GuidancePointCollection> LoadGuidancePoints(LoadingLevel level, List<System.Guid> ids, GuidancePointFilter filter)
        {
            // A null connection lets DalHelper.GetConnectLocal supply one, which the finally block
            // of the overload releases.
            return LoadGuidancePoints(level, ids, filter, null);
        }

        /// <summary>
        /// Charger un ou des points de guidage
        /// </summary>
        /// <param name="level">Niveau de chargement</param>
        /// <param name="ids">Identifiants des points de guidage que l'on souhaite charger</param>
        /// <param name="filter">Filtre à appliquer</param>
        /// <param name="connect">Progiciel 'Connect'</param>
        /// <returns>Business result</returns>
        public BusinessResult<GuidancePointCollection> LoadGuidancePoints(LoadingLevel level, List<System.Guid> ids, GuidancePointFilter filter, Progiciel.Data.Connect connect)
        {
            // filter is required here, unlike the query helpers below, which also accept null.
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Sync);

            BusinessResult<GuidancePointCollection> businessResult = new BusinessResult<GuidancePointCollection>();

            System.String loadGuidancePointsQueryFromBeginningSQL;
            SqlCommand loadGuidancePointsCommand;
            SqlDataReader loadGuidancePointsReader;

            GuidancePointCollection targets = new GuidancePointCollection();
            GuidancePoint target;

            // Read once for the whole load. When it is Delete, each row yields only its id.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            Progiciel.Data.Connect connectLocal = null;

            // Either the caller's connection or a local one; the finally block below releases it.
            connectLocal = DalHelper.GetConnectLocal(connect);

            #region Requête sql

            // Projects only PV.GuidancePoint columns, aliased to the names the reader loop uses.
            // The text keeps its @SELECT marker, and the helpers append a FROM block and an @WHERE
            // block.
            loadGuidancePointsQueryFromBeginningSQL = "@SELECT PV.GuidancePoint.Id as GuidancePointId,\r\n" +
                                                        "PV.GuidancePoint.Name as Name,\r\n" +
                                                        "PV.GuidancePoint.Comment as Comment,\r\n" +
                                                        "PV.GuidancePoint.MapObjectId as MapObjectId,\r\n" +
                                                        "PV.GuidancePoint.GuidanceId as GuidanceId ";

            // In sync mode the FROM block gets an @ prefix; otherwise it is a plain FROM.
            loadGuidancePointsQueryFromBeginningSQL += GetFromQueryForLoadingGuidancePointQuery(filter);

            // The WHERE block and the parameter list follow the same branches. Example: for level
            // One with ids [X] and no GuidanceIds, the clause is the domain test plus Id =
            // @GuidancePointId, and the parameters are @DomainId and @GuidancePointId = X.
            loadGuidancePointsQueryFromBeginningSQL += GetWhereQueryForLoadingGuidancePointQuery(level, filter);

            #endregion
            #region Ouverture d 'un datareader

            // A SqlException here is handed to the handler and the method returns the result with
            // its violations and no value; any other exception escapes after the
            // finally block has released the local connection.
            try
            {
                using (loadGuidancePointsCommand = connectLocal.CreateSqlCommand(loadGuidancePointsQueryFromBeginningSQL))
                {
                    loadGuidancePointsCommand.Parameters.Clear();
                    // Filled from the helper so the parameter set matches the clauses chosen for
                    // this filter and level.
                    loadGuidancePointsCommand.Parameters.AddRange(GetParametersForLoadingGuidancePointQuery(filter, level, ids).ToArray());
                    // Called after the parameters are attached and before execution, with the
                    // assembled text's table name and key column.
                    loadGuidancePointsCommand.CompleteQuery("PV.GuidancePoint", "Id");
                    #endregion
                    using (loadGuidancePointsReader = loadGuidancePointsCommand.ExecuteReader())
                    {
                        #region Boucle sur la lecture des informations dans la base
                        // One GuidancePoint is built per row. Zero rows give an empty collection
                        // as Value, not null.
                        while (loadGuidancePointsReader.Read())
                        {
                            //Instanciation d'un nouveauxpoint de guidage
                            target = new GuidancePoint();

                            #region Lecture des champs

                            // on renseigne que l'identifiant dans le cas d'une suppression
                            target.Id = SyncSqlQueryService.GetEntityId<System.Guid>(loadGuidancePointsReader, "GuidancePointId");

                            // sinon on charge les infos du point de guidage
                            if (syncAction != SyncAction.Delete)
                            {
                                // These four fields are read only when the sync action is not
                                // Delete. For a delete they keep their defaults.
                                target.Comment = SqlQueryService.GetStringFromDataReader(loadGuidancePointsReader, "Comment");
                                target.Name = SqlQueryService.GetStringFromDataReader(loadGuidancePointsReader, "Name");
                                target.MapObjectId = SqlQueryService.GetGuidFromDataReader(loadGuidancePointsReader, "MapObjectId");
                                target.GuidanceId = SqlQueryService.GetGuidFromDataReader(loadGuidancePointsReader, "GuidanceId");
                            }

                            
                            #endregion

                            //On ajoute le point de guidage à la liste des points de guidage résultat
                            targets.Add(target);
                        }
                        #endregion
                        #region Traitements des erreurs SQL
                    }
                }
            }
            catch (SqlException e)
            {
                // The same reference point handler as in the delete method analyzes the error.
                SqlDataExceptionHandlerReferencePoint handler = new SqlDataExceptionHandlerReferencePoint();
                handler.Analyze(e, businessResult);
                return businessResult;
            }
            finally
            {
                // Releases connectLocal on every path, including the early return in the catch
                // block.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            #endregion
            //On affecte au résultat la liste des points de guidage
            businessResult.Value = targets;
            //On retourne le résultat
            return businessResult;


        }

        /// <summary>
        /// Mettre à jours des points de guidage
        /// </summary>
        /// <param name="guidancePointFilter">Filtre à appliquer</param>
        /// <param name="guidancePoints">Points de guidages</param>
        /// <param name="mapObjects">Objets de la carte</param>
        /// <param name="sheetId">Identifiant de la ressource carte</param>
        /// <returns>Business result</returns>
        public BusinessResult UpdateGuidancePoints(GuidancePointFilter guidancePointFilter, GuidancePointCollection guidancePoints, List<PVMapObject> mapObjects, System.Guid sheetId)
        {
            // guidancePointFilter must be non-null, as in the add method, since its level is read
            // directly.
            ParameterHelper.CheckNullParameter(guidancePoints, nameof(guidancePoints));
            ParameterHelper.CheckNullParameter(mapObjects, nameof(mapObjects));
            SyncSqlQueryService.CheckSyncNullParameter(guidancePointFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            BusinessResult businessResult = new BusinessResult();

            //Creation de la transaction locale
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // A RequiresNew scope and a freshly opened connection make this update independent
                // of any transaction or connection the caller holds.
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    connect.Open();
                    System.String updateGuidancePointsQuerySQL = @"  UPDATE PV.GuidancePoint SET
                                                        PV.GuidancePoint.MapObjectId = @MapObjectId,
                                                        PV.GuidancePoint.Name = @Name,
                                                        PV.GuidancePoint.Comment = @Comment,
                                                        PV.GuidancePoint.GuidanceId = @GuidanceId
                                                    WHERE PV.GuidancePoint.Id = @GuidancePointId
                                                    AND PV.GuidancePoint.DomainId = @DomainId;";

                    // Map objects are written first and inside the same scope, so a later
                    // violation rolls them back together with the point updates.
                    UpdateMapObjects(guidancePoints, mapObjects, sheetId, businessResult, connect);

                    // Each point updates its own row, matched by Id within the current domain.
                    foreach (var guidancePoint in guidancePoints)
                    {
                        try
                        {
                            using (SqlCommand updateGuidancePointsCommand = connect.CreateSqlCommand(updateGuidancePointsQuerySQL))
                            {
                                SetUpdatingSqlParameters(guidancePoint, updateGuidancePointsCommand);
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, updateGuidancePointsCommand);
                                // Zero affected rows means no row with that Id exists in the
                                // current domain. This is recorded as a NotExistError violation on
                                // that point, and the loop goes on to the next point.
                                if (updateGuidancePointsCommand.ExecuteNonQuery() == 0)
                                    businessResult.EntitiesRef[guidancePoint].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                            }
                        }
                        catch (SqlException e)
                        {
                            // A SqlException stops the loop, as in the add method. The violation
                            // it records keeps the scope from completing.
                            SqlDataExceptionHandlerGuidancePoint handler = new SqlDataExceptionHandlerGuidancePoint();
                            handler.Analyze(e, guidancePoint, businessResult);
                            break;
                        }
                    }

                    // Any violation, whether from the map objects, a missing row or a SQL error,
                    // rolls back the whole batch. Example: with three points where the second id
                    // does not exist, there is one NotExistError and none of the three updates
                    // persist.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }
            // By this point the connection is disposed and the scope has committed or rolled back.
            return businessResult;
        }

        private static void UpdateMapObjects(GuidancePointCollection guidancePoints, List<PVMapObject> mapObjects, System.Guid sheetId, BusinessResult businessResult, Progiciel.Data.Connect connect)
        {
            // Resolved once for the batch from the sheet's business kind, on the update's own
            // connection.
            System.Guid sheetBusinessKindId = Core.Map.MapObjectDalService.GetObjectBusinessKindId(ObjectKind.GuidancePoint, SheetDalService.GetSheetBusinessKindKind(sheetId, connect, businessResult), connect, businessResult);

            // Entries are dereferenced directly in the loop, so the collection must not contain
            // null points.
            using (List<GuidancePoint>.Enumerator guidancePointsEnumerator = guidancePoints.GetEnumerator())
            {
                while (guidancePointsEnumerator.MoveNext())
                {
                    GuidancePoint guidancePoint = guidancePointsEnumerator.Current;
                    // Only a point with a map object id that is present in mapObjects tags that
                    // object with the business kind id.
                    if (!GuidHelper.IsNullOrEmpty(guidancePoint.MapObjectId) && (mapObjects.Find(mo => mo.Id == guidancePoint.MapObjectId) != null))
                    {
                        mapObjects.Find(mo => mo.Id == guidancePoint.MapObjectId).ObjectBusinessKindId = sheetBusinessKindId;
                    }
                }
            }

            // Runs for any non-empty list, whatever the value of sheetId.
            if (mapObjects.Any())
            {
                // The two true flags and the default MapObjectTables value go to
                // MapObjectDalService unchanged, together with this connection and businessResult.
                new Lanlavik.PV.Core.Map.MapObjectDalService().UpdateMapObjects(mapObjects, sheetId, true, connect, businessResult, default(MapObjectTables), true);
            }
        }

        /// <summary>
        /// Setting Sql Parameters for a specific guidance point.
        /// </summary>
        /// <param name="guidancePoint">Guidance point to update.</param>
        /// <param name="updateGuidancePointsCommand">Update command to execute.</param>
        private void SetUpdatingSqlParameters(GuidancePoint guidancePoint, SqlCommand updateGuidancePointsCommand)
        {
            // Names must match the UPDATE text. @GuidancePointId carries the point's Id for the
            // WHERE clause.
            updateGuidancePointsCommand.Parameters.Clear();
            updateGuidancePointsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            updateGuidancePointsCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@GuidancePointId", guidancePoint.Id));
            updateGuidancePointsCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", guidancePoint.MapObjectId));
            updateGuidancePointsCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", guidancePoint.Name, false));
            updateGuidancePointsCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", guidancePoint.Comment, false));
            updateGuidancePointsCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@GuidanceId", guidancePoint.GuidanceId));
        }

        /// <summary>
        /// Recupère les ids des objets cartes associés aux points de guidages renseignées en prenant en compte le domaine en cours.
        /// </summary>
        /// <param name="guidanceIds">Ids des guidages.</param>
        /// <param name="connect">Connexion à la BDD.</param>
        /// <returns>Liste d'ids des objets cartes associés aux points de guidages.</returns>
        private System.Collections.Generic.List<System.Guid> GetGuidancePointMapObjectsIds(System.Collections.Generic.List<System.Guid> guidanceIds, ConnectBase connect)
        {
            // Uses the same guidance and domain filter as the DELETE, so it reads the map object
            // ids of exactly the rows about to be deleted.
            System.String loadGuidancePointMapObjectIdsQuerySQL = "SELECT PV.GuidancePoint.MapObjectId \r\n" +
                                                                    "FROM PV.GuidancePoint\r\n" +
                                                                    "WHERE PV.GuidancePoint.GuidanceId IN (SELECT Id FROM @GuidanceIds) \r\n" +
                                                                    "AND DomainId = @DomainId;";
            System.Collections.Generic.List<System.Guid> guidancePointMapObjectIds;
            using (SqlCommand loadGuidancePointMapObjectIdsCommand = connect.CreateSqlCommand(loadGuidancePointMapObjectIdsQuerySQL))
            {
                loadGuidancePointMapObjectIdsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Passed as a table-valued parameter, like in the DELETE.
                loadGuidancePointMapObjectIdsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));
                using (SqlDataReader loadGuidancePointMapObjectIdsReader = loadGuidancePointMapObjectIdsCommand.ExecuteReader())
                {
                    guidancePointMapObjectIds = new System.Collections.Generic.List<System.Guid>();

                    while (loadGuidancePointMapObjectIdsReader.Read())
                    {
                        guidancePointMapObjectIds.Add(SqlQueryService.GetGuidFromDataReader(loadGuidancePointMapObjectIdsReader, "MapObjectId"));
                    }
                }
            }
            // Null or empty map object ids are removed, and duplicates are kept. Example: rows A,
            // empty, A give [A, A].
            return guidancePointMapObjectIds.Where(guid => !GuidHelper.IsNullOrEmpty(guid)).ToList();
        }

        /// <summary>
        /// Récupère la collection des paramètres SQL pour le chargement des points de guidages
        /// </summary>
        /// <param name="filter">Filtre de chargement des points de guidages</param>
        /// <param name="level">Niveau de chargement des points de guidages</param>
        /// <param name="ids">Ids impactés</param>
        /// <returns>Collection des paramètres SQL</returns>
        private List<SqlParameter> GetParametersForLoadingGuidancePointQuery(GuidancePointFilter filter, LoadingLevel level, System.Collections.Generic.List<System.Guid> ids)
        {
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            // Always added, because every WHERE block starts with the DomainId test.
            sqlParameterList.Add(SqlQueryService.CreateDomainIdParameter());

            // A null filter takes the non-sync branch, where the level alone chooses the id
            // parameter.
            if (filter != null && filter.FilterInfoLevels == FilterInfoLevels.Sync)
            {
                // Added only when the sync filter has ids, matching the WHERE builder, which adds
                // its IN clause under the same test.
                if (filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Any())
                {
                    sqlParameterList.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", filter.SyncFilter.IdsToLoad));
                }
            }
            else
            {
                if (level == LoadingLevel.One)
                {
                    // LoadingLevel.One reads ids[0], so ids must hold at least one element; any
                    // further ids are ignored.
                    sqlParameterList.Add(SqlQueryService.CreateGuidParameter("@GuidancePointId", ids[0]));
                }
                else if (level == LoadingLevel.Many)
                {
                    sqlParameterList.Add(SqlQueryService.CreateGuidTableParameter("@GuidancePointIds", ids));
                }
                else if (filter != null && filter.MapFilter.MapObjectIds.IsNotNullOrEmpty())
                {
                    sqlParameterList.Add(SqlQueryService.CreateGuidTableParameter("@mapObjectIds", filter.MapFilter.MapObjectIds));
                }
            }

            // Added in both modes whenever GuidanceIds is non-null, even when it is empty; an
            // empty list then matches no rows.
            if (filter != null && filter.GuidanceIds != null)
            {
                sqlParameterList.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", filter.GuidanceIds));
            }

            return sqlParameterList;
        }

        /// <summary>
        /// Récupère le bloc WHERE de la requête de chargement des points de guidages 
        /// </summary>
        /// <param name="level">Niveau de chargement des points de guidages</param>
        /// <param name="filter">Filtre de chargement des points de guidages</param>
        /// <returns>Bloc WHERE de la requête de chargement</returns>
        private string GetWhereQueryForLoadingGuidancePointQuery(LoadingLevel level, GuidancePointFilter filter)
        {
            string queryPart = string.Empty;

            // A null filter falls to the else branch, which is also where non-sync filters go.
            if (filter != null && filter.FilterInfoLevels == FilterInfoLevels.Sync)
            {
                // Starts with the @WHERE marker and the domain test, like the non-sync branch.
                queryPart = " @WHERE PV.GuidancePoint.DomainId = @DomainId ";

                if (filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Any())
                {
                    // The same non-empty test as the parameter builder, so @IdsToLoad is declared
                    // whenever it is referenced.
                    queryPart += " AND PV.GuidancePoint.Id IN (SELECT Id FROM @IdsToLoad)";
                }

                if (filter.GuidanceIds != null)
                {
                    queryPart += " AND PV.GuidancePoint.GuidanceId IN (SELECT Id FROM @GuidanceIds) ";
                }
            }
            else
            {
                queryPart = " @WHERE PV.GuidancePoint.DomainId = @DomainId ";

                // For any other level without map object ids, only the domain and guidance filters
                // apply, so every matching point in the domain is loaded.
                if (level == LoadingLevel.One)
                {
                    queryPart += " AND PV.GuidancePoint.Id = @GuidancePointId";
                }
                else if (level == LoadingLevel.Many)
                {
                    queryPart += " AND PV.GuidancePoint.Id IN (SELECT Id FROM @GuidancePointIds)";
                }
                else if (filter != null && filter.MapFilter.MapObjectIds.IsNotNullOrEmpty())
                {
                    queryPart += " AND PV.GuidancePoint.MapObjectId IN (SELECT id FROM @mapObjectIds)";
                }

                // The same condition as in the parameter builder, so @GuidanceIds is declared
                // whenever the clause uses it.
                if (filter != null && filter.GuidanceIds != null)
                {
                    queryPart += " AND PV.GuidancePoint.GuidanceId IN (SELECT Id FROM @GuidanceIds) ";
                }

            }

            return queryPart;
        }

        /// <summary>
        /// Récupère le bloc FROM de la requête de chargement des points de guidages 
        /// </summary>
        /// <param name="filter">Filtre de chargement des points de guidages</param>
        /// <returns>Bloc FROM de la requête de chargement</returns>
        private string GetFromQueryForLoadingGuidancePointQuery(GuidancePointFilter filter)
        {
            string syncPrefix = string.Empty;

            // The LEFT OUTER JOIN keeps guidance points whose map object is missing or null. The
            // join also requires the map object to share the point's domain.
            string queryPart = @" {0}FROM PV.GuidancePoint 
                                    LEFT OUTER JOIN PV.MapObject ON (PV.GuidancePoint.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.GuidancePoint.DomainId ) ";

            // Example: in sync mode the block begins with " @FROM PV.GuidancePoint"; otherwise it
            // begins with " FROM PV.GuidancePoint".
            if (filter != null && filter.FilterInfoLevels == FilterInfoLevels.Sync)
            {
                syncPrefix = "@";
            }

            // The only placeholder, {0}, receives the prefix; InvariantCulture makes the
            // formatting independent of the current culture.
            queryPart = string.Format(System.Globalization.CultureInfo.InvariantCulture, queryPart, syncPrefix);

            return queryPart;
        }

        /// <summary>
        /// Copier des points de guidage
        /// </summary>
        /// <param name="guidancePointIdsToCopy">Identifiants des points de guidages à copier</param>
        /// <param name="newGuidanceId">Nouveau Guidage</param>
        /// <returns>Business result</returns>
        public BusinessResult<GuidancePointCollection> CopyGuidancePoints(List<System.Guid> guidancePointIdsToCopy, System.Guid newGuidanceId, Lanlavik.Progiciel.Data.Connect connect)
        {
            // Value starts as null and stays null unless at least one point is loaded without
            // errors.
            ParameterHelper.CheckNullParameter(guidancePointIdsToCopy, nameof(guidancePointIdsToCopy));
            BusinessResult<GuidancePointCollection> businessResult = new BusinessResult<GuidancePointCollection> {
                Value = null
            };

            BusinessResult<GuidancePointCollection> guidancePointBusinessResult;
            BusinessResult loadCopyGuidancePointBusinessResult;
            GuidancePointFilter guidancePointFilter = new GuidancePointFilter();
            GuidancePointCollection guidancePoints = new GuidancePointCollection();

            // FilterInfoLevels is not set here, and Many is also passed explicitly to the loader,
            // which filters by the given ids.
            guidancePointFilter.LoadingLevel = LoadingLevel.Many;
            guidancePointFilter.RespectThreshold = false;

            // The caller's connection is reused, so the load and the map object copies share it.
            guidancePointBusinessResult = LoadGuidancePoints(LoadingLevel.Many, guidancePointIdsToCopy, guidancePointFilter, connect);
            businessResult.Merge(guidancePointBusinessResult);

            // Example: an empty id list loads no rows, so Value stays null rather than becoming an
            // empty collection. The same happens when the load reports a SQL error.
            if (businessResult.IsSuccess && guidancePointBusinessResult.Value != null && guidancePointBusinessResult.Value.Any())
            {
                GuidancePoint copiedGuidancePoint;
                foreach (var guidancePoint in guidancePointBusinessResult.Value)
                {
                    // Each copy gets a new Id, the target guidance id and a fresh map object id,
                    // while the loaded source point keeps its own values.
                    copiedGuidancePoint = guidancePoint.DeepCopy();
                    copiedGuidancePoint.Id = System.Guid.NewGuid();
                    copiedGuidancePoint.GuidanceId = newGuidanceId;
                    copiedGuidancePoint.MapObjectId = System.Guid.NewGuid();
                    loadCopyGuidancePointBusinessResult = new BusinessResult();

                    // Duplicates the source point's map object under the new id on the same
                    // connection. Its violations are gathered in a fresh result and then merged.
                    new Core.Map.MapObjectDalService().CopyMapObject(copiedGuidancePoint.MapObjectId, guidancePoint.MapObjectId, connect, loadCopyGuidancePointBusinessResult);

                    businessResult.Merge(loadCopyGuidancePointBusinessResult);

                    // Violations accumulate in businessResult. After the first failure no later
                    // copy is added to the list, but the map objects of the later points are still
                    // copied.
                    if (!businessResult.HasViolations())
                    {
                        guidancePoints.Add(copiedGuidancePoint);
                    }
                }
                // The copies are returned in memory; this method writes no PV.GuidancePoint rows.
                businessResult.Value = guidancePoints;
            }

            return businessResult;
        }
    }
}
