/*
 * Loads plot map objects. Load filters a builder with the untyped filter, the current sheet and a
 * geometry requirement, and captures the full map-column query. It then rebuilds that builder for
 * ids without the sheet restriction and loads labels and aspects for those ids before executing.
 * SyncLoad builds from the sync filter through a map-object-specific DAL method and runs it
 * against PV.MapObject.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Parcels.Plot;
using System.IO;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class PlotMapObjectsDalLoader : MapObjectsDalLoader
    {
        public override void Load()
        {
            Result = new ResponseDataMap { Br = new BusinessResult(), Stream = new MemoryStream() };

            var requestParams = new LoadingRequestParams();

            var plotQueryBuilder = new PlotQueryBuilder();
            // The NoSync helper receives the filter uncast, so no filter type check happens here.
            PlotFilterHelper.SetFilterNoSync(plotQueryBuilder, Parameters.Filter);
            // The sheet is set directly on the builder, and only for the map query; it is cleared
            // before the id query.
            plotQueryBuilder.SheetId = Parameters.SheetId;
            // OnlyWithGeometry stays true for both builds, so plots without geometry get neither
            // map rows nor labels.
            plotQueryBuilder.OnlyWithGeometry = true;
            plotQueryBuilder.Fields.Set("PV.Plot.MapObjectId",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            plotQueryBuilder.Build();

            // Read before SheetId and Fields are changed and the builder is built again.
            requestParams.LoadMapObjectsQuery = plotQueryBuilder.Query;
            requestParams.SqlParams = plotQueryBuilder.Params;

            plotQueryBuilder.Fields.Set("PV.Plot.MapObjectId");
            // Clearing SheetId builds the id query without the sheet restriction the map query
            // carries. Labels and aspects may therefore be loaded for plots on other sheets that
            // match the filter.
            plotQueryBuilder.SheetId = null;
            plotQueryBuilder.Build();

            var mapObjectIds = LoadMapObjectIds(Conn, plotQueryBuilder.Query, plotQueryBuilder.Params);
            var labels = this.LoadLabels(mapObjectIds, Common.Map.MapObjectTables.Plot);
            var aspects = this.LoadAspects(mapObjectIds, Common.Map.MapObjectTables.Plot);

            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), requestParams, labels, aspects);
        }

        public override void SyncLoad()
        {
            var plotQueryBuilder = new PlotQueryBuilder();
            // The sync path uses SetFilterSyncMapObject, a plot-specific DAL method, with the sync
            // filter.
            PlotDalService.SetFilterSyncMapObject(plotQueryBuilder, Parameters.Filter.SyncFilter);
            plotQueryBuilder.KeywordsPrefix = "@";
            plotQueryBuilder.Fields.Set("PV.Plot.MapObjectId",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            plotQueryBuilder.Build();

            ExecuteSyncLoadMapObjectsCommand(plotQueryBuilder.Query, "PV.MapObject", null, plotQueryBuilder.Params);
        }
    }
}
