/*
 * Loads excluded SP area map objects for drawing on the map and for synchronisation. Load runs one
 * ExcludedSPAreaQueryBuilder twice. The first build makes the full geometry query, which is kept
 * in a LoadingRequestParams. The second makes an id-only query whose ids feed the label and aspect
 * lookups, and all of these go to ExecuteLoadMapObjectsCommand together. SyncLoad builds a
 * separate query from the sync filter, with '@' as the keyword prefix, and hands it to
 * ExecuteSyncLoadMapObjectsCommand.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Spreading;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Loading
{
    class ExcludedSPAreaMapObjectsDalLoader : MapObjectsDalLoader
    {
        public override void Load()
        {
            // Result is recreated on each call, so every Load starts with a fresh stream and
            // business result for the command to fill.
            Result = new ResponseDataMap();
            Result.Br = new Lanlavik.Data.BusinessResult();
            Result.Stream = new System.IO.MemoryStream();

            LoadingRequestParams loading = new LoadingRequestParams();

            ExcludedSPAreaQueryBuilder qb = new ExcludedSPAreaQueryBuilder();
            // The sheet id goes to the filter helper, so both queries built from this builder
            // carry the same sheet restriction.
            ExcludedSPAreaFilterHelper.SetFilter(qb, (ExcludedSPAreaFilter)Parameters.Filter, Parameters.SheetId);

            qb.Fields.Set(new string[] {
                "PV.ExcludedSPArea.MapObjectId",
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

            // The full query and its parameters must be read before the builder is reconfigured,
            // because the next Fields.Set and Build replace qb.Query.
            loading.LoadMapObjectsQuery = qb.Query;
            loading.SqlParams = qb.Params;

            qb.Fields.Set(new string[] { "PV.ExcludedSPArea.MapObjectId" });
            qb.Build();

            // The id-only query keeps the filter of the full query, so these ids cover the same
            // rows. Labels and aspects are looked up by them under the Plot table kind.
            List<Guid> mapObjectIds = LoadMapObjectIds(Conn, qb.Query, qb.Params);
            Dictionary<Guid, LabelMapDescription> labels = LoadLabels(mapObjectIds, MapObjectTables.Plot);
            Dictionary<Guid, Guid> aspectnIds = LoadAspects(mapObjectIds, MapObjectTables.Plot);

            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), loading, labels, aspectnIds);
        }

        public override void SyncLoad()
        {
            ExcludedSPAreaQueryBuilder qb = new ExcludedSPAreaQueryBuilder();
            ExcludedSPAreaDalService.SetFilter(qb, Parameters.Filter.SyncFilter);
            qb.KeywordsPrefix = "@";

            // The column list is the same as in Load, led by the area's MapObjectId.
            qb.Fields.Set(new string[] {
                "PV.ExcludedSPArea.MapObjectId",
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
