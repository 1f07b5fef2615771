/*
 * Reads and writes secondary map objects in SQL at two storage levels: GroupOfFarms rows live in
 * PV.SecondaryObject and CurrentDomain rows in PV.SecondaryObjectDomain, and the level also picks
 * the matching map object table. Each query is built by SecondaryObjectQueryBuilder, filled from
 * either a SecondaryObjectFilter or a SyncFilter, and run in a DataAccessSession created from the
 * shared Connect and Br properties, which must be set before any instance method is called. A
 * session is completed only while Br reports success. The larger operations chain the smaller
 * ones: loading with map objects calls Load and then the map object service, and deleting reads
 * map object ids, deletes the secondary rows and then deletes those map objects. The sync methods
 * read batches capped by the FarmPoligonMap threshold and pass each batch to
 * SyncSqlQueryService.SaveLastEntityId.
 */
namespace Lanlavik.PV.Core.Map.Secondary
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Secondary;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Sync;
    using System;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.Data.SqlClient;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.PV.Core.Map;
    using Lanlavik.PV.Common;

    public class SecondaryObjectDalService
    {
        /// <summary>
        /// Connection given to every session, to the map object service and to the threshold
        /// lookup. It stays null until the caller assigns it.
        /// </summary>
        public Connect Connect { get;set; } = null;
        /// <summary>
        /// Passed to every session and service call. Each method checks Br.IsSuccess before
        /// das.Complete, so once Br reports a failure the session is left uncompleted.
        /// </summary>
        public BusinessResult Br { get; set; } = null;

        /// <summary>
        /// Sync concept that attaches the sync context to GroupOfFarms update and delete commands
        /// and is passed to the context parameter helper.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.MapSecondaryObject;

        /// <summary>
        /// Any level other than CurrentDomain, GroupOfFarms included, maps to the SecondaryObject
        /// map table. Only CurrentDomain maps to SecondaryObjectDomain.
        /// </summary>
        public static MapObjectTables GetMapObjectTable(RightLinkLevel level)
        {
            if (level != RightLinkLevel.CurrentDomain)
            {
                return MapObjectTables.SecondaryObject;
            }
            return MapObjectTables.SecondaryObjectDomain;
        }

        /// <summary>
        /// Prepares a builder for a sync query. Every filter property is reset first so a reused
        /// builder keeps no earlier criteria, and the level is forced to GroupOfFarms. Only the
        /// farm groups and the ids are taken from the SyncFilter.
        /// </summary>
        public static void SetFilter(SecondaryObjectQueryBuilder qb, SyncFilter filter)
        {
            qb.Level = RightLinkLevel.GroupOfFarms;
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.SheetId = null;
            qb.MapObjectIds = null;
            qb.Intersecting = null;
            qb.NotIntersecting = null;
            qb.AssociatedCauses = null;

            if (filter.HaveFarmGroups)
            {
                qb.FarmGroupIds = filter.FarmGroupIds;
            }
            else
            {
                // When the filter has no farm groups, the builder gets an empty list instead of
                // the null set above.
                qb.FarmGroupIds = new List<Guid>();
            }

            // Ids stay null when the filter has nothing to load.
            if (filter.HaveIdsToLoad)
            {
                qb.Ids = filter.IdsToLoad;
            }
        }

        /// <summary>
        /// Resets the paging fields to no start id, MaxRecord -1 and no sorting. Only when the
        /// filter asks to respect the threshold does it cap the row count and order by Id from the
        /// filter's LastLoadedId. A null filter keeps the reset values.
        /// </summary>
        private void SetThreshold(SecondaryObjectQueryBuilder qb, SecondaryObjectFilter filter)
        {
            qb.MinId = null;
            qb.MaxRecord = -1;
            qb.SortingFields.Clear();

            if (filter == null)
            {
                return;
            }

            if (filter.RespectThreshold)
            {
                // Example: a threshold of 500 and a LastLoadedId of X give MaxRecord 500, MinId X
                // and sorting on SecondaryObject.Id.
                qb.MaxRecord = ThresholdService.GetThresholdValue(ThresholdConcept.FarmPoligonMap, Connect, Br);
                qb.MinId = filter.LastLoadedId;
                qb.SortingFields.Add("SecondaryObject.Id");
            }
        }

        /// <summary>
        /// Counts the rows matching the filter with one COUNT(*) scalar. SetThreshold is not
        /// called, so no row cap or start id is applied.
        /// </summary>
        public int Count(SecondaryObjectFilter filter)
        {
            var qb = new SecondaryObjectQueryBuilder();
            qb.Fields.Set("COUNT(*)");
            SecondaryObjectFilterHelper.SetFilter(qb, filter);
            qb.Build();

            using (DataAccessSession<SqlDataExceptionHandlerSecondaryObject> das = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(Connect, Br))
            {
                using (DataAccessCommand cmd = das.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);
                    // The scalar is read before Br is checked, so the value is returned whether or
                    // not the session gets completed.
                    var result = cmd.ExecuteScalar().CommandResultAsInt.Value;
                    if (Br.IsSuccess)
                    {
                        das.Complete();
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Counts matching rows per map object kind, then folds the kinds into point, line and
        /// polygon totals of a new GeometryTypeCount.
        /// </summary>
        public GeometryTypeCount DetailedCount(SecondaryObjectFilter filter)
        {

            var result = new GeometryTypeCount();
            var qb = new SecondaryObjectQueryBuilder();
            qb.Fields.Set("COUNT(*) AS QTY", "PV.ObjectBusinessKind.MapObjectKindId");
            SecondaryObjectFilterHelper.SetFilter(qb, filter);
            qb.Build();
            // The GROUP BY is appended to the text produced by Build rather than set on the
            // builder, so it follows every clause the builder emitted. The grouped column is the
            // same MapObjectKindId selected beside the count.
            string query = qb.Query + "GROUP BY PV.ObjectBusinessKind.MapObjectKindId";
            using (DataAccessSession<SqlDataExceptionHandlerSecondaryObject> das = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(Connect, Br))
            {
                using (DataAccessCommand cmd = das.CreateSqlCommand(query))
                {
                    qb.CopyParams(cmd.Parameters);
                    using (DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The stored kind id is cast to GeometryType. A kind not listed in the
                            // switch is skipped and added to no total.
                            var g = (Lanlavik.IC.Core.Geometries.GeometryType)dr.GetValue<int>("MapObjectKindId");
                            switch (g)
                            {
                                case Lanlavik.IC.Core.Geometries.GeometryType.Point:
                                    result.PointCount += dr.GetValue<int>("QTY");
                                    break;
                                case Lanlavik.IC.Core.Geometries.GeometryType.Line:
                                    result.LineCount += dr.GetValue<int>("QTY");
                                    break;
                                // Four polygon variants share one counter. Example: rows (Point,
                                // 3), (Polygon, 2) and (MultiPolygon, 5) give PointCount 3,
                                // LineCount 0 and PolygonCount 7.
                                case Lanlavik.IC.Core.Geometries.GeometryType.Polygon:
                                case Lanlavik.IC.Core.Geometries.GeometryType.MultiPolygon:
                                case Lanlavik.IC.Core.Geometries.GeometryType.SegmentedPolygon:
                                case Lanlavik.IC.Core.Geometries.GeometryType.CurvedPolygon:
                                    result.PolygonCount += dr.GetValue<int>("QTY");
                                    break;
                            }
                        }
                    }
                    if (Br.IsSuccess)
                    {
                        das.Complete();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Appends the matching secondary objects to dst without clearing it first. The filter
        /// helper runs before SetThreshold, so the paging settings are laid over its criteria.
        /// </summary>
        public void Load(SecondaryObjectFilter filter, ICollection<SecondaryObject> dst)
        {
            var qb = new SecondaryObjectQueryBuilder();
            SecondaryObjectFilterHelper.SetFilter(qb, filter);
            SetThreshold(qb, filter);
            // FarmGroupId is selected only when qb.Level, as set by SecondaryObjectFilterHelper,
            // is not CurrentDomain. At CurrentDomain level a NULL column with the same name is
            // selected instead, so the reader below works at both levels.
            qb.Fields.Set(
                "SecondaryObject.Id",
                "SecondaryObject.Name",
                "SecondaryObject.Comment",
                qb.Level != RightLinkLevel.CurrentDomain ? "SecondaryObject.FarmGroupId" : "NULL AS FarmGroupId",
                "SecondaryObject.MapObjectId",
                "MapObject.ObjectBusinessKindId"
            );
            qb.Build();

            using (DataAccessSession<SqlDataExceptionHandlerSecondaryObject> das = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(Connect, Br))
            {
                using (DataAccessCommand cmd = das.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);

                    using (DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var item = new SecondaryObject();
                            item.Id = dr.GetValue<Guid>("Id");
                            // A NULL FarmGroupId becomes null, which is always the case at
                            // CurrentDomain level.
                            item.FarmGroupId = dr.GetValue<Guid?>("FarmGroupId", null);
                            item.Name = dr.GetValue("Name", (string)null);
                            item.Comment = dr.GetValue("Comment", (string)null);
                            item.MapObjectId = dr.GetValue<Guid>("MapObjectId");
                            // ObjectBusinessKindId comes from the MapObject columns selected
                            // above, not from the secondary object table.
                            item.ObjectBusinessKindId = dr.GetValue<Guid>("ObjectBusinessKindId");
                            dst.Add(item);
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        das.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Loads the secondary objects, then fetches all their map objects in one call from the
        /// table for filter.SheetRightLinkLevel, and pairs each secondary object with its map
        /// object by id.
        /// </summary>
        public void Load(SecondaryObjectFilter filter, ICollection<SecondaryObjectMapObject> dst)
        {
            var secObjs = new List<SecondaryObject>();
            Load(filter, secObjs);

            // ToDictionary throws on duplicate map object ids. The indexer below throws
            // KeyNotFoundException if a secondary object's MapObjectId was not returned.
            var mapObjs = MapObjectDalService.LoadMapObjects(
                secObjs.Select(item => item.MapObjectId).ToList(),
                Guid.Empty, Connect, Br, GetMapObjectTable(filter.SheetRightLinkLevel)
            ).ToDictionary(item => item.Id);

            foreach (var secObj in secObjs)
            {
                dst.Add(new SecondaryObjectMapObject
                {
                    SecondaryObject = secObj,
                    MapObject = mapObjs[secObj.MapObjectId]
                });
            }
        }

        /// <summary>
        /// One adder handles the whole sequence and is disposed after the last item. What each item
        /// writes is decided by SecondaryObjectAdder.Execute.
        /// </summary>
        public void Add(IEnumerable<SecondaryObject> secObjects, RightLinkLevel level)
        {
            using (var s = new SecondaryObjectAdder(Connect, Br, level))
            {
                foreach (var secObject in secObjects)
                {
                    s.Execute(secObject);
                }
            }
        }

        /// <summary>
        /// Same pattern for pairs. The adder's SecondaryObjectMapObject overload decides how the
        /// map object part is stored.
        /// </summary>
        public void Add(IEnumerable<SecondaryObjectMapObject> secObjects, RightLinkLevel level)
        {
            using (var s = new SecondaryObjectAdder(Connect, Br, level))
            {
                foreach (var secObject in secObjects)
                {
                    s.Execute(secObject);
                }
            }
        }

        /// <summary>
        /// Updates every object with one reused command in one session. A null sequence does
        /// nothing, but an empty one still opens and completes a session. A level other than
        /// GroupOfFarms or CurrentDomain makes GetUpdateQuery throw NotSupportedException before
        /// any row is touched.
        /// </summary>
        public void Update(IEnumerable<SecondaryObject> secObjects, RightLinkLevel level)
        {
            if (secObjects == null)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandlerSecondaryObject> das = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(Connect, Br))
            {
                using (DataAccessCommand cmd = das.CreateSqlCommand(GetUpdateQuery(level)))
                {
                    if (level == RightLinkLevel.GroupOfFarms)
                    {
                        // The context is attached to the command once. Its parameter is added
                        // again for each item because ClearParams removes it on every pass.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    }

                    foreach (SecondaryObject secObject in secObjects)
                    {
                        // Parameters are rebuilt for each object so no value carries over from the
                        // previous row.
                        cmd.ClearParams();

                        if (level == RightLinkLevel.GroupOfFarms)
                        {
                            SyncSqlQueryService.AddContextParameter(SyncConcept, cmd);
                            // FarmGroupId is bound only for the group table, because the domain
                            // statement does not set that column.
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", secObject.FarmGroupId));
                        }

                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", secObject.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", secObject.MapObjectId));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", secObject.Name, false));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", secObject.Comment, false));

                        // Each object runs one UPDATE. An Id with no row for the current domain in
                        // the target table changes nothing, and the affected count is not checked.
                        cmd.ExecuteNonQuery();
                    }
                }

                if (Br.IsSuccess)
                {
                    das.Complete();
                }
            }
        }

        /// <summary>
        /// Both statements match on Id and the current DomainId. Only the group table statement
        /// also sets FarmGroupId.
        /// </summary>
        private static string GetUpdateQuery(RightLinkLevel level)
        {
            switch (level)
            {
                case RightLinkLevel.GroupOfFarms:
                    return "\r\nUPDATE PV.SecondaryObject \r\nSET\r\n    MapObjectId = @MapObjectId,\r\n    FarmGroupId = @FarmGroupId,\r\n    Name = @Name,\r\n    Comment = @Comment\r\nWHERE Id = @Id AND DomainId = @DomainId\r\n";
                case RightLinkLevel.CurrentDomain:
                    return "\r\nUPDATE PV.SecondaryObjectDomain \r\nSET\r\n    MapObjectId = @MapObjectId,\r\n    Name = @Name,\r\n    Comment = @Comment\r\nWHERE Id = @Id AND DomainId = @DomainId\r\n";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Updates the map objects first and then the secondary rows. Null map objects and null
        /// secondary objects are each dropped from their own pass, and a null or empty list returns
        /// at once.
        /// </summary>
        public void Update(IList<SecondaryObjectMapObject> secObjects, RightLinkLevel level)
        {
            if (secObjects == null || secObjects.Count == 0)
            {
                return;
            }

            // Update Map Object
            var mapObjs = secObjects.Select(item => item.MapObject).Where(item => item != null).ToList();
            if (mapObjs.Any())
            {
                var mapService = new MapObjectDalService();
                // The SheetId of the first map object is passed for the whole batch, so every map
                // object in this call is handled under that one sheet.
                mapService.UpdateMapObjects(
                    mapObjs, mapObjs[0].SheetId, false, Connect, Br, GetMapObjectTable(level), true
                );
            }

            // Update entity
            Update(secObjects.Select(item => item.SecondaryObject).Where(item => item != null), level);
        }

        /// <summary>
        /// Deletes the secondary rows and then their map objects inside one outer session. A null
        /// or empty id list returns at once.
        /// </summary>
        public void Delete(IList<Guid> ids, RightLinkLevel level)
        {
            if (ids == null || ids.Count == 0)
            {
                return;
            }

            // The map object ids are read before DeleteImpl runs, because the secondary rows are
            // the only link from these ids to their map objects. Reversing the order would find no
            // ids and leave the map objects in place.
            using (DataAccessSession<SqlDataExceptionHandlerSecondaryObject> das = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(Connect, Br))
            {
                // Get map object ids
                var mapObjIds = GetMapObjectIds(ids, level);

                // Delete statement
                DeleteImpl(ids, level);

                // Delete map object
                var mapService = new MapObjectDalService();
                // The map object delete runs on the outer session's connection, against the map
                // table matching level.
                mapService.DeleteMapObjects(mapObjIds, das.Connection as Connect, Br, GetMapObjectTable(level));

                if (Br.IsSuccess)
                {
                    das.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes every row matching the filter, with no row limit.
        /// </summary>
        public void Delete(SecondaryObjectFilter filter)
        {
            Delete(filter, null);
        }

        /// <summary>
        /// Collects the matching ids, at most nbToLoad when it is given, and deletes them at the
        /// filter's SheetRightLinkLevel. When nothing matches, the inner Delete returns at once and
        /// this session still completes.
        /// </summary>
        public void Delete(SecondaryObjectFilter filter, int? nbToLoad)
        {
            using (DataAccessSession<SqlDataExceptionHandlerSecondaryObject> das = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(Connect, Br))
            {
                var ids = GetIds(filter, nbToLoad);
                Delete(ids, filter.SheetRightLinkLevel);
                
                if (Br.IsSuccess)
                {
                    das.Complete();
                }
            }
        }

        /// <summary>
        /// Runs one set-based DELETE for all the ids, passed as a table parameter and limited to
        /// the current domain id.
        /// </summary>
        private void DeleteImpl(IList<Guid> ids, RightLinkLevel level)
        {
            using (DataAccessSession<SqlDataExceptionHandlerSecondaryObject> das = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(Connect, Br))
            {
                using (DataAccessCommand cmd = das.CreateSqlCommand(GetDeleteQuery(level)))
                {
                    cmd.ClearParams();
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter<Guid>("@Ids", ids));
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    // Only the group table statement gets the sync context.
                    if (level == RightLinkLevel.GroupOfFarms)
                    {
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    }

                    cmd.ExecuteNonQuery();
                }

                if (Br.IsSuccess)
                {
                    das.Complete();
                }
            }
        }

        private static string GetDeleteQuery(RightLinkLevel level)
        {
            switch (level)
            {
                case RightLinkLevel.GroupOfFarms:
                    return "\r\nDELETE FROM PV.SecondaryObject\r\nWHERE Id IN (SELECT Id FROM @Ids) AND DomainId = @DomainId\r\n";
                case RightLinkLevel.CurrentDomain:
                    return "\r\nDELETE FROM PV.SecondaryObjectDomain\r\nWHERE Id IN (SELECT Id FROM @Ids) AND DomainId = @DomainId\r\n";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns the ids matching the filter. With nbToLoad, the result is capped and sorted on
        /// Id, so the same leading ids in Id order are picked on every call. Example: nbToLoad 100
        /// over 250 matches returns 100 ids. Without it, no cap is set here.
        /// </summary>
        public List<Guid> GetIds(SecondaryObjectFilter filter, int? nbToLoad)
        {
            var qb = new SecondaryObjectQueryBuilder();
            qb.KeywordsPrefix = string.Empty;
            qb.Fields.Set("SecondaryObject.Id");
            SecondaryObjectFilterHelper.SetFilter(qb, filter);
            if (nbToLoad.HasValue)
            {
                qb.MaxRecord = nbToLoad.Value;
                qb.SortingFields.Set("SecondaryObject.Id");
            }
            qb.Build();

            var ids = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandlerSecondaryObject> das = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(Connect, Br))
            {
                using (DataAccessCommand cmd = das.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);

                    using (DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ids.Add(dr.GetValue<Guid>("Id"));
                        }
                    }

                    
                    if (Br.IsSuccess)
                    {
                        das.Complete();
                    }

                }
            }
            return ids;
        }

        /// <summary>
        /// Looks up the map object ids of the given secondary objects at the given level. An id
        /// with no row adds nothing, so the result can be shorter than the input, and its order
        /// follows the query, not the input.
        /// </summary>
        private List<Guid> GetMapObjectIds(IList<Guid> secObjetsIds, RightLinkLevel level)
        {
            var qb = new SecondaryObjectQueryBuilder();
            qb.Level = level;
            qb.KeywordsPrefix = string.Empty;
            qb.Fields.Set("SecondaryObject.MapObjectId");
            qb.Ids = secObjetsIds;
            qb.Build();

            // The capacity is only a sizing hint taken from the input count.
            var ids = new List<Guid>(secObjetsIds.Count);
            using (DataAccessSession<SqlDataExceptionHandlerSecondaryObject> das = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(Connect, Br))
            {
                using (DataAccessCommand cmd = das.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);

                    using (DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ids.Add(dr.GetValue<Guid>("MapObjectId"));
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        das.Complete();
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Reads one batch of secondary objects for sync. The builder is filled from the SyncFilter
        /// at GroupOfFarms level, CompleteQuery finishes the command on PV.SecondaryObject with the
        /// threshold as its size, and the batch is then passed to SaveLastEntityId.
        /// </summary>
        public List<SecondaryObject> GetAddedSync(SyncFilter filter)
        {
            var qb = new SecondaryObjectQueryBuilder();
            qb.KeywordsPrefix = "@";
            qb.Fields.Set(
                "SecondaryObject.Id",
                "SecondaryObject.Name",
                "SecondaryObject.Comment",
                "SecondaryObject.FarmGroupId",
                "SecondaryObject.MapObjectId"
            );
            SecondaryObjectDalService.SetFilter(qb, filter);
            qb.Build();

            var result = new List<SecondaryObject>();
            using (DataAccessSession<SqlDataExceptionHandlerSecondaryObject> das = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(Connect, Br))
            {
                using (DataAccessCommand cmd = das.CreateSqlCommand(qb.Query))
                {
                    // The batch size comes from the FarmPoligonMap threshold, read on the
                    // session's own connection.
                    int max = ThresholdService.GetThresholdValue(ThresholdConcept.FarmPoligonMap, das.Connection as Connect, Br);

                    qb.CopyParams(cmd.Parameters);
                    SqlQueryService.CompleteQuery(cmd, "PV.SecondaryObject", "SecondaryObject", "Id", max, null);

                    using (DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var item = new SecondaryObject();
                            item.Id = dr.GetValue<Guid>("Id");
                            item.FarmGroupId = dr.GetValue<Guid?>("FarmGroupId", null);
                            item.Name = dr.GetValue("Name", (string)null);
                            item.Comment = dr.GetValue("Comment", (string)null);
                            item.MapObjectId = dr.GetValue<Guid>("MapObjectId");
                            // The sync query does not select ObjectBusinessKindId, so it is set to
                            // Guid.Empty.
                            item.ObjectBusinessKindId = Guid.Empty;
                            result.Add(item);
                        }
                    }

                    // Runs before Br is checked, so it is called with whatever rows were read even
                    // when the session will not be completed.
                    SyncSqlQueryService.SaveLastEntityId(result, item => item.Id, max);

                    if (Br.IsSuccess)
                    {
                        das.Complete();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the query, reads the threshold and maps the rows exactly as GetAddedSync does,
        /// including Guid.Empty for ObjectBusinessKindId and the call to SaveLastEntityId.
        /// </summary>
        public List<SecondaryObject> GetUpdatedSync(SyncFilter filter)
        {
            var qb = new SecondaryObjectQueryBuilder();
            qb.KeywordsPrefix = "@";
            qb.Fields.Set(
                "SecondaryObject.Id",
                "SecondaryObject.Name",
                "SecondaryObject.Comment",
                "SecondaryObject.FarmGroupId",
                "SecondaryObject.MapObjectId"
            );
            SecondaryObjectDalService.SetFilter(qb, filter);
            qb.Build();

            var result = new List<SecondaryObject>();
            using (DataAccessSession<SqlDataExceptionHandlerSecondaryObject> das = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(Connect, Br))
            {
                using (DataAccessCommand cmd = das.CreateSqlCommand(qb.Query))
                {
                    int max = ThresholdService.GetThresholdValue(ThresholdConcept.FarmPoligonMap, das.Connection as Connect, Br);

                    qb.CopyParams(cmd.Parameters);
                    SqlQueryService.CompleteQuery(cmd, "PV.SecondaryObject", "SecondaryObject", "Id", max, null);

                    using (DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var item = new SecondaryObject();
                            item.Id = dr.GetValue<Guid>("Id");
                            item.FarmGroupId = dr.GetValue<Guid?>("FarmGroupId", null);
                            item.Name = dr.GetValue("Name", (string)null);
                            item.Comment = dr.GetValue("Comment", (string)null);
                            item.MapObjectId = dr.GetValue<Guid>("MapObjectId");
                            item.ObjectBusinessKindId = Guid.Empty;
                            result.Add(item);
                        }
                    }

                    SyncSqlQueryService.SaveLastEntityId(result, item => item.Id, max);

                    if (Br.IsSuccess)
                    {
                        das.Complete();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same sync batching, but only Id values are read. SaveLastEntityId gets the id list
        /// directly, with no selector.
        /// </summary>
        public List<Guid> GetDeletedSync(SyncFilter filter)
        {
            var qb = new SecondaryObjectQueryBuilder();
            qb.KeywordsPrefix = "@";
            qb.Fields.Set("SecondaryObject.Id");
            SecondaryObjectDalService.SetFilter(qb, filter);
            qb.Build();

            var result = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandlerSecondaryObject> das = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(Connect, Br))
            {
                using (DataAccessCommand cmd = das.CreateSqlCommand(qb.Query))
                {
                    int max = ThresholdService.GetThresholdValue(ThresholdConcept.FarmPoligonMap, das.Connection as Connect, Br);

                    qb.CopyParams(cmd.Parameters);
                    SqlQueryService.CompleteQuery(cmd, "PV.SecondaryObject", "SecondaryObject", "Id", max, null);

                    using (DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            result.Add(dr.GetValue<Guid>("Id"));
                        }
                    }

                    SyncSqlQueryService.SaveLastEntityId(result, max);

                    if (Br.IsSuccess)
                    {
                        das.Complete();
                    }
                }
            }
            return result;
        }
    }
}
