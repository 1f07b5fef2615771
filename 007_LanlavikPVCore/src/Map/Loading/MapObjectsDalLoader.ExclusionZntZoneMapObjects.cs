/*
 * Loads exclusion Znt zone map objects for the map and for synchronisation. Load filters an
 * ExclusionZntZoneQueryBuilder, keeps the full geometry query in a LoadingRequestParams, and then
 * rebuilds the same builder for the ids alone. Those ids drive the label and aspect lookups before
 * ExecuteLoadMapObjectsCommand runs. SyncLoad builds a separate query from the sync filter with
 * '@' keywords.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Sync;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Loading
{
    class ExclusionZntZoneMapObjectsDalLoader : MapObjectsDalLoader
    {
        public override void Load()
        {
            Result = new ResponseDataMap();
            Result.Br = new Lanlavik.Data.BusinessResult();
            Result.Stream = new System.IO.MemoryStream();

            LoadingRequestParams loading = new LoadingRequestParams();

            ExclusionZntZoneQueryBuilder qb = new ExclusionZntZoneQueryBuilder();
            // The filter is set without a sheet id, so the request's SheetId plays no part in this
            // query.
            ExclusionZntZoneFilterHelper.SetFilter(qb, (ExclusionZntZoneFilter)Parameters.Filter);

            // These MapObject columns carry no PV prefix, and SheetId is not among them.
            qb.Fields.Set(new string[] {
                "PV.ExclusionZntZone.MapObjectId",
                "MapObject.BellatroWKB",
                "MapObject.ObjectBusinessKindId",
                "MapObject.MapSurface",
                "PV_System.SpatialReferenceSystem.SrsId",
                "MapObject.Xmin",
                "MapObject.Xmax",
                "MapObject.Ymin",
                "MapObject.Ymax"
            });
            qb.Build();

            loading.LoadMapObjectsQuery = qb.Query;
            loading.SqlParams = qb.Params;

            // Reusing the builder keeps the filter, so the ids match the rows of the stored full
            // query. qb.Query is overwritten here.
            qb.Fields.Set(new string[] { "PV.ExclusionZntZone.MapObjectId" });
            qb.Build();

            List<Guid> mapObjectIds = LoadMapObjectIds(Conn, qb.Query, qb.Params);
            // The lookups use the ExclusionZntZone table kind rather than Plot.
            Dictionary<Guid, LabelMapDescription> labels = LoadLabels(mapObjectIds, MapObjectTables.ExclusionZntZone);
            Dictionary<Guid, Guid> aspectnIds = LoadAspects(mapObjectIds, MapObjectTables.ExclusionZntZone);

            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), loading, labels, aspectnIds);
        }

        public override void SyncLoad()
        {
            ExclusionZntZoneQueryBuilder qb = new ExclusionZntZoneQueryBuilder();
            ExclusionZntZoneFilterHelper.SetFilter(qb, Parameters.Filter.SyncFilter);
            qb.KeywordsPrefix = "@";

            qb.Fields.Set(new string[] {
                "PV.ExclusionZntZone.MapObjectId",
                "MapObject.BellatroWKB",
                "MapObject.ObjectBusinessKindId",
                "MapObject.MapSurface",
                "PV_System.SpatialReferenceSystem.SrsId",
                "MapObject.Xmin",
                "MapObject.Xmax",
                "MapObject.Ymin",
                "MapObject.Ymax"
            });
            qb.Build();

            // The table name passed is the unprefixed 'MapObject' with null beside it, unlike
            // ExcludedZntArea, which passes 'PV.MapObject' and 'MapObject'.
            ExecuteSyncLoadMapObjectsCommand(qb.Query, "MapObject", null, qb.Params);
        }
    }
}
