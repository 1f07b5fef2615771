/*
 * Loads excluded-area map objects. Load builds a filtered query for the map columns and keeps it
 * as the main request. It rebuilds the same builder for ids only, loads labels and aspects for
 * those ids, and executes the combined request. SyncLoad builds one query from the sync filter and
 * runs it against PV.MapObject with no labels or aspects.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Spreading;
using System.IO;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class ExcludedAreaMapObjectsDalLoader : MapObjectsDalLoader
    {
        public override void Load()
        {
            // A fresh result with an empty stream is created on every Load.
            Result = new ResponseDataMap { Br = new BusinessResult(), Stream = new MemoryStream() };
            var requestParams = new LoadingRequestParams();
            var excludedAreaQueryBuilder = new ExcludedAreaQueryBuilder();
            // The cast throws InvalidCastException for any filter type other than
            // ExcludedAreaFilter. The sheet id is handed to the filter helper, not set on the
            // builder.
            ExcludedAreaFilterHelper.SetFilter(excludedAreaQueryBuilder, (ExcludedAreaFilter)Parameters.Filter, Parameters.SheetId);
            // Unlike the cadastral and islet loaders, this builder's GeometryFilter is left at its
            // default.
            excludedAreaQueryBuilder.Fields.Set("PV.ExcludedArea.MapObjectId",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            excludedAreaQueryBuilder.Build();

            // Captured before the second Build, which replaces the builder's query with an id-only
            // one.
            requestParams.LoadMapObjectsQuery = excludedAreaQueryBuilder.Query;
            requestParams.SqlParams = excludedAreaQueryBuilder.Params;

            excludedAreaQueryBuilder.Fields.Set("PV.ExcludedArea.MapObjectId");
            excludedAreaQueryBuilder.Build();

            // Labels and aspects are keyed by these ids and looked up in the ExcludedArea tables.
            var mapObjectIds = LoadMapObjectIds(Conn, excludedAreaQueryBuilder.Query, excludedAreaQueryBuilder.Params);
            var labels = this.LoadLabels(mapObjectIds, Common.Map.MapObjectTables.ExcludedArea);
            var aspects = this.LoadAspects(mapObjectIds, Common.Map.MapObjectTables.ExcludedArea);

            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), requestParams, labels, aspects);
        }

        public override void SyncLoad()
        {
            var excludedAreaQueryBuilder = new ExcludedAreaQueryBuilder();
            // The sync path filters with Parameters.Filter.SyncFilter, not the typed filter used
            // by Load.
            ExcludedAreaDalService.SetFilter(excludedAreaQueryBuilder, Parameters.Filter.SyncFilter);
            excludedAreaQueryBuilder.KeywordsPrefix = "@";
            excludedAreaQueryBuilder.Fields.Set("PV.ExcludedArea.MapObjectId",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            excludedAreaQueryBuilder.Build();

            // Only one query is built here. The third argument is null, and no label or aspect
            // lookup takes place.
            ExecuteSyncLoadMapObjectsCommand(excludedAreaQueryBuilder.Query, "PV.MapObject", null, excludedAreaQueryBuilder.Params);
        }
    }
}
