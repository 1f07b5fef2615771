/*
 * Loads exclusion-zone map objects. Load filters a query builder with the typed filter and sheet
 * id, and stores the full map-column query. It rebuilds the builder for ids only, fetches labels
 * and aspects for those ids, and executes the combined request. SyncLoad builds one query from the
 * sync filter and executes it against PV.MapObject.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Spreading;
using System.IO;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class ExclusionZoneMapObjectsDalLoader : MapObjectsDalLoader
    {
        public override void Load()
        {
            // Result is recreated on each call, starting with an empty stream.
            Result = new ResponseDataMap { Br = new BusinessResult(), Stream = new MemoryStream() };
            var requestParams = new LoadingRequestParams();
            var exclusionZoneQueryBuilder = new ExclusionZoneQueryBuilder();
            // The cast to ExclusionZoneFilter throws InvalidCastException for any other filter
            // type. The sheet id reaches the builder only through this helper.
            ExclusionZoneFilterHelper.SetFilter(exclusionZoneQueryBuilder, (ExclusionZoneFilter)Parameters.Filter, Parameters.SheetId);
            // GeometryFilter is not set on this builder, so its default applies.
            exclusionZoneQueryBuilder.Fields.Set("PV.ExclusionZone.MapObjectId",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            exclusionZoneQueryBuilder.Build();

            // Read before rebuilding, since the next Build replaces the builder's query with the
            // id-only version.
            requestParams.LoadMapObjectsQuery = exclusionZoneQueryBuilder.Query;
            requestParams.SqlParams = exclusionZoneQueryBuilder.Params;

            exclusionZoneQueryBuilder.Fields.Set("PV.ExclusionZone.MapObjectId");
            exclusionZoneQueryBuilder.Build();

            // This id query carries the same filter, so labels and aspects match the objects in
            // the main query.
            var mapObjectIds = LoadMapObjectIds(Conn, exclusionZoneQueryBuilder.Query, exclusionZoneQueryBuilder.Params);
            var labels = this.LoadLabels(mapObjectIds, Common.Map.MapObjectTables.ExclusionZone);
            var aspects = this.LoadAspects(mapObjectIds, Common.Map.MapObjectTables.ExclusionZone);

            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), requestParams, labels, aspects);
        }

        public override void SyncLoad()
        {
            var exclusionZoneQueryBuilder = new ExclusionZoneQueryBuilder();
            // Sync uses the sync filter through ExclusionZoneDalService.
            ExclusionZoneDalService.SetFilter(exclusionZoneQueryBuilder, Parameters.Filter.SyncFilter);
            exclusionZoneQueryBuilder.KeywordsPrefix = "@";
            exclusionZoneQueryBuilder.Fields.Set("PV.ExclusionZone.MapObjectId",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            exclusionZoneQueryBuilder.Build();

            // No labels or aspects are loaded on the sync path.
            ExecuteSyncLoadMapObjectsCommand(exclusionZoneQueryBuilder.Query, "PV.MapObject", null, exclusionZoneQueryBuilder.Params);
        }
    }
}
