/*
 * Loads soil analysis map objects. Load checks the filter, reads the sync action, and filters a
 * SoilAnalysisQueryBuilder with the request's filter and sheet. It builds the full ten-column
 * query, rebuilds the same builder for ids only to load labels and aspects, and then runs the full
 * query. SyncLoad filters by the sync filter alone.
 */
using System;
using System.Collections.Generic;


using Lanlavik.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;

using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Right;


using Lanlavik.PV.Common.Sync;
using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class SoilAnalysisMapObjectsDalLoader : MapObjectsDalLoader
    {
        #region public methods

        public override void Load()
        {
            // If this check throws, Result has not been created yet.
            SyncSqlQueryService.CheckSyncNullParameter(Parameters.Filter.FilterInfoLevels == BusinessFilter.FilterInfoLevels.NoFilterInfo);

            // Read before the queries are built and used for the final command.
            SyncAction action = SyncSqlQueryService.GetSyncAction();

            Result = new ResponseDataMap();

            Result.Br = new BusinessResult();
            Result.Stream = new global::System.IO.MemoryStream();

            LoadingRequestParams loadingRequestParams = new LoadingRequestParams();

            SoilAnalysisQueryBuilder qb = new SoilAnalysisQueryBuilder();

            // The filter is cast to SoilAnalysisFilter, so another type throws
            // InvalidCastException. SheetId is passed along with it.
            SoilAnalysisFilterHelper.SetFilter(qb, (SoilAnalysisFilter)Parameters.Filter, Parameters.SheetId);

            qb.Fields.Set("PV.SoilAnalysis.MapObjectId",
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
            // The full query and its parameters are taken before the fields are narrowed to the id
            // column.
            loadingRequestParams.LoadMapObjectsQuery = qb.Query;
            loadingRequestParams.SqlParams = qb.Params;

            // Only the field list changes, so the id query keeps the filter and returns the ids of
            // the same rows.
            qb.Fields.Set("PV.SoilAnalysis.MapObjectId");
            qb.Build();
            // Ids are loaded first on Conn, because the label and aspect lookups below are keyed
            // by them.
            List<Guid> objectIds = LoadMapObjectIds(Conn, qb.Query, qb.Params);

            // Both lookups use MapObjectTables.MapObject. No level-dependent table is chosen here.
            Dictionary<Guid, LabelMapDescription> labels = LoadLabels(objectIds, MapObjectTables.MapObject);

            Dictionary<Guid, Guid> aspects = LoadAspects(objectIds, MapObjectTables.MapObject);

            ExecuteLoadMapObjectsCommand(action, loadingRequestParams, labels, aspects);
        }

        public override void SyncLoad()
        {
            SoilAnalysisQueryBuilder qb = new SoilAnalysisQueryBuilder();
            SoilAnalysisDalService.SetFilter(qb, Parameters.Filter.SyncFilter);

            qb.KeywordsPrefix = "@";
            qb.Fields.Set("PV.SoilAnalysis.MapObjectId",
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

            // Fields are PV-qualified, so the alias argument is null.
            ExecuteSyncLoadMapObjectsCommand(qb.Query, "PV.MapObject", null, qb.Params);
        }

        #endregion
    }
}
