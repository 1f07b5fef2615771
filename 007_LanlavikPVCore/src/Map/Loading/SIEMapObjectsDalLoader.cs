/*
 * Loads SIE map objects for display and for synchronisation. Load filters one SIEQueryBuilder and
 * builds it twice. The full column list gives the main query, then the id column alone gives the
 * matching ids, which are used for label and aspect lookups before the main query runs through the
 * base command. SyncLoad builds a ten-column query from the sync filter.
 */
using System;
using System.Collections.Generic;


using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map.SIE;

using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Common.Right;


using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class SIEMapObjectsDalLoader : MapObjectsDalLoader
    {
        #region MapObjectsDalLoader methods

        public override void Load()
        {
            Result = new ResponseDataMap();

            Result.Br = new BusinessResult();
            Result.Stream = new global::System.IO.MemoryStream();

            LoadingRequestParams loadingRequestParams = new LoadingRequestParams();

            SIEQueryBuilder qb = new SIEQueryBuilder();

            // The filter is cast to SIEFilter, so another type throws InvalidCastException. The
            // request's SheetId goes to the helper along with it.
            SieFilterHelper.SetFilter(qb, (SIEFilter)Parameters.Filter, Parameters.SheetId);

            qb.Fields.Set("PV.Sie.MapObjectId",
                "PV.MapObject.BellatroWKB",
                "PV.MapObject.MapSurface",
                "PV.MapObject.SheetId",
                "PV.MapObject.ObjectBusinessKindId",
                "PV_System.SpatialReferenceSystem.SrsId",
                "PV.MapObject.Xmin",
                "PV.MapObject.Xmax",
                "PV.MapObject.Ymin",
                "PV.MapObject.Ymax");

            // The main query and its parameters are taken from the builder here, before the field
            // list is narrowed below.
            qb.Build();
            loadingRequestParams.LoadMapObjectsQuery = qb.Query;
            loadingRequestParams.SqlParams = qb.Params;

            // Only the field list changes. The filter set above stays on the builder, so the id
            // query selects the same rows as the main query.
            qb.Fields.Set("PV.Sie.MapObjectId");
            qb.Build();
            // This query runs at once on Conn, before the main query, because labels and aspects
            // need the ids first.
            List<Guid> objectIds = LoadMapObjectIds(Conn, qb.Query, qb.Params);

            // Labels and aspects are looked up against MapObjectTables.MapObject for the ids just
            // loaded.
            Dictionary<Guid, LabelMapDescription> labels = LoadLabels(objectIds, MapObjectTables.MapObject);

            Dictionary<Guid, Guid> aspects = LoadAspects(objectIds, MapObjectTables.MapObject);

            // The sync action is fetched inline here, at the moment the command runs.
            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), loadingRequestParams, labels, aspects);
        }

        public override void SyncLoad()
        {
            SIEQueryBuilder qb = new SIEQueryBuilder();

            SIEDalService.SetFilter(qb, Parameters.Filter.SyncFilter);

            qb.KeywordsPrefix = "@";

            qb.Fields.Set("PV.Sie.MapObjectId",
                "PV.MapObject.BellatroWKB",
                "PV.MapObject.MapSurface",
                "PV.MapObject.SheetId",
                "PV.MapObject.ObjectBusinessKindId",
                "PV_System.SpatialReferenceSystem.SrsId",
                "PV.MapObject.Xmin",
                "PV.MapObject.Xmax",
                "PV.MapObject.Ymin",
                "PV.MapObject.Ymax");

            qb.Build();

            // No alias is passed because every field is qualified with PV.
            ExecuteSyncLoadMapObjectsCommand(qb.Query, "PV.MapObject", null, qb.Params);
        }

        #endregion
    }
}
