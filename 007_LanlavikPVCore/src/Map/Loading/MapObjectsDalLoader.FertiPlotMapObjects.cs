/*
 * Loads fertilising plots as map objects for the map, and leaves synchronisation empty. Load
 * configures a FertiPlotQueryBuilder and builds the full geometry query into a
 * LoadingRequestParams. It then rebuilds the same builder for the plot map object ids that feed
 * the label and aspect lookups, and finally calls ExecuteLoadMapObjectsCommand.
 */
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Sync;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Loading
{
    class FertiPlotMapObjectsDalLoader : MapObjectsDalLoader
    {
        public override void Load()
        {
            Result = new ResponseDataMap();
            Result.Br = new Lanlavik.Data.BusinessResult();
            Result.Stream = new System.IO.MemoryStream();

            LoadingRequestParams loading = new LoadingRequestParams();

            FertiPlotQueryBuilder qb = new FertiPlotQueryBuilder();
            FertiPlotFilter filter = (FertiPlotFilter)Parameters.Filter;
            // SetFilterNoSync applies the filter, while the sheet and geometry conditions are set
            // on the builder directly rather than through the helper.
            FertiPlotFilterHelper.SetFilterNoSync(qb, filter);
            qb.SheetId = Parameters.SheetId;
            // OnlyWithGeometry stays set for both builds below, so the id list is restricted the
            // same way as the geometry query.
            qb.OnlyWithGeometry = true;

            qb.Fields.Set(new string[] {
                "PV.Plot.MapObjectId",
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

            loading.LoadMapObjectsQuery = qb.Query;
            loading.SqlParams = qb.Params;

            // The id column is PV.Plot.MapObjectId, the column that also leads the full query.
            qb.Fields.Set(new string[] { "PV.Plot.MapObjectId" });
            qb.Build();

            List<Guid> mapObjectIds = LoadMapObjectIds(Conn, qb.Query, qb.Params);
            Dictionary<Guid, LabelMapDescription> labels = LoadLabels(mapObjectIds, MapObjectTables.Plot);
            Dictionary<Guid, Guid> aspectnIds = LoadAspects(mapObjectIds, MapObjectTables.Plot);

            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), loading, labels, aspectnIds);
        }

        public override void SyncLoad()
        {
            // Pas d'object sync pour une FertiPlot.
        }
    }
}
