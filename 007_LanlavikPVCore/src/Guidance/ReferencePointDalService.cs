/*
 * Reads and writes reference point rows in PV.ReferencePoint and keeps the map objects they point
 * to in step through MapObjectDalService. Delete, add and update each open their own connection
 * inside a new transaction scope and complete it only when the shared BusinessResult holds no
 * violations, so a violation anywhere in a batch rolls back the whole batch. Loading joins three
 * pieces of SQL text (a select list, GetFromQueryForLoading and GetWhereQueryForLoading) and takes
 * its parameters from GetParametersForLoadingQuery. The WHERE text and the parameter list branch
 * the same way and must be changed together. At SynchronizeLevel, map objects are left alone, a
 * threshold bounds the load and the last loaded id is saved.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Guidance {
    /// <summary>
    /// Holds no instance fields; every public method opens and disposes its own connection, so
    /// calls do not share state through the instance.
    /// </summary>
    public class ReferencePointDalService 
    {
        /// <summary>
        /// Concept handed to SyncSqlQueryService.UseContextInQuery on every delete, insert and
        /// update command, so each write runs under the reference point sync context.
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.ReferencePoint; } }
        /// <summary>
        /// Deletes the given ids within the current domain and, outside synchronization, the map
        /// objects they referenced. An empty id list opens nothing and returns an empty result. SQL
        /// errors become violations in the result instead of propagating, and they leave the scope
        /// uncompleted.
        /// </summary>
        public BusinessResult DeleteReferencePoints(ReferencePointFilter referencePointFilter, List<Guid> referencePointIds) {
            ParameterHelper.CheckNullParameter(referencePointIds, "referencePointIds");
            SyncSqlQueryService.CheckSyncNullParameter(referencePointFilter.FilterInfoLevels == FilterInfoLevels.SynchronizeLevel);

            var result = new BusinessResult();
            if (referencePointIds.Count > 0) {
                // RequiresNew gives this work its own transaction, separate from any ambient one
                // the caller holds, so the delete commits or rolls back on its own.
                using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect()) {
                    try {
                        connect.Open();

                        // Map object ids must be read before the delete, because the MapObjectId
                        // links disappear with the reference point rows.
                        var mapObjectIds = GetMapObjectsIds(referencePointIds, connect);

                        var queryString = @"DELETE PV.ReferencePoint 
                                                        FROM PV.ReferencePoint
											WHERE PV.ReferencePoint.Id IN (SELECT Id FROM @referencePointIds) 
											AND DomainId = @DomainId;";
                        using (SqlCommand command = connect.CreateSqlCommand(queryString)) {
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The ids go in as a table parameter, and the DomainId condition means
                            // ids belonging to another domain are silently ignored.
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@referencePointIds", referencePointIds));
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                            command.ExecuteNonQuery();
                        }

                        // Map objects are removed only outside synchronization level, and a null
                        // filter also takes this path. This runs after the reference point rows
                        // that pointed to them are gone.
                        if (referencePointFilter == null || referencePointFilter.FilterInfoLevels != FilterInfoLevels.SynchronizeLevel) {
                            new MapObjectDalService().DeleteMapObjects(mapObjectIds, connect, result);
                        }

                        // A violation from DeleteMapObjects leaves the scope incomplete, so
                        // disposing it also undoes the reference point delete above.
                        if (!result.HasViolations()) {
                            scope.Complete();
                        }
                    }
                    catch (SqlException exception) {
                        // The handler turns the exception into violations. Because Complete was
                        // never reached, the scope rolls back on dispose.
                        new SqlDataExceptionHandlerReferencePoint().Analyze(exception, result);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Loads one point (Loading, which reads ids[0]), a list of ids (CollectionLoading) or, for
        /// other levels, whatever the filter selects. On success the collection is the result's
        /// Value. A threshold or SQL violation returns the result with Value unset.
        /// </summary>
        public BusinessResult<ReferencePointCollection> LoadReferencePoints(LoadingLevel level, List<Guid> ids, ReferencePointFilter filter) {
            ParameterHelper.CheckNullParameter(filter, "filter");
            // Only CollectionLoading requires a non-null ids list here.
            if(level == LoadingLevel.CollectionLoading) {
                ParameterHelper.CheckNullParameter(ids, "ids");
            }
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SynchronizeLevel);

            var result = new BusinessResult<ReferencePointCollection>();
            ReferencePointCollection referencePoints = new ReferencePointCollection();
            var getterDomainIds = new GetIdsFromFilter();

            ReferencePoint referencePoint;
            // The sync action is read once before reading rows. When it is Delete, each loaded
            // point carries only its Id.
            SyncAction action = Lanlavik.PV.Common.Sync.SyncSqlQueryService.GetSyncAction();
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect()) {
                connect.Open();
                // The column aliases here are the names read back from the reader below, so
                // renaming one means renaming both.
                string queryString = @"@SELECT PV.ReferencePoint.Id as ReferencePointId,
                                                        PV.ReferencePoint.FarmGroupId as FarmGroupId,
                                                        PV.ReferencePoint.Name as Name,
                                                        PV.ReferencePoint.Comment as Comment,
                                                        PV.ReferencePoint.MapObjectId as MapObjectId ";
                queryString += GetFromQueryForLoading();
                queryString += GetWhereQueryForLoading(level, filter);
                try {
                    using (SqlCommand command = connect.CreateSqlCommand(queryString)) {
                        command.Parameters.Clear();
                        command.Parameters.AddRange(GetParametersForLoadingQuery(filter, level, ids).ToArray());
                        var thresholdValue = 0;
                        if (filter != null) {
                            // This test uses the SynchronizeLevel flag bit, while the later sync
                            // checks require exact equality. Without the flag or RespectThreshold,
                            // the threshold stays 0.
                            if ((filter.FilterInfoLevels & FilterInfoLevels.SynchronizeLevel) == FilterInfoLevels.SynchronizeLevel || filter.RespectThreshold) {
                                var thresholdResult = new BusinessResult();
                                thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.ReferencePoint, connect, thresholdResult);
                                result.Merge(thresholdResult);
                                if (result.HasViolations()) {
                                    return result;
                                }
                            }
                        }
                        // Receives the table, key column, threshold and filter, and finishes the
                        // command text. It must run after the parameters are added and before
                        // ExecuteReader.
                        SqlQueryService.CompleteQuery(command, "PV.ReferencePoint", "Id", thresholdValue, filter);

                        using (SqlDataReader reader = command.ExecuteReader()) {
                            while (reader.Read()) {
                                referencePoint = new ReferencePoint();
                                referencePoint.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "ReferencePointId");
                                // For a Delete sync action, the other columns are not copied, so
                                // Name, Comment, FarmGroupId and MapObjectId keep their defaults.
                                if (action != SyncAction.Delete) {
                                    referencePoint.Comment = SqlQueryService.GetStringFromDataReader(reader, "Comment");
                                    referencePoint.FarmGroupId = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId");
                                    referencePoint.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                    referencePoint.MapObjectId = SqlQueryService.GetGuidFromDataReader(reader, "MapObjectId");
                                }

                                referencePoints.Add(referencePoint);
                            }
                            //Sauvegarde de l'id
                            if (filter.FilterInfoLevels == FilterInfoLevels.SynchronizeLevel) {
                                // Runs only at exact SynchronizeLevel and passes the loaded
                                // points, an id selector and the threshold, including when no rows
                                // were read.
                                SyncSqlQueryService.SaveLastEntityId<ReferencePoint, Guid>(
                                                                            referencePoints,
                                                                            item => item.Id,
                                                                            thresholdValue);
                            }
                        }
                    }
                }
                catch (SqlException e) {
                    new SqlDataExceptionHandlerReferencePoint().Analyze(e, result);
                    // On a SQL error the handler records violations in result, which is returned
                    // with no Value set.
                    return result;
                }
            }
            // Value is assigned only on this path, after the reader has been fully consumed.
            result.Value = referencePoints;
            return result;
        }
        /// <summary>
        /// Supplies one parameter for each table or id placeholder that GetWhereQueryForLoading
        /// writes for the same level and filter, following the same branch order.
        /// </summary>
        public List<SqlParameter> GetParametersForLoadingQuery(ReferencePointFilter filter, LoadingLevel level, List<Guid> ids) {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (filter != null && filter.FilterInfoLevels == FilterInfoLevels.SynchronizeLevel) {
                // Farm groups are skipped when the current sync action is Delete, matching the
                // WHERE clause, which then adds no farm group condition.
                if (filter.SyncFilter.FarmGroupIds != null && filter.SyncFilter.FarmGroupIds.Any() && SyncSqlQueryService.CurrentSyncContext.SyncAction != SyncAction.Delete) {
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.SyncFilter.FarmGroupIds));
                }
                if (filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Any()) {
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", filter.SyncFilter.IdsToLoad));
                }
            }
            else {
                parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (level == LoadingLevel.Loading) {
                    // Loading binds only the first id; any further ids in the list are ignored.
                    parameters.Add(SqlQueryService.CreateGuidParameter("@ReferencePointId", ids[0]));
                }
                else if (level == LoadingLevel.CollectionLoading) {
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@ReferencePointIds", ids));
                }
                else if (filter != null) {
                    if (filter.MapFilter.MapObjectIds.IsNotNullOrEmpty()) {
                        parameters.Add(SqlQueryService.CreateGuidTableParameter("@mapObjectIds", filter.MapFilter.MapObjectIds));
                    }
                    // An empty FarmGroupIds list adds no parameter, because the WHERE clause then
                    // uses "FarmGroupId IS NULL", which needs none. A null list adds neither.
                    if (filter.DefaultFilterSettings.FarmGroupIds.IsNotNullOrEmpty()) {
                        parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIdList", filter.DefaultFilterSettings.FarmGroupIds));
                    }
                }
            }

            return parameters;
        }
        public string GetWhereQueryForLoading(LoadingLevel level, ReferencePointFilter filter) {
            string whereQuery = string.Empty;
            if (filter != null && filter.FilterInfoLevels == FilterInfoLevels.SynchronizeLevel) {
                whereQuery = " @WHERE PV.ReferencePoint.DomainId = @DomainId ";
                if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty() && SyncSqlQueryService.CurrentSyncContext.SyncAction != SyncAction.Delete) {
                    // In sync, points with no farm group are always kept. For example, with groups
                    // {A}, rows in A and rows with a NULL group load, and rows in B do not.
                    whereQuery += " AND (PV.ReferencePoint.FarmGroupId IS NULL OR PV.ReferencePoint.FarmGroupId IN (SELECT Id FROM @FarmGroupIds))";
                }
                if (filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty()) {
                    // IdsToLoad narrows the sync load further, on top of the farm group condition.
                    whereQuery += " AND PV.ReferencePoint.Id IN (SELECT Id FROM @IdsToLoad)";
                }
            }
            else {
                whereQuery = " @WHERE PV.ReferencePoint.DomainId = @DomainId ";
                // Loading and CollectionLoading ignore the map and farm group filters entirely.
                if (level == LoadingLevel.Loading) {
                    whereQuery += " AND PV.ReferencePoint.Id = @ReferencePointId";
                }
                else if (level == LoadingLevel.CollectionLoading) {
                    whereQuery += " AND PV.ReferencePoint.Id IN (SELECT Id FROM @ReferencePointIds)";
                }
                else if (filter != null) {
                    if (filter.MapFilter.MapObjectIds.IsNotNullOrEmpty()) {
                        whereQuery += " AND PV.ReferencePoint.MapObjectId IN (SELECT id FROM @mapObjectIds)";
                    }
                    // Null means no farm group restriction. An empty list keeps only points
                    // without a farm group. A non-empty list keeps only those groups and, unlike
                    // the sync branch, drops points without a group.
                    if (filter.DefaultFilterSettings.FarmGroupIds != null) {
                        if (filter.DefaultFilterSettings.FarmGroupIds.Count > 0) {
                            whereQuery += " AND PV.ReferencePoint.FarmGroupId IN (SELECT id FROM @FarmGroupIdList)";
                        }
                        else {
                            whereQuery += " AND PV.ReferencePoint.FarmGroupId IS NULL";
                        }
                    }
                }
            }
            return whereQuery;
        }
        /// <summary>
        /// The LEFT OUTER JOIN keeps reference points whose map object is missing or lies in
        /// another domain, and the select list reads no MapObject columns.
        /// </summary>
        public string GetFromQueryForLoading() {
            string fromQuery =
                        @"   @FROM PV.ReferencePoint
                        LEFT OUTER JOIN PV.MapObject ON (PV.ReferencePoint.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.ReferencePoint.DomainId ) ";
            return fromQuery;
        }

        /// <summary>
        /// Inserts each non-null point. When addMapObjects is set outside synchronization, it first
        /// stamps the business kind on the matching map objects and inserts them on the same
        /// connection and transaction.
        /// </summary>
        public BusinessResult AddReferencePoints(ReferencePointFilter referencePointFilter, ReferencePointCollection referencePoints, List<PVMapObject> mapObjects, Guid sheetId, bool addMapObjects) {
            ParameterHelper.CheckNullParameter(referencePoints, "referencePoints");

            // mapObjects is required only on the path that uses it: addMapObjects set and not at
            // synchronization level.
            if (addMapObjects && referencePointFilter.FilterInfoLevels != FilterInfoLevels.SynchronizeLevel) {
                ParameterHelper.CheckNullParameter(mapObjects, "mapObjects");
            }

            SyncSqlQueryService.CheckSyncNullParameter(referencePointFilter.FilterInfoLevels == FilterInfoLevels.SynchronizeLevel);

            BusinessResult result = new BusinessResult();

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect()) {
                connect.Open();
                string queryString = @"INSERT INTO PV.ReferencePoint (Id, DomainId, MapObjectId, FarmGroupId, Name, Comment) 
                                            VALUES (@Id, @DomainId, @MapObjectId, @FarmGroupId, @Name, @Comment);";

                if (addMapObjects && referencePointFilter.FilterInfoLevels != FilterInfoLevels.SynchronizeLevel) {
                    // Map objects are written before any reference point. A violation returns
                    // before the inserts, with the scope incomplete, so nothing is kept.
                    result.Merge(AddMapObject(referencePoints, mapObjects, sheetId, connect));
                    if (result.HasViolations()) {
                        return result;
                    }
                }

                foreach (ReferencePoint referencePoint in referencePoints) {
                    // Null entries in the collection are skipped without a violation.
                    if (referencePoint != null) {
                        try {
                            using (SqlCommand command = connect.CreateSqlCommand(queryString)) {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", referencePoint.Id));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", referencePoint.MapObjectId));
                                // FarmGroupId uses the nullable helper so that a point without a
                                // farm group is stored as NULL, while MapObjectId goes through the
                                // plain Guid helper.
                                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", referencePoint.FarmGroupId));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", referencePoint.Name));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", referencePoint.Comment));
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException exception) {
                            new SqlDataExceptionHandlerReferencePoint().Analyze(exception, referencePoint, result);
                            // The first SQL error stops all later inserts. The recorded violation
                            // keeps the scope from completing, so the earlier inserts roll back
                            // too.
                            break;
                        }
                    }
                }
                if (!result.HasViolations()) {
                    scope.Complete();
                }
            }
            return result;
        }
        /// <summary>
        /// Follows the same shape as AddReferencePoints, but outside synchronization it always
        /// requires and updates mapObjects, with no flag to turn this off.
        /// </summary>
        public BusinessResult UpdateReferencePoints(ReferencePointFilter referencePointFilter, ReferencePointCollection referencePoints, List<PVMapObject> mapObjects, Guid sheetId) {
            ParameterHelper.CheckNullParameter(referencePoints, "referencePoints");
            if(referencePointFilter.FilterInfoLevels != FilterInfoLevels.SynchronizeLevel){
                ParameterHelper.CheckNullParameter(mapObjects, "mapObjects");
            }
            SyncSqlQueryService.CheckSyncNullParameter(referencePointFilter.FilterInfoLevels == FilterInfoLevels.SynchronizeLevel);

            BusinessResult result = new BusinessResult();
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect()) {
                connect.Open();
                string queryString = @"  UPDATE PV.ReferencePoint SET
                                                        PV.ReferencePoint.MapObjectId = @MapObjectId,
                                                        PV.ReferencePoint.FarmGroupId = @FarmGroupId,
                                                        PV.ReferencePoint.Name = @Name,
                                                        PV.ReferencePoint.Comment = @Comment
                                                    WHERE PV.ReferencePoint.Id = @ReferencePointId
                                                    AND PV.ReferencePoint.DomainId = @DomainId;";

                // Map objects are updated first. Any violation returns before the reference point
                // rows are touched.
                if (referencePointFilter.FilterInfoLevels != FilterInfoLevels.SynchronizeLevel) {
                    result.Merge(UpdateMapObjects(referencePoints, mapObjects, sheetId, connect));
                    if (result.HasViolations()) {
                        return result;
                    }
                }

                foreach (ReferencePoint referencePoint in referencePoints) {
                    if (referencePoint != null) {
                        try {
                            using (SqlCommand command = connect.CreateSqlCommand(queryString)) {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ReferencePointId", referencePoint.Id));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", referencePoint.MapObjectId));
                                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", referencePoint.FarmGroupId));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", referencePoint.Name));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", referencePoint.Comment));
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                // Zero affected rows means no row with this id exists in the
                                // domain. The violation is attached to that entity and the loop
                                // continues, so every missing point is reported, but the batch is
                                // not committed.
                                if (command.ExecuteNonQuery() == 0) {
                                    result.EntitiesRef[referencePoint].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                                }
                            }
                        }
                        catch (SqlException exception) {
                            // After a SQL error the loop stops. Points already updated are rolled
                            // back because the scope is never completed.
                            new SqlDataExceptionHandlerReferencePoint().Analyze(exception, referencePoint, result);
                            break;
                        }
                    }
                }
                if (!result.HasViolations()) {
                    scope.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the MapObjectId of each listed point in the current domain and drops null or empty
        /// Guids. For example, three points, one without a map object, yield two ids.
        /// </summary>
        List<Guid> GetMapObjectsIds(List<Guid> referencePointIds, Progiciel.Data.Connect connect) {
            var mapObjectIdsQuery = @"SELECT PV.ReferencePoint.MapObjectId FROM PV.ReferencePoint
                                    WHERE PV.ReferencePoint.Id IN (SELECT Id FROM @referencePointsIds)
                                                    AND DomainId = @DomainId;";
            SqlDataReader reader;
            List<Guid> mapObjectIds;
            using (var mapObjectIdsCommand = connect.CreateSqlCommand(mapObjectIdsQuery)) {
                mapObjectIdsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                mapObjectIdsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@referencePointsIds", referencePointIds));
                using (reader = mapObjectIdsCommand.ExecuteReader()) {
                    mapObjectIds = new List<Guid>();
                    while (reader.Read()) {
                        mapObjectIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "MapObjectId"));
                    }
                }
            }
            return mapObjectIds.Where(guid => !GuidHelper.IsNullOrEmpty(guid)).ToList();
        }

        /// <summary>
        /// Resolves the sheet's business kind, then the object business kind id for ReferencePoint
        /// under that kind, and writes that id into each map object that some point references. Map
        /// objects that no point references keep their value. The caller's PVMapObject instances
        /// are changed in place.
        /// </summary>
        BusinessResult UpdateObjectBusinessKind(ReferencePointCollection referencePoints, List<PVMapObject> mapObjects, Guid sheetId, Progiciel.Data.Connect connect) {
            var result = new BusinessResult();
            var kind = SheetDalService.GetSheetBusinessKindKind(sheetId, connect, result);
            // Each lookup stops at its first violation, so no map object is stamped unless both
            // ids were resolved.
            if (result.HasViolations()) { return result; }
            var objectKindId = MapObjectDalService.GetObjectBusinessKindId(ObjectKind.ReferencePoint, kind, connect, result);
            if (result.HasViolations()) { return result; }

            foreach (var referencePoint in referencePoints) {
                if (referencePoint != null
                    && !GuidHelper.IsNullOrEmpty(referencePoint.MapObjectId)
                    && mapObjects.Find(mo => mo.Id == referencePoint.MapObjectId) != null) {
                    mapObjects.Find(mo => mo.Id == referencePoint.MapObjectId).ObjectBusinessKindId = objectKindId;
                }
            }
            return result;
        }
        /// <summary>
        /// Stamps the business kind on the map objects, then inserts the whole list into the sheet.
        /// The insert is skipped for an empty list or an empty sheetId, but the kind lookup still
        /// runs with that sheetId first.
        /// </summary>
        BusinessResult AddMapObject(ReferencePointCollection referencePoints, List<PVMapObject> mapObjects, Guid sheetId, Progiciel.Data.Connect connect) {
            var result = new BusinessResult();
            result.Merge(UpdateObjectBusinessKind(referencePoints, mapObjects, sheetId, connect));
            if (result.HasViolations()) { return result; }

            if (mapObjects.Any() && sheetId != Guid.Empty) {
                var resultMap = new BusinessResult();
                // AddMapObjects writes its violations directly into result, which the check below
                // reads.
                new MapObjectDalService().AddMapObjects(sheetId, mapObjects, connect, result);
                result.Merge(resultMap);
                if (result.HasViolations()) {
                    return result;
                }
            }
            return result;
        }
        /// <summary>
        /// Follows the same steps as AddMapObject but updates the map objects. Only an empty list
        /// skips the update; there is no sheetId check.
        /// </summary>
        BusinessResult UpdateMapObjects(ReferencePointCollection referencePoints, List<PVMapObject> mapObjects, Guid sheetId, Progiciel.Data.Connect connect) {
            var result = new BusinessResult();
            result.Merge(UpdateObjectBusinessKind(referencePoints, mapObjects, sheetId, connect));
            if (result.HasViolations()) { return result; }

            if (mapObjects.Any()) {
                new MapObjectDalService().UpdateMapObjects(mapObjects, sheetId, true, connect, result);
                if (result.HasViolations()) {
                    return result;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Clears the builder's id, farm group and map object lists, then copies the sync filter
        /// into them. MapObjectIds always ends null.
        /// </summary>
        internal static void SetFilter(ReferencePointQueryBuilder qb, SyncFilter filter) {
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.MapObjectIds = null;
            if (filter.HaveFarmGroups) {
                qb.FarmGroupIds = filter.FarmGroupIds;
            }
            else {
                // Without farm groups, the builder gets an empty list rather than null.
                qb.FarmGroupIds = new List<Guid>();
            }
            // Ids stay null unless the filter has ids to load.
            if (filter.HaveIdsToLoad) {
                qb.Ids = filter.IdsToLoad;
            }
        }
    }
}
