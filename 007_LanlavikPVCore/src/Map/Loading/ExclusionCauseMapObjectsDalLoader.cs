/*
 * Loads exclusion-cause map objects. Load builds a filtered query for the map columns and captures
 * its query, parameters and WHERE clause. It rebuilds the builder for ids only, loads labels and
 * aspects for those ids, and executes the combined request. SyncLoad builds a single query from
 * the sync filter and runs it against PV.MapObject.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Spreading;
using System.IO;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class ExclusionCauseMapObjectsDalLoader : MapObjectsDalLoader
    {
        public override void Load()
        {
            // Every Load replaces Result with a new response holding an empty stream.
            Result = new ResponseDataMap { Br = new BusinessResult(), Stream = new MemoryStream() };
            var requestParams = new LoadingRequestParams();
            var exclusionCauseQueryBuilder = new ExclusionCauseQueryBuilder();
            // The untyped filter is passed as is, with no cast and no sheet id. The NoSync variant
            // of the helper is used here.
            ExclusionCauseFilterHelper.SetFilterNoSync(exclusionCauseQueryBuilder, Parameters.Filter);
            // The column order is shared with the other loaders: map object id, geometry, surface,
            // sheet, business kind, SRS id, bounding box.
            exclusionCauseQueryBuilder.Fields.Set("PV.ExclusionCause.MapObjectId",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            exclusionCauseQueryBuilder.Build();

            requestParams.LoadMapObjectsQuery = exclusionCauseQueryBuilder.Query;
            requestParams.SqlParams = exclusionCauseQueryBuilder.Params;
            // Among these loaders, only this one also passes the WHERE clause. It is read here,
            // before the second Build changes the builder's output.
            requestParams.WhereRequest = exclusionCauseQueryBuilder.Where;

            // The same builder is narrowed to the id column, so the id query keeps the filter set
            // above.
            exclusionCauseQueryBuilder.Fields.Set("PV.ExclusionCause.MapObjectId");
            exclusionCauseQueryBuilder.Build();

            // The ids limit the label and aspect lookups to the matching exclusion causes.
            var mapObjectIds = LoadMapObjectIds(Conn, exclusionCauseQueryBuilder.Query, exclusionCauseQueryBuilder.Params);
            var labels = this.LoadLabels(mapObjectIds, Common.Map.MapObjectTables.ExclusionCause);
            var aspects = this.LoadAspects(mapObjectIds, Common.Map.MapObjectTables.ExclusionCause);

            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), requestParams, labels, aspects);
        }

        public override void SyncLoad()
        {
            var exclusionCauseQueryBuilder = new ExclusionCauseQueryBuilder();
            // Sync filtering comes from Parameters.Filter.SyncFilter through the DAL service, not
            // from the filter helper used in Load.
            ExclusionCauseDalService.SetFilter(exclusionCauseQueryBuilder, Parameters.Filter.SyncFilter);
            exclusionCauseQueryBuilder.KeywordsPrefix = "@";
            exclusionCauseQueryBuilder.Fields.Set("PV.ExclusionCause.MapObjectId",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            exclusionCauseQueryBuilder.Build();

            ExecuteSyncLoadMapObjectsCommand(exclusionCauseQueryBuilder.Query, "PV.MapObject", null, exclusionCauseQueryBuilder.Params);
        }
    }
}
