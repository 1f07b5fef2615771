/*
 * Loads guidance map objects of two kinds, reference and free, chosen by the GuidanceKind of the
 * filter. For a normal load, the SELECT and the join to the spatial reference system are written
 * by hand as text. A guidance DAL service wraps them into the final query and supplies its
 * parameters, and a domain-id parameter is added for the join. The request then runs with no
 * labels or aspects. For sync, a guidance query builder is filtered with the sync filter and
 * executed against PV.MapObject. In the reference case that query can be capped at ten records.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Guidance;
using System.Collections.Generic;
using System.IO;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class GuidancePlotMapObjectsDalLoader : MapObjectsDalLoader
    {
        public override void Load()
        {
            // The filter is read with "as", so a filter that is not a GuidanceFilter gives null
            // and throws NullReferenceException here. A kind other than Reference or Free matches
            // no case, and then nothing is loaded and Result is left untouched.
            switch ((Parameters.Filter as GuidanceFilter).GuidanceKind)
            {
                case GuidanceKind.Reference: LoadGuidance(); break;
                case GuidanceKind.Free: LoadFreeGuidance(); break;
            }
        }

        public override void SyncLoad()
        {
            // The sync load dispatches on the same kind, with the same null and no-match behaviour
            // as Load.
            switch ((Parameters.Filter as GuidanceFilter).GuidanceKind)
            {
                case GuidanceKind.Reference: SyncLoadGuidance(); break;
                case GuidanceKind.Free: SyncLoadFreeGuidance(); break;
            }
        }

        private void LoadGuidance()
        {
            // The check receives true only when the filter's info level is ForSynchronization.
            SyncSqlQueryService.CheckSyncNullParameter(Parameters.Filter.FilterInfoLevels == Common.BusinessFilter.FilterInfoLevels.ForSynchronization);
            // The sync action is obtained before Result is reset and before the query is
            // assembled.
            var syncAction = SyncSqlQueryService.GetSyncAction();

            Result = new ResponseDataMap { Br = new BusinessResult(), Stream = new MemoryStream() };

            // This builds the complete request, including query text and parameters, without going
            // through a query builder.
            var requestParams = GetGuidanceLoadingRequestParams(Parameters);
            // Both are passed as null, so no labels or aspects are attached to guidance plots.
            Dictionary<System.Guid, Common.Map.Labels.LabelMapDescription> labels = null;
            Dictionary<System.Guid, System.Guid> aspects = null;
            ExecuteLoadMapObjectsCommand(syncAction, requestParams, labels, aspects);
        }

        /// <summary>
        /// Static, and it depends only on the parameters passed in. The reference and free variants
        /// differ only in the DAL service used and in its parameter method.
        /// </summary>
        private static LoadingRequestParams GetGuidanceLoadingRequestParams(Common.Map.Loading.RequestDataMapParameters parameters)
        {
            var loadingRequestParams = new LoadingRequestParams();
            // The text starts with "@SELECT", matching the "@" keyword prefix set on the builders
            // in the sync paths. The columns follow the order used by the other loaders, but the
            // first column is PV.MapObject.Id rather than an owner table's MapObjectId.
            var originalSelect = @"@SELECT " + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                    "    PV.MapObject.Id," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                    "    PV.MapObject.BellatroWKB," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                    "    PV.MapObject.MapSurface," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                    "    PV.MapObject.SheetId," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                    "    PV.MapObject.ObjectBusinessKindId," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                    "    PV_System.SpatialReferenceSystem.SrsId," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                    "    PV.MapObject.Xmin," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                    "    PV.MapObject.Xmax," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                    "    PV.MapObject.Ymin," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                    "    PV.MapObject.Ymax" + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF;
            // The SRS join uses @LanlavikDomainId, so the matching parameter must be added to
            // SqlParams below.
            var originalFrom =
                                    " INNER JOIN PV_System.SpatialReferenceSystem ON ( PV.MapObject.SpatialReferenceSystemId = PV_System.SpatialReferenceSystem.Id AND PV_System.SpatialReferenceSystem.DomainId = @LanlavikDomainId ) ";
            // The service combines the hand-written select and join with the guidance filter at
            // the MainPlots loading level.
            loadingRequestParams.LoadMapObjectsQuery = GuidanceDalService.GetQueryForLoadingMapObjectsQuery(originalSelect, originalFrom, (GuidanceFilter)parameters.Filter, Common.LoadingLevel.MainPlots);
            // The parameters come from the same filter and loading level as the query, so their
            // names must match the placeholders the service puts into it.
            loadingRequestParams.SqlParams = GuidanceDalService.GetParametersForLoadingGuidanceQuery((GuidanceFilter)parameters.Filter, Common.LoadingLevel.MainPlots, null);
            // Without this, @LanlavikDomainId in the join would be left unbound.
            loadingRequestParams.SqlParams.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            // Label loading reuses the FROM request of the map-object query.
            loadingRequestParams.FromRequestLabel = loadingRequestParams.FromRequest;
            return loadingRequestParams;
        }

        /// <summary>
        /// The reference sync path uses a GuidanceQueryBuilder filtered by the sync filter.
        /// </summary>
        private void SyncLoadGuidance()
        {
            var guidanceQueryBuilder = new GuidanceQueryBuilder();
            GuidanceDalService.SetFilter(guidanceQueryBuilder, Parameters.Filter.SyncFilter);
            guidanceQueryBuilder.KeywordsPrefix = "@";
            guidanceQueryBuilder.Fields.Set("PV.MapObject.Id",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            // When RespectThreshold is set, the reference sync query is limited to at most 10
            // records. The free sync path below sets no such limit.
            if (Parameters.Filter.RespectThreshold)
                guidanceQueryBuilder.MaxRecord = 10;
            guidanceQueryBuilder.Build();

            ExecuteSyncLoadMapObjectsCommand(guidanceQueryBuilder.Query, "PV.MapObject", null, guidanceQueryBuilder.Params);
        }

        /// <summary>
        /// Same sequence as LoadGuidance: check, sync action, fresh Result, request params, then
        /// execution with no labels or aspects.
        /// </summary>
        private void LoadFreeGuidance()
        {
            SyncSqlQueryService.CheckSyncNullParameter(Parameters.Filter.FilterInfoLevels == Common.BusinessFilter.FilterInfoLevels.ForSynchronization);
            var syncAction = SyncSqlQueryService.GetSyncAction();

            Result = new ResponseDataMap { Br = new BusinessResult(), Stream = new MemoryStream() };

            var requestParams = GetFreeGuidanceLoadingRequestParams(Parameters);
            Dictionary<System.Guid, Common.Map.Labels.LabelMapDescription> labels = null;
            Dictionary<System.Guid, System.Guid> aspects = null;
            ExecuteLoadMapObjectsCommand(syncAction, requestParams, labels, aspects);
        }

        /// <summary>
        /// Mirrors GetGuidanceLoadingRequestParams but uses FreeGuidanceDalService, called on an
        /// instance rather than statically.
        /// </summary>
        private static LoadingRequestParams GetFreeGuidanceLoadingRequestParams(Common.Map.Loading.RequestDataMapParameters parameters)
        {
            // A new service instance is created for each call and used only inside this method.
            var guidanceDalService = new FreeGuidanceDalService();
            var loadingRequestParams = new LoadingRequestParams();
            // Same column order as the reference select, ending with the bounding box.
            var originalSelect = @"@SELECT " + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                                    "                                    PV.MapObject.Id," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                                    "                                    PV.MapObject.BellatroWKB," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                                    "                                    PV.MapObject.MapSurface," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                                    "                                    PV.MapObject.SheetId," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                                    "                                    PV.MapObject.ObjectBusinessKindId," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                                    "                                    PV_System.SpatialReferenceSystem.SrsId," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                                    "                                    PV.MapObject.Xmin," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                                    "                                    PV.MapObject.Xmax," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                                    "                                    PV.MapObject.Ymin," + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF +
                                                    "                                    PV.MapObject.Ymax" + Lanlavik.PV.Common.DalTools.SqlVariables.CRLF;
            var originalFrom =
                                                    " INNER JOIN PV_System.SpatialReferenceSystem ON ( PV.MapObject.SpatialReferenceSystemId = PV_System.SpatialReferenceSystem.Id AND PV_System.SpatialReferenceSystem.DomainId = @LanlavikDomainId ) ";
            // The query is wrapped at the MainPlots loading level with the free-guidance rules of
            // the service.
            loadingRequestParams.LoadMapObjectsQuery = guidanceDalService.GetQueryForLoadingMapObjectsQuery(originalSelect, originalFrom, (GuidanceFilter)parameters.Filter, Common.LoadingLevel.MainPlots);
            // The third argument is null, just as in the reference variant.
            loadingRequestParams.SqlParams = guidanceDalService.GetParametersForLoadingFreeGuidanceQuery((GuidanceFilter)parameters.Filter, Common.LoadingLevel.MainPlots, null);
            // Binds @LanlavikDomainId, which the SRS join in originalFrom uses.
            loadingRequestParams.SqlParams.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            // Labels reuse the FROM request of the main query, as for reference guidance.
            loadingRequestParams.FromRequestLabel = loadingRequestParams.FromRequest;
            return loadingRequestParams;
        }

        private void SyncLoadFreeGuidance()
        {
            // The free sync path uses its own builder type and DAL service filter.
            var guidanceQueryBuilder = new FreeGuidanceQueryBuilder();
            FreeGuidanceDalService.SetFilter(guidanceQueryBuilder, Parameters.Filter.SyncFilter);
            guidanceQueryBuilder.KeywordsPrefix = "@";
            guidanceQueryBuilder.Fields.Set("PV.MapObject.Id",
                    "PV.MapObject.BellatroWKB",
                    "PV.MapObject.MapSurface",
                    "PV.MapObject.SheetId",
                    "PV.MapObject.ObjectBusinessKindId",
                    "PV_System.SpatialReferenceSystem.SrsId",
                    "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
            guidanceQueryBuilder.Build();

            // The query runs against PV.MapObject with a null third argument and no label or
            // aspect data.
            ExecuteSyncLoadMapObjectsCommand(guidanceQueryBuilder.Query, "PV.MapObject", null, guidanceQueryBuilder.Params);
        }
    }
}
