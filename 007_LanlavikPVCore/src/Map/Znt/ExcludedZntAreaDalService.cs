/*
 * Reads, inserts and deletes rows of PV.ExcludedZntArea, keeps each area paired with a map object
 * in the ZntOrSubZnt map object table, and builds change sets for synchronization. Most methods
 * open a DataAccessSession over the shared Connect and Br properties, and a session is completed
 * only while Br reports success. Methods that call one another nest their sessions: Delete(filter)
 * runs GetIds and then Delete(ids), and GetAddedOrUpdatedSync first runs
 * GetAddedOrUpdatedPlotIdsSync. Pair-level operations keep a fixed order: Add(IList) writes map
 * objects before area rows, and Delete(ids) reads the map object ids before removing the areas and
 * then those map objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map;

namespace Lanlavik.PV.Core.Map.Znt
{
    public class ExcludedZntAreaDalService
    {
        /// <summary>
        /// Concept used when no sync context is active during Delete(ids), and the one Add always
        /// attaches to each inserted row.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.ExcludedZntArea; }
        }

        /// <summary>
        /// Connection and result holder used by every session opened here; both must be set before
        /// any data method is called.
        /// </summary>
        public ConnectBase Connect { get; set; }
        /// <summary>
        /// Each method checks Br.IsSuccess before completing its session, so a failure recorded
        /// here stops the surrounding work from being completed.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Appends one area per matching row to dst without clearing it. ObjectBusinessKindId is
        /// read from the MapObject column in the field list, not from the area table itself.
        /// </summary>
        public void Load(ExcludedZntAreaFilter filter, ICollection<ExcludedZntArea> dst)
        {
            var qb = new ExcludedZntAreaQueryBuilder();
            qb.Fields.Set("PV.ExcludedZntArea.Id", "PV.ExcludedZntArea.PlotId", "PV.ExcludedZntArea.MapObjectId", "PV.ExcludedZntArea.ZntKindId", "MapObject.ObjectBusinessKindId");

            // The filter is applied after the fields are chosen, and Build must run before Query
            // and CopyParams are used.
            ExcludedZntAreaFilterHelper.SetFilter(qb, filter);
            qb.Build();

            using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var command = scope.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(command.Parameters);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ExcludedZntArea item = new ExcludedZntArea();
                            item.Id = reader.GetValue<Guid>("Id");
                            item.ObjectBusinessKindId = reader.GetValue<Guid>("ObjectBusinessKindId");
                            item.MapObjectId = reader.GetValue<Guid>("MapObjectId");
                            item.PlotId = reader.GetValue<Guid>("PlotId");
                            item.ZntKindId = reader.GetValue<Guid>("ZntKindId");
                            dst.Add(item);
                        }
                    }
                    if (Br.IsSuccess)
                        scope.Complete();
                }
            }
        }

        /// <summary>
        /// Pairs each area with its map object by loading every referenced map object in one call
        /// and indexing the results by Id. For example, areas pointing at map objects A and B
        /// produce a dictionary {A, B}, and each area takes its entry from it. ToDictionary throws
        /// on a duplicate Id, and the indexer throws KeyNotFoundException if an area's map object
        /// is not returned.
        /// </summary>
        public void Load(ExcludedZntAreaFilter filter, ICollection<ExcludedZntAreaMapObject> dst)
        {
            var exclusionAreas = new List<ExcludedZntArea>();
            Load(filter, exclusionAreas);

            var mapObjects = MapObjectDalService.LoadMapObjects(exclusionAreas.Select(item => item.MapObjectId).ToList(),
                Guid.Empty, Connect, Br, MapObjectTables.ZntOrSubZnt).ToDictionary(item => item.Id);

            foreach (var exclusionArea in exclusionAreas)
            {
                dst.Add(new ExcludedZntAreaMapObject { Area = exclusionArea, MapObject = mapObjects[exclusionArea.MapObjectId] });
            }
        }

        /// <summary>
        /// Resolves the filter to area ids and deletes them inside one outer session. That session
        /// completes only if Br still reports success after both steps.
        /// </summary>
        public void Delete(ExcludedZntAreaFilter filter)
        {
            using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                List<Guid> ids = GetIds(filter);
                Delete(ids);
                if (Br.IsSuccess)
                    scope.Complete();
            }
        }

        /// <summary>
        /// Delete a list of zone Zone de non recolte
        /// </summary>
        /// <param name="ids"></param>
        public void Delete(IList<Guid> ids)
        {
            // A null or empty list returns at once, so no session is opened and no map object is
            // touched.
            if (ids == null || ids.Count == 0)
                return;

            using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                //We must read mapObjectId before deleting objects
                List<Guid> mapObjectIds = GetMapObjectIds(ids);

                // Prefers the concept of the active sync context, if there is one, so the deletion
                // is tagged with the caller's concept rather than the class default.
                SyncConcept syncConcept = SyncSqlQueryService.CurrentSyncContext != null ? SyncSqlQueryService.CurrentSyncContext.SyncConcept : SyncConcept;

                // Locks the ZntOrSubZnt map object table within this session before the area rows
                // and their map objects are removed.
                MapObjectDalService.LockMapObjectTable<SqlDataExceptionHandler<object>>(scope, MapObjectTables.ZntOrSubZnt);

                // Deletes by joining the table-valued @Ids on Id, restricted to the current
                // domain. FORCESEEK makes SQL Server use an index seek on the area table.
                using (var command = scope.CreateSqlCommand(
                @"
DELETE EA
FROM PV.ExcludedZntArea EA WITH (FORCESEEK)
    INNER JOIN @Ids I ON (EA.DomainId = @DomainId AND EA.Id = I.Id);
"
                ))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateTableParameter<Guid>("@Ids", ids));

                    // The chosen concept is attached to the command before it runs, so the delete
                    // executes within that sync context.
                    SyncSqlQueryService.UseContextInQuery(syncConcept, command);
                    command.ExecuteNonQuery();
                }

                // Map objects are deleted only after their area rows, using the ids captured at
                // the start.
                var mapObjectDalService = new MapObjectDalService();
                mapObjectDalService.DeleteMapObjects(mapObjectIds, Connect, Br, MapObjectTables.ZntOrSubZnt);

                if (Br.IsSuccess)
                    scope.Complete();
            }
        }

        /// <summary>
        /// Returns the ids of the areas matching the filter, in reader order. The list is empty
        /// when nothing matches.
        /// </summary>
        public List<Guid> GetIds(ExcludedZntAreaFilter filter)
        {
            var qb = new ExcludedZntAreaQueryBuilder();
            qb.KeywordsPrefix = string.Empty;
            qb.Fields.Set("PV.ExcludedZntArea.Id");

            ExcludedZntAreaFilterHelper.SetFilter(qb, filter);
            qb.Build();

            var ids = new List<Guid>();
            using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var command = scope.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(command.Parameters);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ids.Add(reader.GetValue<Guid>("Id"));
                        }
                    }
                    if (Br.IsSuccess)
                        scope.Complete();
                }
            }

            return ids;
        }

        /// <summary>
        /// Each tuple is matched as (PlotId, ZntKindId) against Value1 and Value2 of the list
        /// parameter. For example, the pair (P1, K1) returns the ids of every area of kind K1 on
        /// plot P1 in the current domain.
        /// </summary>
        public List<Guid> GetIds(IList<Tuple<Guid, Guid>> plotIdsZntKindIds)
        {
            var query =
@"
SELECT PV.ExcludedZntArea.Id
FROM PV.ExcludedZntArea
   INNER JOIN @Ids Ids ON PV.ExcludedZntArea.PlotId = Ids.Value1 AND PV.ExcludedZntArea.ZNTKindId = Ids.Value2
WHERE
    PV.ExcludedZntArea.DomainId = @DomainId
";

            var ids = new List<Guid>();
            using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var command = scope.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));
                    command.Parameters.Add(SqlQueryService.CreateNListParameter("@Ids", plotIdsZntKindIds));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ids.Add(reader.GetGuid(0));
                        }
                    }
                    if (Br.IsSuccess)
                        scope.Complete();
                }
            }

            return ids;
        }


        /// <summary>
        /// Returns the map object ids of the given areas. Ids with no matching row add nothing, and
        /// the order follows the query result, not the input.
        /// </summary>
        public List<Guid> GetMapObjectIds(IList<Guid> excludedAreaIds)
        {
            var qb = new ExcludedZntAreaQueryBuilder();
            qb.KeywordsPrefix = string.Empty;
            qb.Fields.Set("PV.ExcludedZntArea.MapObjectId");
            qb.Ids = excludedAreaIds;
            qb.Build();

            // Capacity is preset to the input count, since each area yields at most one map object
            // id.
            var ids = new List<Guid>(excludedAreaIds.Count);
            using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var command = scope.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(command.Parameters);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ids.Add(reader.GetValue<Guid>("MapObjectId"));
                        }
                    }
                    if (Br.IsSuccess)
                        scope.Complete();
                }
            }

            return ids;
        }

        /// <summary>
        /// Inserts every area with one reused command and a domain id fetched once before the loop.
        /// An empty sequence still opens a session and completes it if Br reports success.
        /// </summary>
        public void Add(IEnumerable<ExcludedZntArea> areas)
        {
            var queryIns = @"
INSERT INTO PV.ExcludedZntArea (Id, DomainId, MapObjectId, PlotId, ZNTKindId)
VALUES (@Id, @DomainId, @MapObjectId, @PlotId, @ZNTKindId)";
            int domainId = SqlQueryService.GetCurrentDomainId(true);

            using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var command = scope.CreateSqlCommand(queryIns))
                {
                    // The context query is added once, but the context parameter must be re-added
                    // on every row because ClearParams removes it with the rest of the parameters.
                    SyncSqlQueryService.AddContextQuery(command);
                    foreach (ExcludedZntArea exclusionArea in areas)
                    {
                        // Clearing first keeps the previous area's values from carrying into this
                        // insert.
                        command.ClearParams();
                        command.SetParam("@Id", exclusionArea.Id);
                        command.SetParam("@DomainId", domainId);
                        command.SetParam("@MapObjectId", exclusionArea.MapObjectId);
                        command.SetParam("@PlotId", exclusionArea.PlotId);
                        command.SetParam("@ZNTKindId", exclusionArea.ZntKindId);
                        SyncSqlQueryService.AddContextParameter(SyncConcept, command);
                        command.ExecuteNonQuery();
                    }
                    if (Br.IsSuccess)
                        scope.Complete();
                }
            }
        }

        /// <summary>
        /// Map objects are inserted before the area rows that reference them. A null or empty list
        /// returns before either insert.
        /// </summary>
        public void Add(IList<ExcludedZntAreaMapObject> areas)
        {
            if (areas == null || areas.Count == 0)
                return;

            var mapObjectDalService = new MapObjectDalService();
            mapObjectDalService.AddMapObjects(Guid.Empty, areas.Select(item => item.MapObject).ToList(),
                Connect, Br, MapObjectTables.ZntOrSubZnt);

            Add(areas.Select(item => item.Area));
        }

        /// <summary>
        /// The command starts with blank text, and CompleteQuery supplies the query for
        /// PV.ExcludedZntArea keyed on Id, using threshold. The method returns the Id column of
        /// each row it yields.
        /// </summary>
        public List<Guid> GetDeletedSync(SyncFilter filter, int threshold)
        {
            var ret = new List<Guid>();
            using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var command = scope.CreateSqlCommand(" "))
                {
                    SqlQueryService.CompleteQuery(command, "PV.ExcludedZntArea", "Id", threshold, null);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ret.Add(reader.GetValue<Guid>("Id"));
                        }
                    }

                    if (Br.IsSuccess)
                        scope.Complete();
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds per-plot groups for the plots returned by GetAddedOrUpdatedPlotIdsSync. Rows are
        /// sorted by PlotId and then Id, so each plot's areas arrive together.
        /// </summary>
        public List<PlotExcludedZntAreasSync> GetAddedOrUpdatedSync(SyncFilter filter, int threshold)
        {
            var ret = new List<PlotExcludedZntAreasSync>();
            using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                var plotIds = GetAddedOrUpdatedPlotIdsSync(filter, threshold);
                var qbb = new ExcludedZntAreaQueryBuilder();
                qbb.Fields.Set("PV.ExcludedZntArea.Id", "PV.ExcludedZntArea.PlotId",
                    "PV.ExcludedZntArea.MapObjectId", "PV.ExcludedZntArea.ZntKindId");
                qbb.SortingFields.Set("PV.ExcludedZntArea.PlotId", "PV.ExcludedZntArea.Id");
                qbb.PlotIds = plotIds;
                qbb.Build();

                PlotExcludedZntAreasSync currentZnts = null;
                using (var command = scope.CreateSqlCommand(qbb.Query))
                {
                    qbb.CopyParams(command.Parameters);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid plotId = reader.GetValue<Guid>("PlotId");
                            // A new group starts whenever PlotId changes. For example, rows
                            // (P1,a), (P1,b), (P2,c) give two groups: P1 with a and b, and P2 with
                            // c. Without the sort, one plot could be split into several groups.
                            if (currentZnts == null || currentZnts.PlotId != plotId)
                            {
                                currentZnts = new PlotExcludedZntAreasSync();
                                currentZnts.PlotId = plotId;
                                currentZnts.Areas = new List<ExcludedZntAreaSync>();
                                ret.Add(currentZnts);
                            }
                            var area = new ExcludedZntAreaSync();
                            area.Id = reader.GetValue<Guid>("Id");
                            area.MapObjectId = reader.GetValue<Guid>("MapObjectId");
                            area.ZntKindId = reader.GetValue<Guid>("ZntKindId");
                            currentZnts.Areas.Add(area);
                        }
                    }
                }

                if (Br.IsSuccess)
                    scope.Complete();
            }

            return ret;
        }

        /// <summary>
        /// Pages through distinct plot ids in ascending order, returning at most threshold of them
        /// and starting from the last entity id of the current sync as a lower bound. Each page
        /// therefore continues from where the previous one stopped.
        /// </summary>
        private List<Guid> GetAddedOrUpdatedPlotIdsSync(SyncFilter filter, int threshold)
        {
            using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                var qb = new ExcludedZntAreaQueryBuilder();
                qb.Distinct = true;
                qb.Fields.Set("PV.ExcludedZntArea.PlotId");
                qb.SortingFields.Set("PV.ExcludedZntArea.PlotId");
                qb.MaxRecord = threshold;
                ExcludedZntAreaFilterHelper.SetFilter(qb, filter);
                // CurrentLastEntityId must be a string in Guid format, since the Guid constructor
                // throws on any other value.
                qb.MinPlotId = new Guid(SyncSqlQueryService.CurrentLastEntityId);
                qb.Build();

                // The change-table join is placed between the builder's FROM and WHERE parts, so
                // the query is assembled here from the builder's clauses instead of from qb.Query.
                // Invariant-culture formatting keeps that assembly independent of the current
                // culture.
                var joinChangeTable = SyncSqlQueryService.GetJoinChangeTableQueryPart("PV.ExcludedZntArea", null, "Id");

                var query = string.Format(System.Globalization.CultureInfo.InvariantCulture, @"
{0}{1}{2}
{3}{4}
", qb.Select, qb.From, joinChangeTable, qb.Where, qb.OrderBy);
                query = SyncSqlQueryService.CommentQuery(query);

                var plotIds = new List<Guid>();
                using (var command = scope.CreateSqlCommand(query))
                {
                    qb.CopyParams(command.Parameters);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            plotIds.Add(reader.GetValue<Guid>("PlotId"));
                        }
                    }
                }

                if (Br.IsSuccess)
                    scope.Complete();

                return plotIds;
            }
        }
    }
}
