/*
 * Reads and writes Sna rows in PV.Sna, either alone or paired with their map objects, through
 * query builders and DataAccessSession scopes. Those scopes share the Connect and Br properties.
 * Load either runs a plain filtered read or, when a sync context exists, one of the sync reads
 * chosen by its action. The sync reads cap rows by the MaxRendering threshold and save the last
 * entity id read. Writes bind the current domain id and the MapSna sync context to each command.
 * Every session opened here is completed only when Br reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;

using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map;

namespace Lanlavik.PV.Core.Map.SNA
{
    /// <summary>
    /// Connect and Br must be set before any method is called, since every session, threshold
    /// lookup and map object call receives them.
    /// </summary>
    public class SnaDalService
    {
        /// <summary>
        /// Connection handed to each session; nested instances are built with the session's own
        /// connection so their work runs on it.
        /// </summary>
        public Connect Connect { get; set; }
        /// <summary>
        /// Shared result object; each method checks Br.IsSuccess after its work to decide whether
        /// to complete its session.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Adjusts paging on a builder: when the filter respects the threshold, rows are limited to
        /// the MaxRendering threshold, MinId takes the filter's LastLoadedId and results are sorted
        /// by Sna Id.
        /// </summary>
        private void SetThreshold(SnaQueryBuilder qb, SnaFilter filter)
        {
            // The builder is reset first, so a null filter or one with RespectThreshold off ends
            // with MinId null, MaxRecord -1 and no sorting fields.
            qb.MinId = null;
            qb.MaxRecord = -1;
            qb.SortingFields.Clear();

            if (filter == null)
                return;

            if (filter.RespectThreshold)
            {
                qb.MaxRecord = ThresholdService.GetThresholdValue(ThresholdConcept.MaxRendering, Connect, Br);
                qb.MinId = filter.LastLoadedId;
                qb.SortingFields.Add("PV.Sna.Id");
            }
        }

        /// <summary>
        /// Counts rows matching the same filter conditions as LoadNoSync, but SetThreshold is not
        /// applied, so the count is not capped by the threshold or LastLoadedId.
        /// </summary>
        public int Count(SnaFilter filter)
        {
            var qb = new SnaQueryBuilder();
            qb.Fields.Set("COUNT(*)");
            SnaFilterHelper.SetFilter(qb, filter);
            qb.Build();

            using (var s = new DataAccessSession<SqlDataExceptionHandlerSna>(Connect, Br))
            using (var cmd = s.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);
                var count = cmd.ExecuteScalar().CommandResultAsInt.Value;

                if (Br.IsSuccess)
                    s.Complete();

                // The count is returned even when Br is not successful; only session completion
                // depends on it.
                return count;
            }
        }

        /// <summary>
        /// With no current sync context this is a plain LoadNoSync. Otherwise only
        /// filter.SyncFilter is used, and the context's SyncAction picks the query; an action not
        /// listed throws NotSupportedException.
        /// </summary>
        public void Load(SnaFilter filter, ICollection<Sna> dst)
        {
            var ctx = SyncSqlQueryService.CurrentSyncContext;
            if (ctx == null)
            {
                LoadNoSync(filter, dst);
                return;
            }
            switch (ctx.SyncAction)
            {
                case SyncAction.Add:
                    foreach (var item in GetAddedSync(filter.SyncFilter))
                        dst.Add(item);
                    break;

                case SyncAction.Update:                    
                    foreach (var item in GetUpdatedSync(filter.SyncFilter))
                        dst.Add(item);
                    break;

                case SyncAction.Delete:
                    // Deleted rows come back as Sna objects with only Id set; every other field
                    // keeps its default.
                    foreach (var item in GetDeletedSync(filter.SyncFilter))
                        dst.Add(new Sna {Id = item});
                    break;

                case SyncAction.Full:
                    // A full sync ignores the rest of filter and builds a fresh SnaFilter from the
                    // sync filter, with the threshold turned off.
                    LoadNoSync(MakeFilter(filter.SyncFilter), dst);
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Selects the Sna columns plus the map object's ObjectBusinessKindId and appends one Sna
        /// per row to dst; Name and Number map to null when the column is null.
        /// </summary>
        public void LoadNoSync(SnaFilter filter, ICollection<Sna> dst)
        {
            var qb = new SnaQueryBuilder();
            qb.Fields.Set(
                "PV.Sna.Id",
                "PV.Sna.Name",
                "PV.Sna.SNANumber",
                "PV.Sna.FarmId",
                "PV.Sna.HarvestYearId",
                "PV.Sna.MapObjectId",
                "PV.Sna.SNACategoryId",
                "PV.MapObject.ObjectBusinessKindId");

            SnaFilterHelper.SetFilter(qb, filter);
            // SetThreshold runs after the filter helper and clears SortingFields, so any sorting
            // set before it is dropped.
            SetThreshold(qb, filter);
            qb.Build();

            using (var s = new DataAccessSession<SqlDataExceptionHandlerSna>(Connect, Br))
            using (var cmd = s.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var item = new Sna();
                        item.Id = rdr.GetValue<Guid>("Id");
                        item.Name = rdr.GetValue<string>("Name", null);
                        item.Number = rdr.GetValue<string>("SNANumber", null);
                        item.FarmId = rdr.GetValue<Guid>("FarmId");
                        item.MapObjectId = rdr.GetValue<Guid>("MapObjectId");
                        item.HarvestYearId = rdr.GetValue<Guid>("HarvestYearId");
                        item.ObjectBusinessKindId = rdr.GetValue<Guid>("ObjectBusinessKindId");

                        // The category is a direct cast of the stored int, with no check that it
                        // matches a SnaCategory member.
                        item.Category = (SnaCategory)rdr.GetValue<int>("SNACategoryId");

                        dst.Add(item);
                    }
                }
                if (Br.IsSuccess)
                    s.Complete();
            }
        }

        /// <summary>
        /// Loads the filtered Snas, then fetches all their map objects in one call and pairs each
        /// Sna with the map object whose Id equals its MapObjectId. Every MapObjectId must be among
        /// the loaded map objects or the dictionary indexer throws KeyNotFoundException;
        /// ToDictionary throws if two map objects share an Id.
        /// </summary>
        public void LoadNoSync(SnaFilter filter, ICollection<SnaMapObject> dst)
        {
            var snas = new List<Sna>();
            LoadNoSync(filter, snas);

            var mapObjectIds = snas.Select(item => item.MapObjectId).ToList();

            var mapObjDict = MapObjectDalService.LoadMapObjects(mapObjectIds, Guid.Empty, Connect, Br, MapObjectTables.All)
                .ToDictionary(item => item.Id);

            foreach (var sna in snas)
            {
                var mapObj = mapObjDict[sna.MapObjectId];
                dst.Add(new SnaMapObject { Sna = sna, MapObject = mapObj });
            }
        }
        /// <summary>
        /// Inserts Snas only; a null sequence is ignored by AddImpl.
        /// </summary>
        public void Add(IEnumerable<Sna> snas)
        {
            AddImpl(snas);
        }

        /// <summary>
        /// Inserts the map objects first, then the Sna rows. This method opens no session of its
        /// own around the two writes. A null or empty list does nothing.
        /// </summary>
        public void Add(IList<SnaMapObject> snas)
        {
            if (snas == null || snas.Count == 0)
                return;

            var mapObjectDalService = new MapObjectDalService();
            var mapObjects = snas.Select(item => item.MapObject).ToList();

            // The first pair's SheetId is used for every map object in the list, so all pairs are
            // expected to share one sheet.
            mapObjectDalService.AddMapObjects(snas[0].MapObject.SheetId, mapObjects, Connect, Br);
            AddImpl(snas.Select(item => item.Sna));
        }

        public void Update(IEnumerable<Sna> snas)
        {
            UpdateImpl(snas);
        }

        /// <summary>
        /// Updates map objects and Snas inside one session. Null map objects and null Snas are
        /// skipped, and a null or empty list returns at once.
        /// </summary>
        public void Update(IList<SnaMapObject> snas)
        {
            if (snas == null || snas.Count == 0)
                return;

            using (var s = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                var mapObjects = snas.Select(item => item.MapObject).Where(item => item != null).ToList();

                // Map objects are updated with the SheetId of the first non-null one, so they are
                // expected to share one sheet.
                if (mapObjects.Any())
                    new MapObjectDalService().UpdateMapObjects(mapObjects.ToList(), mapObjects[0].SheetId, false, (Connect)s.Connection, Br, MapObjectTables.All);
                
                // A new instance is used so that its Connect is the session's connection rather
                // than this instance's.
                new SnaDalService { Connect = (Connect)s.Connection, Br = Br}.Update(snas.Select(item => item.Sna).Where(item=>item != null));              
                if (Br.IsSuccess)
                    s.Complete();
            }
        }

        /// <summary>
        /// Deletes Snas by id together with their map objects. The MapObjectIds must be read before
        /// the Sna rows are deleted, because they cannot be selected afterwards. The map objects go
        /// last, after the rows that hold them in MapObjectId.
        /// </summary>
        public void Delete(IList<Guid> ids)
        {
            if (ids == null || ids.Count == 0)
                return;

            using (var s = new DataAccessSession<SqlDataExceptionHandlerSna>(Connect, Br))
            {
                var csSna = new SnaDalService { Connect = (Connect)s.Connection, Br = Br };
                // Returns one MapObjectId per matching row; ids with no row add nothing to the
                // list.
                var mapObjectIds = csSna.GetMapObjectIds(ids);

                csSna.DeleteImpl(ids);

                new MapObjectDalService().DeleteMapObjects(mapObjectIds, s.Connection as Connect, Br, MapObjectTables.All);

                if (Br.IsSuccess)
                    s.Complete();
            }
        }

        /// <summary>
        /// Deletes every Sna matching the filter. GetIds applies no threshold, so all matching rows
        /// go, not just one page; when none match, Delete returns without work.
        /// </summary>
        public void Delete(SnaFilter filter)
        {
            using (var s = new DataAccessSession<SqlDataExceptionHandlerSna>(Connect, Br))
            {
                var ids = GetIds(filter);
                Delete(ids);

                if (Br.IsSuccess)
                    s.Complete();
            }
        }

        /// <summary>
        /// Inserts one row per Sna with a single reused command. Parameters are cleared and rebound
        /// on each pass, and the domain id is fetched once. A null sequence returns at once; an
        /// empty one executes nothing but still completes the session.
        /// </summary>
        private void AddImpl(IEnumerable<Sna> snas)
        {
            if (snas == null)
                return;

            using (var s = new DataAccessSession<SqlDataExceptionHandlerSna>(Connect, Br))
            {
                var query = @"
INSERT INTO PV.Sna
    (Id, DomainId, Name, SNANumber, MapObjectId, FarmId, HarvestYearId, SNACategoryId)
VALUES
    (@Id, @DomainId, @Name, @SNANumber, @MapObjectId, @FarmId, @HarvestYearId, @SNACategoryId)
";

                int domainId = SqlQueryService.GetCurrentDomainId();

                using (var cmd = s.CreateSqlCommand(query))
                {
                    // The sync context is applied to the command once, before the loop; per row
                    // only its parameter is added again, because ClearParams removes it.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    foreach (Sna sna in snas)
                    {
                        cmd.ClearParams();

                        SyncSqlQueryService.AddContextParameter(SyncConcept, cmd);
                        cmd.SetParam("@Id", sna.Id);
                        cmd.SetParam("@DomainId", domainId);
                        cmd.SetParam("@Name", sna.Name);
                        cmd.SetParam("@SNANumber", sna.Number);
                        cmd.SetParam("@MapObjectId", sna.MapObjectId);
                        cmd.SetParam("@FarmId", sna.FarmId);
                        cmd.SetParam("@HarvestYearId", sna.HarvestYearId);
                        // The category is stored as its int value, matching the cast used when
                        // reading.
                        cmd.SetParam("@SNACategoryId", (int)sna.Category);

                        cmd.ExecuteNonQuery();
                    }
                }
                if (Br.IsSuccess)
                    s.Complete();
            }
        }

        /// <summary>
        /// Updates each Sna by Id within the current domain, rebinding parameters per row as
        /// AddImpl does. A row whose Id is absent or in another domain is left unchanged, and the
        /// affected row count is not checked.
        /// </summary>
        private void UpdateImpl(IEnumerable<Sna> snas)
        {
            if (snas == null)
                return;

            using (var s = new DataAccessSession<SqlDataExceptionHandlerSna>(Connect, Br))
            {
                var query = @"
UPDATE PV.Sna
SET 
    Name = @Name, SNANumber = @SNANumber, MapObjectId = @MapObjectId, FarmId = @FarmId, 
    HarvestYearId = @HarvestYearId, SNACategoryId = @SNACategoryId
WHERE Id = @Id AND DomainId = @DomainId
";

                var domainId = SqlQueryService.GetCurrentDomainId();

                using (var cmd = s.CreateSqlCommand(query))
                {
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    foreach (var sna in snas)
                    {
                        cmd.ClearParams();

                        SyncSqlQueryService.AddContextParameter(SyncConcept, cmd);
                        cmd.SetParam("@Id", sna.Id);
                        cmd.SetParam("@DomainId", domainId);
                        cmd.SetParam("@Name", sna.Name);
                        cmd.SetParam("@SNANumber", sna.Number);
                        cmd.SetParam("@MapObjectId", sna.MapObjectId);
                        cmd.SetParam("@FarmId", sna.FarmId);
                        cmd.SetParam("@HarvestYearId", sna.HarvestYearId);
                        cmd.SetParam("@SNACategoryId", (int)sna.Category);

                        cmd.ExecuteNonQuery();
                    }
                }
                if (Br.IsSuccess)
                    s.Complete();
            }
        }

        private void DeleteImpl(IList<Guid> ids)
        {
            using (var s = new DataAccessSession<SqlDataExceptionHandlerSna>(Connect, Br))
            {
                var query = @"
DELETE FROM PV.Sna
WHERE Id IN (SELECT Id FROM @Ids) AND DomainId = @DomainId
";
                using (var cmd = s.CreateSqlCommand(query))
                {
                    int domainId = SqlQueryService.GetCurrentDomainId();

                    cmd.ClearParams();
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", ids));
                    cmd.SetParam("@DomainId", domainId);

                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }
                if (Br.IsSuccess)
                    s.Complete();
            }
        }

        /// <summary>
        /// Returns the Ids of every Sna matching the filter, with no threshold or row limit, for
        /// Delete(SnaFilter).
        /// </summary>
        private List<Guid> GetIds(SnaFilter filter)
        {
            var qb = new SnaQueryBuilder();
            qb.KeywordsPrefix = string.Empty;
            qb.Fields.Set("PV.Sna.Id");
            SnaFilterHelper.SetFilter(qb, filter);
            qb.Build();

            var ids = new List<Guid>();
            using (var s = new DataAccessSession<SqlDataExceptionHandlerSna>(Connect, Br))
            using (var cmd = s.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                        ids.Add(rdr.GetValue<Guid>("Id"));
                }

                if (Br.IsSuccess)
                    s.Complete();
            }

            return ids;
        }

        /// <summary>
        /// Selects the MapObjectId of each Sna whose Id is in snaIds; the result list is pre-sized
        /// to the number of Sna ids.
        /// </summary>
        private List<Guid> GetMapObjectIds(IList<Guid> snaIds)
        {
            var qb = new SnaQueryBuilder();
            qb.KeywordsPrefix = string.Empty;
            qb.Fields.Set("PV.Sna.MapObjectId");
            qb.Ids = snaIds;
            qb.Build();

            var ids = new List<Guid>(snaIds.Count);
            using (var s = new DataAccessSession<SqlDataExceptionHandlerSna>(Connect, Br))
            using (var cmd = s.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                        ids.Add(rdr.GetValue<Guid>("MapObjectId"));
                }

                if (Br.IsSuccess)
                    s.Complete();
            }

            return ids;
        }

        #region SYNCHRO
        /// <summary>
        /// Sync concept passed to every sync context call in this class, for both writes and sync
        /// reads.
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.MapSna; } }

        /// <summary>
        /// Applies a sync filter to a builder. Six id and bounding filters are cleared, then only
        /// farm group ids and ids to load are set, when their flags say so. Farm, harvest year, map
        /// object and geometry filters therefore never apply to sync reads. The filter must not be
        /// null.
        /// </summary>
        public static void SetFilter(SnaQueryBuilder qb, SyncFilter filter)
        {
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.FarmIds = null;
            qb.HarvestYearIds = null;
            qb.MapObjectIds = null;
            qb.GeometryBoundings = null;            

            if (filter.HaveFarmGroups)
                qb.FarmGroupIds = filter.FarmGroupIds;

            if (filter.HaveIdsToLoad)
                qb.Ids = filter.IdsToLoad;
        }

        /// <summary>
        /// Builds the SnaFilter used for a full sync from a clone of the sync filter. Only farm
        /// group ids are kept in the default settings, with company and farm ids null. IdsToLoad
        /// are copied into a HashSet, so duplicates collapse: ids [a, a, b] become {a, b}. When
        /// IdsToLoad is null, Ids keeps its default.
        /// </summary>
        public static SnaFilter MakeFilter(SyncFilter src)
        {
            src = src.Clone();

            var filter = new SnaFilter();

            filter.DefaultFilterSettings = new DefaultFilterSettings();
            filter.DefaultFilterSettings.CompanyIds = null;
            filter.DefaultFilterSettings.FarmIds = null;
            filter.DefaultFilterSettings.FarmGroupIds = src.FarmGroupIds;

            // With the threshold off, SetThreshold in LoadNoSync leaves MaxRecord at -1 and no
            // MinId, so a full sync is not paged.
            filter.RespectThreshold = false;

            if (src.IdsToLoad != null)
                filter.Ids = new HashSet<Guid>(src.IdsToLoad);

            return filter;
        }

        /// <summary>
        /// Reads Snas for SyncAction.Add. The query is built with the "@" keyword prefix and
        /// completed by CompleteQuery with the table, key column and threshold. The threshold is
        /// read on the session's connection.
        /// </summary>
        public List<Sna> GetAddedSync(SyncFilter filter)
        {
            var qb = new SnaQueryBuilder();
            qb.KeywordsPrefix = "@";
            qb.Fields.Set(
                "PV.Sna.Id",
                "PV.Sna.Name",
                "PV.Sna.SNANumber",
                "PV.Sna.FarmId",
                "PV.Sna.HarvestYearId",
                "PV.Sna.MapObjectId",
                "PV.Sna.SNACategoryId");

            SetFilter(qb, filter);
            qb.Build();

            List<Sna> lst = new List<Sna>();

            // Ses[s]ion
            using (var s = new DataAccessSession<SqlDataExceptionHandlerSna>(Connect, Br))
            using (var cmd = s.CreateSqlCommand(qb.Query))
            {
                // The same threshold value is later passed to SaveLastEntityId, so the query and
                // the saved position use one limit.
                int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.MaxRendering, s.Connection as Connect, Br);

                qb.CopyParams(cmd.Parameters);
                SqlQueryService.CompleteQuery(cmd, "PV.Sna", "Id", thresholdValue);

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var item = new Sna();
                        item.Id = rdr.GetValue<Guid>("Id");
                        item.Name = rdr.GetValue<string>("Name", null);
                        item.Number = rdr.GetValue<string>("SNANumber", null);
                        item.FarmId = rdr.GetValue<Guid>("FarmId");
                        item.MapObjectId = rdr.GetValue<Guid>("MapObjectId");
                        item.HarvestYearId = rdr.GetValue<Guid>("HarvestYearId");                        
                        item.Category = (SnaCategory)rdr.GetValue<int>("SNACategoryId");
                        // ObjectBusinessKindId is set to Guid.Empty because this query does not
                        // select the map object column that LoadNoSync reads.
                        item.ObjectBusinessKindId = Guid.Empty;
                        lst.Add(item);
                    }
                }
                // The last entity id is saved after the reader is closed and before the success
                // check, so it runs whatever Br reports.
                SyncSqlQueryService.SaveLastEntityId(lst, item => item.Id, thresholdValue);
                
                if (Br.IsSuccess)
                    s.Complete();
            }

            return lst;
        }

        /// <summary>
        /// Reads Snas for SyncAction.Update. The fields, filter, CompleteQuery call, row mapping
        /// and saved last entity id are the same as in GetAddedSync.
        /// </summary>
        public List<Sna> GetUpdatedSync(SyncFilter filter)
        {
            var qb = new SnaQueryBuilder();
            qb.KeywordsPrefix = "@";
            qb.Fields.Set(
                "PV.Sna.Id",
                "PV.Sna.Name",
                "PV.Sna.SNANumber",
                "PV.Sna.FarmId",
                "PV.Sna.HarvestYearId",
                "PV.Sna.MapObjectId",
                "PV.Sna.SNACategoryId");

            SetFilter(qb, filter);
            qb.Build();

            List<Sna> lst = new List<Sna>();

            // Ses[s]ion
            using (var s = new DataAccessSession<SqlDataExceptionHandlerSna>(Connect, Br))
            using (var cmd = s.CreateSqlCommand(qb.Query))
            {
                int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.MaxRendering, s.Connection as Connect, Br);

                qb.CopyParams(cmd.Parameters);
                SqlQueryService.CompleteQuery(cmd, "PV.Sna", "Id", thresholdValue);

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var item = new Sna();
                        item.Id = rdr.GetValue<Guid>("Id");
                        item.Name = rdr.GetValue<string>("Name", null);
                        item.Number = rdr.GetValue<string>("SNANumber", null);
                        item.FarmId = rdr.GetValue<Guid>("FarmId");
                        item.MapObjectId = rdr.GetValue<Guid>("MapObjectId");
                        item.HarvestYearId = rdr.GetValue<Guid>("HarvestYearId");
                        item.Category = (SnaCategory)rdr.GetValue<int>("SNACategoryId");
                        item.ObjectBusinessKindId = Guid.Empty;
                        lst.Add(item);
                    }
                }
                SyncSqlQueryService.SaveLastEntityId(lst, item => item.Id, thresholdValue);

                if (Br.IsSuccess)
                    s.Complete();
            }

            return lst;
        }

        /// <summary>
        /// Reads only the Ids for SyncAction.Delete, with the same filter and threshold handling as
        /// the other sync reads. It saves the last id through the overload that takes the Guid list
        /// directly.
        /// </summary>
        public List<Guid> GetDeletedSync(SyncFilter filter)
        {
            var qb = new SnaQueryBuilder();
            qb.KeywordsPrefix = "@";
            qb.Fields.Set("PV.Sna.Id");
            SetFilter(qb, filter);
            qb.Build();

            var lstDeleted = new List<Guid>();

            // Ses[s]ion
            using (var s = new DataAccessSession<SqlDataExceptionHandlerSna>(Connect, Br))
            using (var cmd = s.CreateSqlCommand(qb.Query))
            {
                int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.MaxRendering, s.Connection as Connect, Br);

                qb.CopyParams(cmd.Parameters);
                SqlQueryService.CompleteQuery(cmd, "PV.Sna", "Id", thresholdValue);

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                        lstDeleted.Add(rdr.GetValue<Guid>("Id"));
                }
                SyncSqlQueryService.SaveLastEntityId(lstDeleted, thresholdValue);

                if (Br.IsSuccess)
                    s.Complete();
            }

            return lstDeleted;
        }
        #endregion
    }
}
