/*
 * Loads printing zone map objects for the map and for synchronisation. Load applies the
 * PrintingZoneFilter through PrintingZoneDalService, adds the request's sheet to the builder's
 * sheet list, and builds the full geometry query into a LoadingRequestParams. The same builder is
 * then rebuilt for the ids alone, which feed the label and aspect lookups before
 * ExecuteLoadMapObjectsCommand. SyncLoad builds its own query from the sync filter with '@'
 * keywords.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.PrintingZone;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Loading
{
    class PrintingZoneMapObjectsDalLoader : MapObjectsDalLoader
    {
        public override void Load()
        {
            Result = new ResponseDataMap();
            Result.Br = new Lanlavik.Data.BusinessResult();
            Result.Stream = new System.IO.MemoryStream();

            LoadingRequestParams loading = new LoadingRequestParams();

            PrintingZoneQueryBuilder qb = new PrintingZoneQueryBuilder();
            PrintingZoneDalService.SetFilter(qb, (PrintingZoneFilter)Parameters.Filter);
            // The request's sheet is added to whatever sheet list the filter set up; if the filter
            // gave [A] and the sheet is B, the list becomes [A, B]. With a null or empty sheet id
            // the list is left as the filter made it.
            if (!GuidHelper.IsNullOrEmpty(Parameters.SheetId))
            {
                // SheetIds may still be null after SetFilter, so the list is created before the
                // add.
                if (qb.SheetIds == null)
                    qb.SheetIds = new List<Guid>();

                qb.SheetIds.Add(Parameters.SheetId);
            }

            qb.Fields.Set(new string[] {
                "PV.PrintingZone.MapObjectId",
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

            // Read before the builder switches to the id-only column list, since the next Build
            // replaces qb.Query.
            loading.LoadMapObjectsQuery = qb.Query;
            loading.SqlParams = qb.Params;

            qb.Fields.Set(new string[] { "PV.PrintingZone.MapObjectId" });
            qb.Build();

            List<Guid> mapObjectIds = LoadMapObjectIds(Conn, qb.Query, qb.Params);
            // Labels and aspects are looked up under the Plot table kind.
            Dictionary<Guid, LabelMapDescription> labels = LoadLabels(mapObjectIds, MapObjectTables.Plot);
            Dictionary<Guid, Guid> aspectnIds = LoadAspects(mapObjectIds, MapObjectTables.Plot);

            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), loading, labels, aspectnIds);
        }
        public override void SyncLoad()
        {
            PrintingZoneQueryBuilder qb = new PrintingZoneQueryBuilder();
            // The same DalService sets the filter here, now with the sync filter, and no sheet is
            // added.
            PrintingZoneDalService.SetFilter(qb, Parameters.Filter.SyncFilter);
            qb.KeywordsPrefix = "@";

            qb.Fields.Set(new string[] {
                "PV.PrintingZone.MapObjectId",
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
