/*
 * Loads islet map objects. Load applies the typed islet filter with geometry filtering on and
 * captures the full map-column query. It rebuilds the builder for ids only, loads labels and
 * aspects for those ids, and executes the combined request. SyncLoad builds from the sync filter
 * and picks which islet kinds to include from the sheet's business kind, then executes one query
 * against PV.MapObject.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Parcels.Islet;
using System.IO;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class IsletMapObjectsDalLoader : MapObjectsDalLoader
    {
        public override void Load()
        {
            // Each Load starts from a new result with an empty stream.
            Result = new ResponseDataMap { Br = new BusinessResult(), Stream = new MemoryStream() };

            var requestParams = new LoadingRequestParams();

            var isletQueryBuilder = new IsletQueryBuilder();
            // The cast throws InvalidCastException if the filter is not an IsletFilter.
            var filter = (IsletFilter)Parameters.Filter;
            // No sheet id is passed here, unlike the cadastral, excluded-area and exclusion-zone
            // loaders.
            IsletFilterHelper.SetFilter(isletQueryBuilder, filter);
            // GeometryFilter stays On for both builds, so the id query uses the same geometry
            // restriction as the map query.
            isletQueryBuilder.GeometryFilter = Common.Map.GeometryFilter.On;
            isletQueryBuilder.Fields.Set("PV.Islet.MapObjectId",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            isletQueryBuilder.Build();

            // Captured now, because the builder is narrowed to the id column and built again
            // below.
            requestParams.LoadMapObjectsQuery = isletQueryBuilder.Query;
            requestParams.SqlParams = isletQueryBuilder.Params;

            isletQueryBuilder.Fields.Set("PV.Islet.MapObjectId");
            isletQueryBuilder.Build();

            // Labels and aspects are looked up in the Islet tables, only for these ids.
            var mapObjectIds = LoadMapObjectIds(Conn, isletQueryBuilder.Query, isletQueryBuilder.Params);
            var labels = this.LoadLabels(mapObjectIds, Common.Map.MapObjectTables.Islet);
            var aspects = this.LoadAspects(mapObjectIds, Common.Map.MapObjectTables.Islet);

            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), requestParams, labels, aspects);
        }

        public override void SyncLoad()
        {
            var isletQueryBuilder = new IsletQueryBuilder();
            IsletDalService.SetFilter(isletQueryBuilder, Parameters.Filter.SyncFilter);
            isletQueryBuilder.KeywordsPrefix = "@";
            isletQueryBuilder.GeometryFilter = Common.Map.GeometryFilter.On;
            // Only the sync path restricts islet kinds. Load leaves Kinds as it is, so the
            // free-land-use rule shapes the sync query alone.
            if (Parameters.SheetBusinessKindKind == Common.Map.SheetBusinessKindKind.FreeLandUse)
            {
                //En mode occupation libre, on ne charge que les îlots type "NULL"
                isletQueryBuilder.Kinds = PVIsletKinds.NoIsletCode;
            }
            else
            {
                //En mode occupation classique, on exclut les îlots type "NULL"
                isletQueryBuilder.Kinds = PVIsletKinds.AllIsletCodeKinds;
            }
            isletQueryBuilder.Fields.Set("PV.Islet.MapObjectId",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            isletQueryBuilder.Build();

            // A single query, with no labels or aspects.
            ExecuteSyncLoadMapObjectsCommand(isletQueryBuilder.Query, "PV.MapObject", null, isletQueryBuilder.Params);
        }
    }
}
