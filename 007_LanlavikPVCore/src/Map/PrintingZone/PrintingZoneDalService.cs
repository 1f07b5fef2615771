/*
 * Reads and writes printing zone rows in PV.PrintingZone, limits them to the current domain id,
 * and keeps the linked map objects in step. Load sends a plain filtered query through LoadNoSync,
 * or, when a sync context is active, uses GetSync for full or incremental actions and
 * GetDeletedSync for deletions. Each operation opens its own DataAccessSession over Connect,
 * reports errors into Br, and calls Complete only while Br.IsSuccess holds. The Update and Delete
 * overloads that also touch map objects open one session and pass its connection to nested service
 * instances, so both kinds of rows are written through it. Connect and Br must be set before any
 * instance method runs.
 */
using System.Data.Common;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    using PrintingZone = Lanlavik.PV.Common.Map.PrintingZone;

    /// <summary>
    /// Data access layer class for printing zone
    /// </summary>
    public class PrintingZoneDalService
    {
        /// <summary>
        /// Sets the mode connection to the current instance
        /// </summary>
        public Connect Connect { get; set; }

        /// <summary>
        /// Sets the result to the current instance
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Syncronize concept of the PrintingZone
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // The same concept tags the commands built in AddImpl, UpdateImpl and DeleteImpl, so
            // all three writes report under the printing zone concept.
            get { return SyncConcept.PrintingZone; }
        }

        /// <summary>
        /// Sets filter to query builder
        /// </summary>
        /// <param name="qb">Query builder to apply the filter</param>
        /// <param name="filter">Filter to apply</param>
        public static void SetFilter(PrintingZoneQueryBuilder qb, PrintingZoneFilter filter)
        {
            // Clearing all five lists first means a reused builder keeps no criteria from an
            // earlier call, and a null filter leaves the query with no criteria at all.
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.FarmIds = null;
            qb.MapObjectIds = null;
            qb.SheetIds = null;

            if (filter == null)
                return;

            // Ids is copied into a new list, while SheetIds, MapObjectIds, FarmIds and
            // FarmGroupIds are assigned as the filter's own references.
            if (filter.Ids != null)
                qb.Ids = filter.Ids.ToList();

            qb.SheetIds = filter.SheetIds;

            // When the map filter is absent or HaveMapObjects is false, MapObjectIds stays null
            // from the reset above.
            if (filter.MapFilter != null && filter.MapFilter.HaveMapObjects)
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;

            if (filter.DefaultFilterSettings != null)
            {
                qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
            }
        }

        /// <summary>
        /// Clears and loads matching printing zones to the destination collection.
        /// </summary>
        /// <param name="filter">Filter to apply (e.g.: Return printing zones only for particular page)</param>
        /// <param name="dst">Destination collection</param>
        public void Load(PrintingZoneFilter filter, ICollection<PrintingZone.PrintingZone> dst)
        {
            // With no sync context the whole filter applies; with one, only filter.SyncFilter is
            // used, so filter must then be non-null and its other criteria are ignored.
            if (SyncSqlQueryService.CurrentSyncContext == null)
            {
                LoadNoSync(filter, dst);
                return;
            }

            switch (SyncSqlQueryService.CurrentSyncContext.SyncAction)
            {
                case SyncAction.FullResync:
                case SyncAction.Incremental:
                    // FullResync and Incremental share the changed-rows query, and its results are
                    // appended to dst without clearing what dst already holds.
                    foreach (PrintingZone.PrintingZone item in GetSync(filter.SyncFilter))
                        dst.Add(item);

                    break;

                case SyncAction.Delete:
                    // Deleted rows come back only as ids, so each is wrapped in a new zone whose
                    // other properties keep their defaults.
                    foreach (Guid id in GetDeletedSync(filter.SyncFilter))
                        dst.Add(new PrintingZone.PrintingZone { Id = id });

                    break;

                default:
                    // Any sync action other than FullResync, Incremental or Delete is rejected.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Counts matching printing zones for the given filter
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <returns>Count of the items</returns>
        public int Count(PrintingZoneFilter filter)
        {
            var qb = new PrintingZoneQueryBuilder();
            // COUNT(*) replaces the field list, and SetFilter applies the same criteria LoadNoSync
            // uses for the same filter.
            qb.Fields.Set("COUNT(*)");
            SetFilter(qb, filter);
            qb.Build();

            // Connection, transaction
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(Connect, Br))
            {
                // Command
                using (var cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);

                    // The scalar is required, so a missing result throws instead of counting as
                    // zero.
                    int count = cmd.ExecuteScalar().CommandResultAsInt!.Value;

                    // If Br reports a failure, the session is disposed without Complete. The same
                    // guard ends every session in this class.
                    if (Br.IsSuccess)
                        session.Complete();

                    return count;
                }
            }
        }

        /// <summary>
        /// Clears and loads matching printing zones to the destination collection without sync consideration
        /// </summary>
        /// <param name="filter">Filter to apply (eg: Return printing zones only for given filter)</param>
        /// <param name="dst">Destination collection</param>
        public void LoadNoSync(PrintingZoneFilter filter, ICollection<PrintingZone.PrintingZone> dst)
        {
            var qb = new PrintingZoneQueryBuilder();

            // This list includes ObjectBusinessKindId from PV.MapObject, which the GetSync field
            // list lacks, so zones loaded through sync keep that property at its default.
            qb.Fields.Set(
                "PV.PrintingZone.Id",
                "PV.PrintingZone.Name",
                "PV.PrintingZone.FarmId",
                "PV.PrintingZone.MapObjectId",
                "PV.MapObject.ObjectBusinessKindId",
                "PV.PrintingZone.Scale",
                "PV.PrintingZone.PrintingFormat",
                "PV.PrintingZone.Comment",
                "PV.PrintingZone.PageNumber");

            SetFilter(qb, filter);
            qb.Build();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(Connect, Br))
            using (var cmd = session.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);

                using (var result = cmd.ExecuteReader())
                {
                    while (result.Read())
                    {
                        var printingZone = new PrintingZone.PrintingZone();
                        // Columns are read by their unqualified names. Name and Comment become
                        // null when the column is null, and Scale and PageNumber stay nullable.
                        printingZone.Id = result.GetValue<Guid>("Id");
                        printingZone.Name = result.GetValue<string>("Name", null);
                        printingZone.FarmId = result.GetValue<Guid>("FarmId");
                        printingZone.MapObjectId = result.GetValue<Guid>("MapObjectId");
                        printingZone.ObjectBusinessKindId = result.GetValue<Guid>("ObjectBusinessKindId");
                        printingZone.Scale = result.GetNullableValue<double>("Scale");
                        // PrintingFormat is stored as an int and cast straight to the enum, so a
                        // stored number with no named member becomes an unnamed enum value.
                        printingZone.PrintingFormat = (PredefinedPrintingFormats)result.GetValue<int>("PrintingFormat");
                        printingZone.Comment = result.GetValue<string>("Comment", null);
                        printingZone.PageNumber = result.GetNullableValue<int>("PageNumber");
                        dst.Add(printingZone);
                    }
                }

                if (Br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Inserts items from the collection to the database.
        /// </summary>
        /// <param name="printingZones">Collection of printing zones to insert</param>
        public void Add(IEnumerable<PrintingZone.PrintingZone> printingZones)
        {
            // AddImpl ignores null and inserts the whole sequence within one session.
            AddImpl(printingZones);
        }

        /// <summary>
        /// Insert printing zones given as a list of <see cref="PrintingZoneMapObject"/>.
        /// </summary>
        /// <param name="printingZones">Printing zones to add</param>
        public void Add(IList<PrintingZoneMapObject> printingZones)
        {
            // Null or empty input returns before any database work, which also keeps
            // printingZones[0] below from failing.
            if (printingZones == null || printingZones.Count == 0)
                return;

            // All map objects are inserted under the first item's sheet id, so the list must share
            // one sheet. They are inserted before the zones that refer to them through
            // MapObjectId, and through Connect rather than an enclosing session.
            new MapObjectDalService().AddMapObjects(printingZones[0].MapObject.SheetId, printingZones.Select(item => item.MapObject).ToList(), Connect, Br, MapObjectTables.None);
            AddImpl(printingZones.Select(item => item.PrintingZone));
        }

        /// <summary>
        /// Updates items in the collection in the database.
        /// </summary>
        /// <param name="printingZones">Collection of printing zones to update</param>
        public void Update(IEnumerable<PrintingZone.PrintingZone> printingZones)
        {
            UpdateImpl(printingZones);
        }

        /// <summary>
        /// Updates items in the collection in the database.
        /// </summary>
        /// <param name="printingZones">Collection of printing zones to update</param>
        public void Update(IEnumerable<PrintingZoneMapObject> printingZones)
        {
            // Empty input ends here, before a session is opened.
            if (printingZones == null || !printingZones.Any())
                return;

            // One session wraps both updates. Its connection is handed to the nested calls, so
            // Complete here covers map objects and zones together.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // Null map objects are dropped, and the sheet id passed along is taken from the
                // first remaining one.
                var mapObjects = printingZones.Select(item => item.MapObject).Where(item => item != null).ToList();
                if (mapObjects.Any())
                    new MapObjectDalService().UpdateMapObjects(mapObjects.ToList(), mapObjects[0].SheetId, false, (Connect)session.Connection, Br, MapObjectTables.None, true);

                // A new instance bound to the session's connection runs the plain Update overload
                // on the same connection as the map objects. Null zones are skipped.
                new PrintingZoneDalService { Connect = (Connect)session.Connection, Br = Br }.Update(printingZones.Select(item => item.PrintingZone).Where(item => item != null));
                if (Br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Deletes items with the given field values.
        /// </summary>
        /// <param name="ids">Ids</param>
        public void Delete(IList<Guid> ids)
        {
            // Null or empty input is a no-op with no session opened.
            if (ids == null || ids.Count == 0)
                return;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(Connect, Br))
            {
                // A nested instance on the session's connection makes the lookup, the zone delete
                // and the map object delete share one connection.
                var dalService = new PrintingZoneDalService { Connect = (Connect)session.Connection, Br = Br };
                // The map object ids must be read before DeleteImpl removes the rows that hold
                // them, and the map objects are deleted only after the zones that refer to them.
                var mapObjectIds = dalService.GetMapObjectIds(ids);
                dalService.DeleteImpl(ids);
                new MapObjectDalService().DeleteMapObjects(mapObjectIds, session.Connection as Connect, Br, MapObjectTables.None);

                if (Br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Deletes items with the given field values.
        /// </summary>
        /// <param name="filter">Filter to apply</param>
        public void Delete(PrintingZoneFilter filter)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(Connect, Br))
            {
                // Collecting the ids first lets the id-based Delete also remove the linked map
                // objects. An empty match makes that call a no-op.
                var ids = GetIds(filter);
                Delete(ids);

                if (Br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Inserts items from the collection to the database.
        /// </summary>
        /// <param name="printingZones">Collection of printing zones to insert</param>
        private void AddImpl(IEnumerable<PrintingZone.PrintingZone> printingZones)
        {
            // Null returns at once. An empty sequence still opens and completes a session but runs
            // no statement.
            if (printingZones == null)
                return;

            // Connection, transaction
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(Connect, Br))
            {
                // Query
                var query = @"
INSERT INTO PV.PrintingZone
    (Id, FarmId, MapObjectId, DomainId, Name, Scale, PrintingFormat, Comment, PageNumber)
VALUES
    (@Id, @FarmId, @MapObjectId, @DomainId, @Name, @Scale, @PrintingFormat, @Comment, @PageNumber)
";

                // The domain id is read once and written into every row, so all inserted zones
                // belong to the caller's current domain.
                int currentDomainId = SqlQueryService.GetCurrentDomainId();

                // Command
                using (var cmd = session.CreateSqlCommand(query))
                {
                    // Sync
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    foreach (var printingZone in printingZones)
                    {
                        // Parameters are cleared for each item, so the sync context parameter has
                        // to be added again before each row's values.
                        cmd.ClearParams();

                        SyncSqlQueryService.AddContextParameter(SyncConcept, cmd);

                        cmd.SetParam("@Id", printingZone.Id);
                        cmd.SetParam("@FarmId", printingZone.FarmId);
                        cmd.SetParam("@MapObjectId", printingZone.MapObjectId);
                        cmd.SetParam("@DomainId", currentDomainId);
                        cmd.SetParam("@Name", printingZone.Name);
                        // Scale and PageNumber may be null and are passed through as they are.
                        cmd.SetParam("@Scale", printingZone.Scale);
                        // The enum is stored as its int value, matching the cast applied on read.
                        cmd.SetParam("@PrintingFormat", (int)printingZone.PrintingFormat);
                        cmd.SetParam("@Comment", printingZone.Comment);
                        cmd.SetParam("@PageNumber", printingZone.PageNumber);
                        cmd.ExecuteNonQuery();
                    }
                }

                if (Br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Updates items in the collection in the database.
        /// </summary>
        /// <param name="printingZones">Collection of printing zones to update</param>
        private void UpdateImpl(IEnumerable<PrintingZone.PrintingZone> printingZones)
        {
            if (printingZones == null)
                return;

            // Connection, transaction
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(Connect, Br))
            {
                // Query
                var query = @"
UPDATE PV.PrintingZone
SET 
    Name = @Name, 
    FarmId = @FarmId, 
    MapObjectId = @MapObjectId, 
    Scale = @Scale, 
    PrintingFormat = @PrintingFormat,
    Comment = @Comment,
    PageNumber = @PageNumber
WHERE Id = @Id 
AND DomainId = @DomainId
";

                // DomainId appears only in the WHERE clause, so an update can't move a zone to
                // another domain, and an Id from another domain matches no row.
                int currentDomainId = SqlQueryService.GetCurrentDomainId();

                // Command
                using (var cmd = session.CreateSqlCommand(query))
                {
                    // Sync
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    foreach (var printingZone in printingZones)
                    {
                        cmd.ClearParams();

                        SyncSqlQueryService.AddContextParameter(SyncConcept, cmd);

                        cmd.SetParam("@Id", printingZone.Id);
                        cmd.SetParam("@DomainId", currentDomainId);
                        cmd.SetParam("@Name", printingZone.Name);
                        cmd.SetParam("@FarmId", printingZone.FarmId);
                        cmd.SetParam("@MapObjectId", printingZone.MapObjectId);
                        cmd.SetParam("@Scale", printingZone.Scale);
                        cmd.SetParam("@PrintingFormat", (int)printingZone.PrintingFormat);
                        cmd.SetParam("@Comment", printingZone.Comment);
                        cmd.SetParam("@PageNumber", printingZone.PageNumber);
                        cmd.ExecuteNonQuery();
                    }
                }

                if (Br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Deletes items with the given field values.
        /// </summary>
        /// <param name="ids">Ids</param>
        private void DeleteImpl(IList<Guid> ids)
        {
            // Connection, transaction
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(Connect, Br))
            {
                // The ids go in as one table parameter, so the whole list is deleted by a single
                // statement, and rows outside the current domain stay.
                using (var cmd = session.CreateSqlCommand(
                    @"
DELETE FROM PV.PrintingZone
WHERE DomainId = @DomainId
AND Id IN (SELECT Id FROM @Ids)
"))
                {
                    // Query
                    var currentDomainId = SqlQueryService.GetCurrentDomainId();
                    cmd.ClearParams();
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", ids));
                    cmd.SetParam("@DomainId", currentDomainId);
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }

                if (Br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Runs the filtered query with only the Id column and returns the ids in reader order. A
        /// null filter leaves the query with no criteria, as in SetFilter.
        /// </summary>
        private List<Guid> GetIds(PrintingZoneFilter filter)
        {
            var qb = new PrintingZoneQueryBuilder();

            qb.KeywordsPrefix = string.Empty;
            qb.Fields.Set("PV.PrintingZone.Id");

            SetFilter(qb, filter);
            qb.Build();

            List<Guid> ids = new List<Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);

                    using (var result = cmd.ExecuteReader())
                    {
                        while (result.Read())
                            ids.Add(result.GetValue<Guid>("Id"));
                    }

                    if (Br.IsSuccess)
                        session.Complete();
                }
            }

            return ids;
        }

        /// <summary>
        /// Sets Ids directly instead of calling SetFilter, so the other builder lists keep whatever
        /// a new builder starts with. The list is sized for one map object per zone, and ids with
        /// no matching row add nothing, so the result can be shorter than the input.
        /// </summary>
        private List<Guid> GetMapObjectIds(IList<Guid> printingZoneIds)
        {
            var qb = new PrintingZoneQueryBuilder();

            qb.KeywordsPrefix = string.Empty;
            qb.Fields.Set("PV.PrintingZone.MapObjectId");
            qb.Ids = printingZoneIds;

            qb.Build();

            List<Guid> mapObjectIds = new List<Guid>(printingZoneIds.Count);
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);

                    using (var result = cmd.ExecuteReader())
                    {
                        while (result.Read())
                            mapObjectIds.Add(result.GetValue<Guid>("MapObjectId"));
                    }

                    if (Br.IsSuccess)
                        session.Complete();
                }
            }

            return mapObjectIds;
        }

        /// <summary>
        /// Apply the filter to the query builder
        /// </summary>
        /// <param name="qb">Target query builder</param>
        /// <param name="filter">Filter to add</param>
        public static void SetFilter(PrintingZoneQueryBuilder qb, SyncFilter filter)
        {
            // Same reset as the other overload. From a sync filter only farm groups and explicit
            // ids are applied, and filter must not be null.
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.FarmIds = null;
            qb.MapObjectIds = null;
            qb.SheetIds = null;

            if (filter.HaveFarmGroups)
                qb.FarmGroupIds = filter.FarmGroupIds;

            if (filter.HaveIdsToLoad)
                qb.Ids = filter.IdsToLoad;
        }

        /// <summary>
        /// Selects all new/modified printing zones based on the last synchronization.
        /// </summary>
        /// <param name="filter">Filter to apply for the synchronization</param>
        /// <returns>Selected printing zones</returns>
        private PrintingZoneCollection GetSync(SyncFilter filter)
        {
            // Same setup as LoadNoSync, but with the "@" keywords prefix and without the
            // PV.MapObject column.
            var qb = new PrintingZoneQueryBuilder();
            qb.KeywordsPrefix = "@";
            qb.Fields.Set(
                "PV.PrintingZone.Id",
                "PV.PrintingZone.Name",
                "PV.PrintingZone.FarmId",
                "PV.PrintingZone.MapObjectId",
                "PV.PrintingZone.Scale",
                "PV.PrintingZone.PrintingFormat",
                "PV.PrintingZone.Comment",
                "PV.PrintingZone.PageNumber");

            SetFilter(qb, filter);
            qb.Build();

            var printingZones = new PrintingZoneCollection();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(qb.Query))
                {
                    // The threshold is read on the session's connection and passed both to
                    // CompleteQuery and to SaveLastEntityId, so the query and the saved last id
                    // use the same value.
                    int syncThreshold = ThresholdService.GetThresholdValue(ThresholdConcept.SyncEntity, session.Connection as Connect, Br);

                    qb.CopyParams(cmd.Parameters);
                    // CompleteQuery receives the table, its key column and the threshold once the
                    // builder's parameters are in place.
                    SqlQueryService.CompleteQuery(cmd, "PV.PrintingZone", "Id", syncThreshold);

                    using (var result = cmd.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            var printingZone = new PrintingZone.PrintingZone();
                            printingZone.Id = result.GetValue<Guid>("Id");
                            printingZone.Name = result.GetValue<string>("Name", null);
                            printingZone.FarmId = result.GetValue<Guid>("FarmId");
                            printingZone.MapObjectId = result.GetValue<Guid>("MapObjectId");
                            printingZone.Scale = result.GetNullableValue<double>("Scale");
                            printingZone.PrintingFormat = (PredefinedPrintingFormats)result.GetValue<int>("PrintingFormat");
                            printingZone.Comment = result.GetValue<string>("Comment", null);
                            printingZone.PageNumber = result.GetNullableValue<int>("PageNumber");
                            printingZones.Add(printingZone);
                        }
                    }

                    // The last entity id is saved from the rows just read, keyed on Id, before the
                    // Br check that decides whether the session completes.
                    SyncSqlQueryService.SaveLastEntityId(printingZones, item => item.Id, syncThreshold);

                    if (Br.IsSuccess)
                        session.Complete();
                }
            }

            return printingZones;
        }

        /// <summary>
        /// Selects all the entities that have been deleted since last sync
        /// </summary>
        /// <param name="filter">Filter used for the synchronization</param>
        public List<Guid> GetDeletedSync(SyncFilter filter)
        {
            // Set up like GetSync but reads only Id. Load wraps the returned ids into id-only
            // zones for the Delete action.
            var qb = new PrintingZoneQueryBuilder();
            qb.KeywordsPrefix = "@";
            qb.Fields.Set("PV.PrintingZone.Id");

            SetFilter(qb, filter);
            qb.Build();

            var ids = new List<Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPrintingZone>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(qb.Query))
                {
                    int syncThreshold = ThresholdService.GetThresholdValue(ThresholdConcept.SyncEntity, session.Connection as Connect, Br);

                    qb.CopyParams(cmd.Parameters);
                    SqlQueryService.CompleteQuery(cmd, "PV.PrintingZone", "Id", syncThreshold);

                    using (var result = cmd.ExecuteReader())
                    {
                        while (result.Read())
                            ids.Add(result.GetValue<Guid>("Id"));
                    }

                    // The plain id list needs no key selector, unlike the entity collection saved
                    // in GetSync.
                    SyncSqlQueryService.SaveLastEntityId(ids, syncThreshold);

                    if (Br.IsSuccess)
                        session.Complete();
                }
            }

            return ids;
        }
    }
}
