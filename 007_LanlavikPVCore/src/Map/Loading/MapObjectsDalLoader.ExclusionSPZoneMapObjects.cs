/*
 * Loads exclusion SP zone map objects for the map. Load builds a filtered
 * ExclusionSPZoneQueryBuilder twice: once for the full geometry query kept in a
 * LoadingRequestParams, and once for the ids that drive the label and aspect lookups. It then runs
 * ExecuteLoadMapObjectsCommand. A synchronisation goes through the same Load, so it gets the same
 * query and the same result.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Loading
{
    class ExclusionSPZoneMapObjectsDalLoader : MapObjectsDalLoader
    {
        // No sync query of its own: a synchronisation loads the zones as the map does.
        public override void SyncLoad() => Load();

        public override void Load()
        {
            // Result is set up with its business result and stream before any query runs, for the
            // command to write into.
            Result = new ResponseDataMap
            {
                Br = new Lanlavik.Data.BusinessResult(),
                Stream = new System.IO.MemoryStream()
            };

            var loading = new LoadingRequestParams();

            ExclusionSPZoneQueryBuilder qb = new ExclusionSPZoneQueryBuilder();
            ExclusionSPZoneFilterHelper.SetFilter(qb, (ExclusionSPZoneFilter)Parameters.Filter, Parameters.SheetId);

            qb.Fields.Set(new string[] {
                "PV.ExclusionSPZone.MapObjectId",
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

            // These are stored before the builder is switched to the id-only column list, since
            // the second Build replaces qb.Query.
            loading.LoadMapObjectsQuery = qb.Query;
            loading.SqlParams = qb.Params;

            qb.Fields.Set(new string[] { "PV.ExclusionSPZone.MapObjectId" });
            qb.Build();

            List<Guid> mapObjectIds = LoadMapObjectIds(Conn, qb.Query, qb.Params);
            Dictionary<Guid, LabelMapDescription> labels = LoadLabels(mapObjectIds, MapObjectTables.Plot);
            Dictionary<Guid, Guid> aspectnIds = LoadAspects(mapObjectIds, MapObjectTables.Plot);

            // The sync action passed here is default(SyncAction), not the value from
            // SyncSqlQueryService.GetSyncAction that the sibling loaders use.
            ExecuteLoadMapObjectsCommand(default(SyncAction), loading, labels, aspectnIds);
        }
    }
}
