/*
 * Loads cadastral plot map objects in one of two ways. Load builds a filtered query for the map
 * columns and stores it in LoadingRequestParams. It then rebuilds the same builder to select map
 * object ids only, uses those ids to load labels and aspects, and passes everything to
 * ExecuteLoadMapObjectsCommand. SyncLoad builds the same column list from the sync filter and
 * hands one query to ExecuteSyncLoadMapObjectsCommand against PV.MapObject.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using System.IO;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class CadastralPlotsMapObjectsDalLoader : MapObjectsDalLoader
    {
        public override void Load()
        {
            // Each Load starts from a new ResponseDataMap with an empty stream, so output from an
            // earlier call on this instance is not carried over.
            Result = new ResponseDataMap { Br = new BusinessResult(), Stream = new MemoryStream() };
            // The check receives true only when the filter's info level is ForSynchronization.
            SyncSqlQueryService.CheckSyncNullParameter(Parameters.Filter.FilterInfoLevels == Common.BusinessFilter.FilterInfoLevels.ForSynchronization);
            var requestParams = new LoadingRequestParams();
            var cadastralPlotQueryBuilder = new CadastralPlotQueryBuilder();
            // The explicit cast means any filter that is not a CadastralPlotFilter throws
            // InvalidCastException here, before any query is built.
            CadastralPlotFilterHelper.SetFilter(cadastralPlotQueryBuilder, (CadastralPlotFilter)Parameters.Filter, Parameters.SheetId);
            cadastralPlotQueryBuilder.GeometryFilter = Common.Map.GeometryFilter.On;
            // Ten columns in a fixed order: the map object id, the geometry, surface, sheet and
            // business kind, the SRS id, then the four bounding-box values.
            cadastralPlotQueryBuilder.Fields.Set("PV.CadastralPlot.MapObjectId",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            cadastralPlotQueryBuilder.Build();

            // The full query and its parameters are read out now, because the builder is reused
            // below with a single field and built again.
            requestParams.LoadMapObjectsQuery = cadastralPlotQueryBuilder.Query;
            requestParams.SqlParams = cadastralPlotQueryBuilder.Params;

            cadastralPlotQueryBuilder.Fields.Set("PV.CadastralPlot.MapObjectId");
            cadastralPlotQueryBuilder.Build();

            // This id list drives both lookups below, so labels and aspects are fetched only for
            // objects that match the filter.
            var mapObjectIds = LoadMapObjectIds(Conn, cadastralPlotQueryBuilder.Query, cadastralPlotQueryBuilder.Params);
            var labels = this.LoadLabels(mapObjectIds, Common.Map.MapObjectTables.CadastralPlot);
            var aspects = this.LoadAspects(mapObjectIds, Common.Map.MapObjectTables.CadastralPlot);

            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), requestParams, labels, aspects);
        }

        public override void SyncLoad()
        {
            var cadastralPlotQueryBuilder = new CadastralPlotQueryBuilder();
            CadastralPlotDalService.SetFilter(cadastralPlotQueryBuilder, Parameters.Filter.SyncFilter);
            // The "@" prefix matches the "@SELECT" form that the guidance loader writes by hand.
            cadastralPlotQueryBuilder.KeywordsPrefix = "@";
            cadastralPlotQueryBuilder.GeometryFilter = Common.Map.GeometryFilter.On;
            cadastralPlotQueryBuilder.Fields.Set("PV.CadastralPlot.MapObjectId",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            cadastralPlotQueryBuilder.Build();

            ExecuteSyncLoadMapObjectsCommand(cadastralPlotQueryBuilder.Query, "PV.MapObject", null, cadastralPlotQueryBuilder.Params);
        }
    }
}
