/*
 * Reads and writes SIE rows in PV.SIE, and loads the SIE kind and IAE kind lookups that describe
 * them. Loads come in three kinds: filtered, sync loads of added or updated rows, and sync loads
 * of ids, where the sync loads are narrowed by a threshold and record the last id they read.
 * Writes insert, update or delete SIE rows, and some write the linked map objects as well. Each
 * public method opens a DataAccessSession over Connect and Br, reports problems into Br, and
 * completes the session only when Br is still successful. Surfaces are stored in a reference unit
 * and converted through the surface unit fetched per call, so Connect and Br must be set before
 * any call.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Parcels.Plot;

namespace Lanlavik.PV.Core.Map.SIE;

public class SIEDalService
{
    /// <summary>
    /// Concept passed to UseContextInQuery by both Add and Update, and used by Delete when no sync
    /// context is current.
    /// </summary>
    public static SyncConcept SyncConcept { get; } = SyncConcept.Sie;

    /// <summary>
    /// Connection handed to every DataAccessSession this service opens; nested services get the
    /// session's connection instead.
    /// </summary>
    public Lanlavik.Data.ConnectBase Connect { get; set; }

    /// <summary>
    /// Shared result that collects violations from every step; its IsSuccess decides whether a
    /// session is completed, and HasViolations makes several methods stop early.
    /// </summary>
    public Lanlavik.Data.BusinessResult Br { get; set; }

    /// <summary>
    /// Prepares a query builder for the two sync loads. It clears every id list first, so values
    /// left on a reused builder cannot narrow the query. It then sets only farm groups and ids, so
    /// farms, years, map objects, islets and kinds are never filtered here.
    /// </summary>
    public static void SetFilter(Common.Map.SIE.SIEQueryBuilder qb, SyncFilter filter)
    {
        qb.FarmIds = null;
        qb.FarmGroupIds = null;
        qb.HarvestYearIds = null;
        qb.Ids = null;
        qb.MapObjectIds = null;
        qb.IsletIds = null;
        qb.SIEKindIds = null;
        qb.IAEKindIds = null;

        if (filter.HaveFarmGroups)
        {
            qb.FarmGroupIds = filter.FarmGroupIds;
        }
        else
        {
            // With no farm groups the builder gets an empty list rather than null, which is a
            // different state from the null set above.
            qb.FarmGroupIds = new List<Guid>();
        }
        // When the filter has no ids to load, Ids stays null from the reset above.
        if (filter.HaveIdsToLoad)
        {
            qb.Ids = filter.IdsToLoad;
        }
    }

    /// <summary>
    /// Filtered load that is not part of sync. It adds two map object columns, which supply
    /// ObjectBusinessKindId and the drawn surface, so it returns more data than the sync load.
    /// </summary>
    public SIECollection LoadNoSync(SIEFilter filter)
    {
        var qb = new SIEQueryBuilder();
        qb.Fields.Set("PV.Sie.Id",
            "PV.Sie.Name",
            "PV.Sie.Comment",
            "PV.Sie.MapObjectId",
            "PV.Sie.FarmId",
            "PV.Sie.HarvestYearId",
            "PV.Sie.IsletId",
            "PV.Sie.SIEKindId",
            "PV.Sie.IAEKindId",
            "PV.Sie.Surface",
            "PV.Sie.Length",
            "PV.Sie.OnSTA",
            "PV.MapObject.ObjectBusinessKindId",
            "PV.MapObject.MapSurface");

       // Uses the general SieFilterHelper, not the sync SetFilter of this class.
       SieFilterHelper.SetFilter(qb, filter);

        qb.Build();

        SIECollection sies = new SIECollection();

        using (var ctx = new DataAccessSession<SqlDataExceptionHandlerSie>(Connect, Br))
        {
            // The surface unit is fetched before the query runs. If it adds violations to Br, an
            // empty collection is returned and the session is not completed.
            var unitBr = UnitHelperService.GetUnit(PlotKindSurfaceUnitType.Surface, ctx.Connection);
            var helper = unitBr.Value;
            this.Br.Merge(unitBr);
            if (Br.HasViolations())
            {
                return sies;
            }
            using (var cmd = ctx.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var sie = new Common.Map.SIE.SIE();
                        sie.Id = reader.GetValue<Guid>("Id");
                        sie.Name = reader.GetValue<string>("Name");
                        sie.Comment = reader.GetValue<string>("Comment");

                        sie.MapObjectId = reader.GetValue<Guid>("MapObjectId");
                        sie.FarmId = reader.GetValue<Guid>("FarmId");
                        sie.HarvestYearId = reader.GetValue<Guid>("HarvestYearId");
                        sie.ObjectBusinessKindId = reader.GetValue<Guid>("ObjectBusinessKindId");
                        sie.SIEKindId = reader.GetValue<int>("SIEKindId");
                        sie.IAEKindId = reader.GetNullableValue<int>("IAEKindId");

                        sie.IsletId = reader.GetNullableValue<Guid>("IsletId");
                        // Surface is stored in the reference unit and converted to the fetched
                        // unit. PlanSurface comes from the map object's MapSurface, which is read
                        // as double and cast to decimal before the same conversion.
                        sie.InputSurface = UnitHelper.ConvertFromReferenceUnit(helper, reader.GetValue<decimal>("Surface")).Value;
                        sie.PlanSurface = UnitHelper.ConvertFromReferenceUnit(helper, (decimal)reader.GetValue<double>("MapSurface")).Value;
                        sie.InputLength = reader.GetValue<decimal>("Length");
                        // OnSTA is stored as a small integer: 1 reads as true and any other value
                        // reads as false.
                        sie.OnSTA = reader.GetValue<short>("OnSTA") == 1;

                        sies.Add(sie);
                    }
                }
                if (this.Br.IsSuccess)
                {
                    ctx.Complete();
                }
            }
        }
        return sies;
    }

    /// <summary>
    /// Sync load of SIE rows, built with the sync SetFilter and narrowed by the sync threshold. Its
    /// field list has no map object columns, so ObjectBusinessKindId is set to Guid.Empty and
    /// PlanSurface is left unset.
    /// </summary>
    public SIECollection GetAddedOrUpdatedSync(SyncFilter filter)
    {
        var qb = new SIEQueryBuilder();
        qb.KeywordsPrefix = "@";

        qb.Fields.Set("PV.Sie.Id",
            "PV.Sie.Name",
            "PV.Sie.Comment",
            "PV.Sie.MapObjectId",
            "PV.Sie.FarmId",
            "PV.Sie.HarvestYearId",
            "PV.Sie.IsletId",
            "PV.Sie.SIEKindId",
            "PV.Sie.IAEKindId",
            "PV.Sie.Surface",
            "PV.Sie.Length",
            "PV.Sie.OnSTA");

        SetFilter(qb, filter);
        qb.Build();

        SIECollection sies = new SIECollection();

        using (var ctx = new DataAccessSession<SqlDataExceptionHandlerSie>(Connect, Br))
        {
            // The threshold is read on the session's connection and reports its problems into the
            // same Br. It must be known before CompleteQuery and SaveLastEntityId use it.
            var thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.Sync, ctx.Connection as Lanlavik.Progiciel.Data.Connect, this.Br);
            var unitBr = UnitHelperService.GetUnit(PlotKindSurfaceUnitType.Surface, ctx.Connection);
            var helper = unitBr.Value;
            this.Br.Merge(unitBr);
            if (Br.HasViolations())
            {
                return sies;
            }

            using (var cmd = ctx.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);
               
                // Runs after CopyParams, giving the command the table, its key column and the
                // threshold to complete the sync query with.
                cmd.CompleteQuery("PV.Sie", "Id", thresholdValue, null);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var sie = new Common.Map.SIE.SIE();
                        sie.Id = reader.GetValue<Guid>("Id");
                        sie.Name = reader.GetValue<string>("Name");
                        sie.Comment = reader.GetValue<string>("Comment");

                        sie.MapObjectId = reader.GetValue<Guid>("MapObjectId");
                        sie.FarmId = reader.GetValue<Guid>("FarmId");
                        sie.HarvestYearId = reader.GetValue<Guid>("HarvestYearId");

                        sie.SIEKindId = reader.GetValue<int>("SIEKindId");
                        sie.IAEKindId = reader.GetNullableValue<int>("IAEKindId");

                        sie.IsletId = reader.GetNullableValue<Guid>("IsletId");
                        sie.InputSurface = UnitHelper.ConvertFromReferenceUnit(helper, reader.GetValue<decimal>("Surface")).Value;
                        sie.InputLength = reader.GetValue<decimal>("Length");

                        // Set explicitly, because this query does not select ObjectBusinessKindId.
                        sie.ObjectBusinessKindId = Guid.Empty; 
                        sie.OnSTA = reader.GetValue<short>("OnSTA") == 1;

                        sies.Add(sie);
                    }

                    // save the last id queried to the database
                    ((List<Lanlavik.PV.Common.Map.SIE.SIE>)sies).SaveLastEntityId(item => item.Id, thresholdValue);
                }

                // The session completes only if neither the threshold, the unit nor the save of
                // the last id left Br unsuccessful.
                if (this.Br.IsSuccess)
                {
                    ctx.Complete();
                }
            }
        }
        return sies;
    }

    /// <summary>
    /// Returns only ids, using the same sync filter and threshold handling as
    /// GetAddedOrUpdatedSync. No unit lookup is done because no surface is read.
    /// </summary>
    public List<Guid> GetDeletedSync(SyncFilter filter)
    {
        var qb = new SIEQueryBuilder();
        qb.KeywordsPrefix = "@";

        qb.Fields.Set("PV.Sie.Id");

        SetFilter(qb, filter);

        qb.Build();

        var ids = new List<Guid>();

        using (var ctx = new DataAccessSession<SqlDataExceptionHandlerSie>(Connect, Br))
        {
            using (var cmd = ctx.CreateSqlCommand(qb.Query))
            {
                // Here the threshold is read after the command is created, but still before
                // CompleteQuery and the final save need it.
                var thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.Sync, ctx.Connection as Lanlavik.Progiciel.Data.Connect, this.Br);
                qb.CopyParams(cmd.Parameters);

                cmd.CompleteQuery("PV.Sie", "Id", thresholdValue, null);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetValue<Guid>("Id"));
                    }
                }

                // save the last id queried to the database
                ids.SaveLastEntityId(thresholdValue);

                if (this.Br.IsSuccess)
                {
                    ctx.Complete();
                }
            }
        }
        return ids;
    }

    /// <summary>
    /// Inserts each SIE as its own row under the current domain. A null list does nothing. An empty
    /// list still opens the session, fetches the unit and completes the session.
    /// </summary>
    public void Add(IEnumerable<Common.Map.SIE.SIE> sieList)
    {
        if (sieList == null)
        {
            return;
        }
        using (var ctx = new DataAccessSession<SqlDataExceptionHandlerSie>(Connect, Br))
        {
            // The unit is needed to convert InputSurface back to the reference unit. On any
            // violation in Br, nothing is inserted.
            var unitBr = UnitHelperService.GetUnit(PlotKindSurfaceUnitType.Surface, ctx.Connection);
            this.Br.Merge(unitBr);
            if (Br.HasViolations())
            {
                return;
            }
            var unit = unitBr.Value;
            string query = @"   INSERT INTO PV.SIE (Id, 
                                                        DomainId, 
                                                        Name, 
                                                        Comment, 
                                                        MapObjectId, 
                                                        FarmId, 
                                                        HarvestYearId, 
                                                        IsletId, 
                                                        SIEKindId,
                                                        IAEKindId,
                                                        Surface, 
                                                        Length,
                                                        OnSTA)
                                    VALUES (@Id, 
                                            @DomainId, 
                                            @Name, 
                                            @Comment, 
                                            @MapObjectId, 
                                            @FarmId, 
                                            @HarvestYearId, 
                                            @IsletId, 
                                            @SIEKindId, 
                                            @IAEKindId, 
                                            @Surface, 
                                            @Length,
                                            @OnSTA)
";
            // The domain id is read once, and every inserted row is stamped with it.
            int domainId = SqlQueryService.GetCurrentDomainId();

            foreach (var sie in sieList)
            {
                // A fresh command is created per row, and ClearParams makes sure only the current
                // row's values are bound.
                using (var cmd = ctx.CreateSqlCommand(query))
                {
                    cmd.ClearParams();
                    cmd.SetParam("@Id", sie.Id);
                    cmd.SetParam("@DomainId", domainId);
                    cmd.SetParam("@Name", sie.Name);
                    cmd.SetParam("@Comment", sie.Comment);
                    cmd.SetParam("@MapObjectId", sie.MapObjectId);
                    cmd.SetParam("@FarmId", sie.FarmId);
                    cmd.SetParam("@HarvestYearId", sie.HarvestYearId);
                    cmd.SetParam("@IsletId", sie.IsletId);
                    cmd.SetParam("@SIEKindId", sie.SIEKindId);
                    cmd.SetParam("@IAEKindId", sie.IAEKindId);
                    // This mirrors the conversion on load: the value a user enters in the fetched
                    // unit is stored in the reference unit.
                    cmd.SetParam("@Surface", UnitHelper.ConvertToReferenceUnit(unit, sie.InputSurface));
                    cmd.SetParam("@Length", sie.InputLength);
                    cmd.SetParam("@OnSTA", sie.OnSTA ? 1 : 0);

                    // Attaches the sync context for this class's concept to each insert before it
                    // runs.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    cmd.ExecuteNonQuery();
                }
            }

            if (this.Br.IsSuccess)
            {
                ctx.Complete();
            }
        }
    }

    /// <summary>
    /// Inserts map objects first, then the SIE rows that refer to them through MapObjectId. All map
    /// objects are placed on the sheet of the first item's MapObject, which must not be null. If
    /// the map object step leaves violations in Br, the following Add returns right after its unit
    /// lookup, because it checks HasViolations on the same Br.
    /// </summary>
    public void Add(IList<SIEMapObject> sieList)
    {
        if (sieList == null || sieList.Count == 0)
        {
            return;
        }

        MapObjectDalService mapObjectDal = new MapObjectDalService();
        mapObjectDal.AddMapObjects(sieList[0].MapObject.SheetId, sieList.Select(item => item.MapObject).ToList(), this.Connect, this.Br, MapObjectTables.Base);

        this.Add(sieList.Select(item => item.Sie));
    }

    /// <summary>
    /// Updates each SIE by Id inside the current domain. A row from another domain, or an Id with
    /// no row, changes nothing and raises no error.
    /// </summary>
    public void Update(IEnumerable<Common.Map.SIE.SIE> sieList)
    {
        if (sieList == null)
        {
            return;
        }
        using (var ctx = new DataAccessSession<SqlDataExceptionHandlerSie>(Connect, Br))
        {
            var unitBr = UnitHelperService.GetUnit(PlotKindSurfaceUnitType.Surface, ctx.Connection);
            this.Br.Merge(unitBr);
            if (Br.HasViolations())
            {
                return;
            }
            var unit = unitBr.Value;
            string query = @"   UPDATE PV.SIE
                                    SET Name = @Name, 
                                        Comment = @Comment, 
                                        MapObjectId = @MapObjectId, 
                                        FarmId = @FarmId, 
                                        HarvestYearId = @HarvestYearId,
                                        IsletId= @IsletId, 
                                        SIEKindId=@SIEKindId, 
                                        IAEKindId=@IAEKindId, 
                                        Surface=@Surface, 
                                        Length=@Length,
                                        OnSTA=@OnSTA
                                    WHERE Id = @Id 
                                    AND DomainId = @DomainId ";

            int domainId = SqlQueryService.GetCurrentDomainId();

            foreach (var sie in sieList)
            {
                using (var cmd = ctx.CreateSqlCommand(query))
                {
                    cmd.ClearParams();
                    cmd.SetParam("@Id", sie.Id);
                    cmd.SetParam("@DomainId", domainId);
                    cmd.SetParam("@Name", sie.Name);
                    cmd.SetParam("@Comment", sie.Comment);
                    cmd.SetParam("@MapObjectId", sie.MapObjectId);
                    cmd.SetParam("@FarmId", sie.FarmId);
                    cmd.SetParam("@HarvestYearId", sie.HarvestYearId);
                    // An empty IsletId is written as null, so Guid.Empty clears the islet link.
                    // Add binds IsletId as it is.
                    cmd.SetParam("@IsletId", sie.IsletId.IsNullOrEmpty() ? null : sie.IsletId);
                    cmd.SetParam("@SIEKindId", sie.SIEKindId);
                    cmd.SetParam("@IAEKindId", sie.IAEKindId);
                    cmd.SetParam("@Surface", UnitHelper.ConvertToReferenceUnit(unit, sie.InputSurface));
                    cmd.SetParam("@Length", sie.InputLength);
                    cmd.SetParam("@OnSTA", sie.OnSTA ? 1 : 0);

                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    cmd.ExecuteNonQuery();
                }
            }

            if (this.Br.IsSuccess)
            {
                ctx.Complete();
            }
        }
    }

    /// <summary>
    /// Updates map objects and SIEs within one session. Items whose MapObject or Sie is null are
    /// skipped in the matching step, and all map objects use the sheet of the first non-null one.
    /// </summary>
    public void Update(IList<SIEMapObject> sieList)
    {
        if (sieList == null || sieList.Count == 0)
        {
            return;
        }

        using (var ctx = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
        {
            var mapObjectList = sieList.Select(item => item.MapObject).Where(item => item != null).ToList();

            if (mapObjectList.Any())
            {
                MapObjectDalService mapObjectDal = new MapObjectDalService();
                // The session's connection is passed so the map object update runs on the same
                // connection as the SIE update that follows.
                mapObjectDal.UpdateMapObjects(mapObjectList.ToList(), mapObjectList[0].SheetId, false, ctx.Connection, this.Br, MapObjectTables.Base);
            }

            // A nested service is created on the session's connection and shares this Br, so its
            // violations decide whether this outer session completes.
            SIEDalService sieDal = new SIEDalService { Connect = ctx.Connection, Br = this.Br };
            sieDal.Update(sieList.Select(item => item.Sie).Where(item => item != null));

            if (this.Br.IsSuccess)
            {
                ctx.Complete();
            }
        }
    }

    /// <summary>
    /// Returns the ids matched by an SIEFilter, without reading any other column.
    /// </summary>
    public List<Guid> GetIds(SIEFilter filter)
    {
        var qb = new SIEQueryBuilder();

        qb.Fields.Set("PV.Sie.Id");

        SieFilterHelper.SetFilter(qb, filter);

        qb.Build();

        var ids = new List<Guid>();

        using (var ctx = new DataAccessSession<SqlDataExceptionHandlerSie>(Connect, Br))
        {
            using (var cmd = ctx.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetValue<Guid>("Id"));
                    }
                }
                if (this.Br.IsSuccess)
                {
                    ctx.Complete();
                }
            }
        }
        return ids;
    }

    /// <summary>
    /// Returns the map object id of each SIE found, in the order the query yields them. Ids with no
    /// row add nothing, so the result can be shorter than the input. sieIds must not be null,
    /// because its Count sets the capacity.
    /// </summary>
    public List<Guid> GetMapObjectIds(IList<Guid> sieIds)
    {
        var qb = new SIEQueryBuilder();

        qb.Fields.Set("PV.Sie.MapObjectId");
        qb.Ids = sieIds;

        qb.Build();
        var mapObjectIds = new List<Guid>(sieIds.Count);
        using (var ctx = new DataAccessSession<SqlDataExceptionHandlerSie>(Connect, Br))
        {
            using (var cmd = ctx.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        mapObjectIds.Add(reader.GetValue<Guid>("MapObjectId"));
                    }
                }

                if (this.Br.IsSuccess)
                {
                    ctx.Complete();
                }
            }
        }
        return mapObjectIds;
    }

    public void Delete(IList<Guid> ids)
    {
        if (ids == null || ids.Count == 0)
        {
            return;
        }

        // When a sync context is current, its concept is used for both the SIE delete and the map
        // object delete. Otherwise this class's concept is used.
        var syncConcept = SyncSqlQueryService.CurrentSyncContext != null ? SyncSqlQueryService.CurrentSyncContext.SyncConcept : SyncConcept;

        using (var ctx = new DataAccessSession<SqlDataExceptionHandlerSie>(Connect, Br))
        {
            // The map object ids must be read before the SIE rows are deleted, because the deleted
            // rows are what link them.
            List<Guid> mapObjectIds = this.GetMapObjectIds(ids);

            string query = @"
DELETE FROM PV.SIE
WHERE Id IN (SELECT Id FROM @Ids) AND DomainId = @DomainId";

            using (var cmd = ctx.CreateSqlCommand(query))
            {
                int domainId = SqlQueryService.GetCurrentDomainId();
                // The ids are bound as a table parameter, so a single statement deletes the whole
                // list.
                cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", ids));
                cmd.SetParam("@DomainId", domainId);
                SyncSqlQueryService.UseContextInQuery(syncConcept, cmd);
                cmd.ExecuteNonQuery();
            }

            // Map objects are removed after the SIEs that referenced them, which is the reverse of
            // the order used by Add.
            MapObjectDalService mapObjectDal = new MapObjectDalService(syncConcept);
            mapObjectDal.DeleteMapObjects(mapObjectIds, ctx.Connection, this.Br, MapObjectTables.Base);

            if (this.Br.IsSuccess)
            {
                ctx.Complete();
            }
        }
    }

    /// <summary>
    /// Explicit Ids in the filter take precedence. Only when they are null or empty are the ids
    /// looked up through the filter. If no ids are found, the inner Delete returns at once and the
    /// session still completes.
    /// </summary>
    public void Delete(SIEFilter filter)
    {
        using (var ctx = new DataAccessSession<SqlDataExceptionHandlerSie>(Connect, Br))
        {
            var siedal = new SIEDalService { Connect = ctx.Connection, Br = this.Br };
            List<Guid> ids;
            if (filter.Ids != null && filter.Ids.Count > 0)
            {
                ids = filter.Ids.ToList();
            }
            else
            {
                ids = siedal.GetIds(filter);
            }
            siedal.Delete(ids);
            if (this.Br.IsSuccess)
            {
                ctx.Complete();
            }
        }
    }

    /// <summary>
    /// Detaches SIEs from the given islets by setting IsletId to null in the current domain,
    /// without deleting any SIE. Unlike Add, Update and Delete, it attaches no sync context.
    /// </summary>
    public void DeleteSIEIslet(List<Guid> isletIds)
    {
        ParameterHelper.CheckNullParameter(isletIds, nameof(isletIds));

        using (var ctx = new DataAccessSession<SqlDataExceptionHandler<Common.Map.SIE.SIE>>(Connect, Br))
        {
            var query = @"
UPDATE PV.SIE
SET PV.SIE.IsletId = NULL
WHERE PV.SIE.IsletId IN (SELECT Id FROM @IsletIds) AND DomainId = @DomainId;";

            using (DataAccessCommand cmd = ctx.CreateSqlCommand(query))
            {
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IsletIds", isletIds));
                cmd.ExecuteNonQuery();
            }
            if (this.Br.IsSuccess)
                ctx.Complete();
        }
    }

    public void UpdateSIEFarm(Guid isletId, Guid farmId)
    {
        ParameterHelper.CheckNullParameter(isletId, nameof(isletId));
        ParameterHelper.CheckNullParameter(farmId, nameof(farmId));
        using (var ctx = new DataAccessSession<SqlDataExceptionHandler<Common.Map.SIE.SIE>>(Connect, Br))
        {
            var query = @"
UPDATE PV.SIE 
SET PV.SIE.FarmId = @FarmId
WHERE PV.SIE.IsletId  = @IsletId AND PV.SIE.FarmId <> @FarmId AND DomainId = @DomainId;";

            using (DataAccessCommand cmd = ctx.CreateSqlCommand(query))
            {
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.SetParam("@IsletId", isletId);
                cmd.SetParam("@FarmId", farmId);
                cmd.ExecuteNonQuery();
            }
            if (this.Br.IsSuccess)
                ctx.Complete();
        }
    }


    #region SIEKind and IAEKind

    /// <summary>
    /// SIE kinds are read from the system table under the Lanlavik domain id, while the business
    /// kind rows are joined under the current domain id. Each kind appears once per child business
    /// kind whose parent is linked to it. Kinds with no unit or no business kind link are dropped
    /// by the inner joins.
    /// </summary>
    public List<LookupSIEKind> LoadSIEKinds(LookupSIEKindFilter filter)
    {
        var lookups = new List<LookupSIEKind>();

        var query = FormattableString.Invariant($@"   
SELECT
    PV_System.SIEKind.Id,
    {SqlQueryService.GetResourceString("ShortNameResourceId", "ShortName")},
    {SqlQueryService.GetResourceString("NameResourceId", "Name")},
    PV.SIEKind_Unit.UnitId,
    PV_System.SIEKind.ObjectKindId,
    PV_System.SIEKind.SIEKindSheetId,
    PV_System.SIEKind.Coefficient, 
    PV_System.SIEKind.DefaultIAEKindId,
    PV.ObjectBusinessKind.Id as ObjectBusinessKindId
FROM PV_System.SIEKind
    INNER JOIN PV.SIEKind_Unit ON (PV.SIEKind_Unit.SIEKindId = PV_System.SIEKind.Id AND PV.SIEKind_Unit.DomainId = PV_System.SIEKind.DomainId)
    INNER JOIN PV.SIEKind_ObjectBusinessKind ON (PV.SIEKind_ObjectBusinessKind.SIEKindId = PV_System.SIEKind.Id AND PV.SIEKind_ObjectBusinessKind.DomainId = PV_System.SIEKind.DomainId)
        INNER JOIN PV.ObjectBusinessKind ON (PV.ObjectBusinessKind.ParentObjectBusinessKindId = PV.SIEKind_ObjectBusinessKind.ObjectBusinessKindId AND PV.ObjectBusinessKind.DomainId = @DomainId)
WHERE
    PV_System.SIEKind.DomainId = @LanlavikDomainId");

        // The sheet is written into the SQL as a plain integer from the enum. Invariant formatting
        // keeps that number free of culture formatting.
        if (filter.SIEKindSheet != SIEKindSheet.Undefined)
        {
            query += FormattableString.Invariant($@"
    AND PV_System.SIEKind.SIEKindSheetId = {(int)filter.SIEKindSheet}");
        }

        // Any non-null list adds this condition. An empty list therefore returns no rows, while
        // null applies no restriction.
        if (filter.IdsToLoad != null)
        {
            query += @"
    AND PV_System.SIEKind.Id IN (SELECT Id FROM @Ids) ";
        }

        query += @"
ORDER BY ShortName";

        using (var ctx = new DataAccessSession<SqlDataExceptionHandlerPlot>(Connect, Br))
        {
            using (var cmd = ctx.CreateSqlCommand(query))
            {
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                if (filter.IdsToLoad != null)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad));
                }

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var lookup = new LookupSIEKind
                        {
                            Id = reader.GetValue<int>("Id"),
                            Name = reader.GetStringValue("Name"),
                            ShortName = reader.GetStringValue("ShortName"),
                            ObjectKind = (ObjectKind)reader.GetValue<int>("ObjectKindId"),
                            UnitId = reader.GetValue<Guid>("UnitId"),
                            Coefficient = reader.GetValue<decimal>("Coefficient"),
                            SIEKindSheet = (SIEKindSheet)reader.GetValue<int>("SIEKindSheetId"),
                            ObjectBusinessKindId = reader.GetValue<Guid>("ObjectBusinessKindId"),
                            DefaultIAEKindId = reader.GetNullableValue<int>("DefaultIAEKindId")
                        };

                        lookups.Add(lookup);
                    }
                }
                if (this.Br.IsSuccess)
                {
                    ctx.Complete();
                }
            }
        }
        return lookups;
    }

    public List<LookupIAEKind> LoadIAEKinds(LookupIAEKindFilter filter)
    {
        var lookups = new List<LookupIAEKind>();

        // The @DomainId placeholder is filled by CreateLanlavikDomainIdParameter below, so IAE
        // kinds are read under that domain id.
        var query = FormattableString.Invariant($@"
SELECT 
    I.Id,
    {SqlQueryService.GetResourceString("NameResourceId", "Name")},
    IU.UnitId,
    I.ObjectKindId,
    I.SIEKindSheetId,
    I.Coefficient,
    I.EndingYearId
FROM PV_System.IAEKind I
    INNER JOIN PV.IAEKind_Unit IU ON (IU.IAEKindId = I.Id AND IU.DomainId = I.DomainId)
WHERE I.DomainId = @DomainId");

        if (filter.SIEKindSheet != SIEKindSheet.Undefined)
        {
            query += @"
    AND I.SIEKindSheetId = @SIEKindSheetId";
        }

        if (filter.ObjectKind != ObjectKind.Undefined)
        {
            query += @"
    AND I.ObjectKindId = @ObjectKindId";
        }

        // A positive SIEKindId limits the result to the DefaultIAEKindId of that SIE kind.
        if (filter.SIEKindId > 0)
        {
            query += @"
    AND I.Id IN (SELECT DefaultIAEKindId FROM PV_System.SIEKind WHERE Id = @SIEKindId)";
        }


        if (filter.IdsToLoad != null)
        {
            query += @"
    AND I.Id IN (SELECT Id FROM @IdsToLoad) ";
        }

        // The two flags combine as follows. ShowVisible false keeps only ended kinds, where
        // EndingYearId is set, and ShowHidden false keeps only open ones. With both true there is
        // no restriction, and with both false the two conditions contradict and no rows return.
        if (!filter.ShowVisible)
        {
            query += @"
    AND I.EndingYearId IS NOT NULL";
        }

        if (!filter.ShowHidden)
        {
            query += @"
    AND I.EndingYearId IS NULL";
        }

        query += @"
ORDER BY Name";

        using (var ctx = new DataAccessSession<SqlDataExceptionHandlerPlot>(Connect, Br))
        {
            using (var cmd = ctx.CreateSqlCommand(query))
            {
                // Each parameter below is added under the same condition that added its
                // placeholder to the query, so the placeholders and the bound values stay in step.
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                if (filter.SIEKindSheet != SIEKindSheet.Undefined)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SIEKindSheetId", (int)filter.SIEKindSheet));
                }

                if (filter.ObjectKind != ObjectKind.Undefined)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ObjectKindId", (int)filter.ObjectKind));
                }

                if (filter.SIEKindId > 0)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SIEKindId", filter.SIEKindId));
                }

                if (filter.IdsToLoad != null)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@IdsToLoad", filter.IdsToLoad));
                }

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A kind counts as visible exactly when it has no EndingYearId. This
                        // matches the meaning the ShowVisible and ShowHidden filters use above.
                        var lookup = new LookupIAEKind
                        {
                            Id = reader.GetValue<int>("Id"),
                            Name = reader.GetStringValue("Name"),
                            UnitId = reader.GetValue<Guid>("UnitId"),
                            ObjectKind = (ObjectKind)reader.GetValue<int>("ObjectKindId"),
                            SIEKindSheet = (SIEKindSheet)reader.GetValue<int>("SIEKindSheetId"),
                            Coefficient = reader.GetValue<decimal>("Coefficient"),
                            IsVisible = !reader.GetNullableValue<int>("EndingYearId").HasValue
                        };

                        lookups.Add(lookup);
                    }
                }
                if (this.Br.IsSuccess)
                {
                    ctx.Complete();
                }
            }
        }
        return lookups;
    }

    #endregion
}
