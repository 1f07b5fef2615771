/*
 * Loads planted grape map objects for the map and for synchronisation. Load casts the request
 * filter to PlantedGrapeFilter, adds the sheet and a geometry-only condition, and builds the full
 * query into a LoadingRequestParams. It then rebuilds the same builder for the ids alone, which
 * drive the label and aspect lookups before ExecuteLoadMapObjectsCommand. SyncLoad builds a
 * separate query from the sync filter.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Parcels.Plot;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Loading
{
    class PlantedGrapeMapObjectsDalLoader : MapObjectsDalLoader
    {
        public override void Load()
        {
            Result = new ResponseDataMap();
            Result.Br = new Lanlavik.Data.BusinessResult();
            Result.Stream = new System.IO.MemoryStream();

            LoadingRequestParams loading = new LoadingRequestParams();

            PlantedGrapeQueryBuilder qb = new PlantedGrapeQueryBuilder();
            // The cast throws if Parameters.Filter is not a PlantedGrapeFilter.
            PlantedGrapeFilter filter = (PlantedGrapeFilter)Parameters.Filter;
            PlantedGrapeFilterHelper.SetFilter(qb, filter);
            qb.SheetId = Parameters.SheetId;
            // Both builds below keep the sheet and OnlyWithGeometry settings, so the ids and the
            // full query select the same rows.
            qb.OnlyWithGeometry = true;

            qb.Fields.Set(new string[] {
                "PV.PlantedGrape.MapObjectId",
                "PV.MapObject.BellatroWKB",
                "PV.MapObject.MapSurface",
                "PV.MapObject.SheetId",
                "PV.MapObject.ObjectBusinessKindId",
                "PV_System.SpatialReferenceSystem.SrsId",
                "PV.MapObject.Xmin",
                "PV.MapObject.Xmax",
                "PV.MapObject.Ymin",
                "PV.MapObject.Ymax"
            });
            qb.Build();

            // Captured now, since the id-only Build below replaces qb.Query and qb.Params.
            loading.LoadMapObjectsQuery = qb.Query;
            loading.SqlParams = qb.Params;

            qb.Fields.Set(new string[] { "PV.PlantedGrape.MapObjectId" });
            qb.Build();

            List<Guid> mapObjectIds = LoadMapObjectIds(Conn, qb.Query, qb.Params);
            // Labels and aspects are looked up under the Plot table kind.
            Dictionary<Guid, LabelMapDescription> labels = LoadLabels(mapObjectIds, MapObjectTables.Plot);
            Dictionary<Guid, Guid> aspectnIds = LoadAspects(mapObjectIds, MapObjectTables.Plot);

            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), loading, labels, aspectnIds);
        }

        public override void SyncLoad()
        {
            PlantedGrapeQueryBuilder qb = new PlantedGrapeQueryBuilder();
            // The sync filter goes through PlantedGrapeDalService rather than the helper used by
            // Load, and no sheet or geometry option is set here.
            PlantedGrapeDalService.SetFilter(qb, Parameters.Filter.SyncFilter);
            // The '@' prefix is set only in SyncLoad; Load leaves the builder's prefix untouched.
            qb.KeywordsPrefix = "@";

            qb.Fields.Set(new string[] {
                "PV.PlantedGrape.MapObjectId",
                "PV.MapObject.BellatroWKB",
                "PV.MapObject.MapSurface",
                "PV.MapObject.SheetId",
                "PV.MapObject.ObjectBusinessKindId",
                "PV_System.SpatialReferenceSystem.SrsId",
                "PV.MapObject.Xmin",
                "PV.MapObject.Xmax",
                "PV.MapObject.Ymin",
                "PV.MapObject.Ymax"
            });
            qb.Build();

            ExecuteSyncLoadMapObjectsCommand(qb.Query, "PV.MapObject", null, qb.Params);
        }
    }
}
