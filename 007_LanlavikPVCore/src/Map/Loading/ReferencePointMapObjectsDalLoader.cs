/*
 * Loads reference point map objects for display and for synchronisation. Load joins the SELECT
 * list, the FROM and WHERE fragments from ReferencePointDalService and an SRS join restricted to
 * the Lanlavik domain, and runs the result with null label and aspect dictionaries. SyncLoad
 * builds an equivalent ten-column query through ReferencePointQueryBuilder, driven only by the
 * sync filter.
 */
using System;
using System.Collections.Generic;


using Lanlavik.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;

using Lanlavik.PV.Core.Map;


using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Guidance;
using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;
using DalTools = Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class ReferencePointMapObjectsDalLoader : MapObjectsDalLoader
    {
        #region MapObjectsDalLoader methods

        public override void Load()
        {
            // The argument is true when the filter carries NoFilterInfo. The check runs before
            // anything else, so if it throws, Result is never assigned.
            SyncSqlQueryService.CheckSyncNullParameter(Parameters.Filter.FilterInfoLevels == BusinessFilter.FilterInfoLevels.NoFilterInfo);

            // Read once and handed unchanged to ExecuteLoadMapObjectsCommand.
            SyncAction action = SyncSqlQueryService.GetSyncAction();

            Result = new ResponseDataMap();

            Result.Br = new BusinessResult();
            Result.Stream = new global::System.IO.MemoryStream();

            LoadingRequestParams loadingRequestParams = GetLoadingRequestParams(Parameters);

            // No labels or aspects are gathered for reference points. Both dictionaries are passed
            // as null.
            Dictionary<Guid, LabelMapDescription> labels = null;

            Dictionary<Guid, Guid> aspects = null;

            ExecuteLoadMapObjectsCommand(action, loadingRequestParams, labels, aspects);
        }

        /// <summary>
        /// Returns the SELECT text already joined with FROM and WHERE. FromRequest and WhereRequest
        /// are also kept as separate pieces in the result.
        /// </summary>
        private static LoadingRequestParams GetLoadingRequestParams(RequestDataMapParameters parameters)
        {
            ReferencePointDalService dalService = new ReferencePointDalService();

            LoadingRequestParams result = new LoadingRequestParams();

            // Ten columns, in the same order as the SyncLoad field list. The final line break
            // separates Ymax from the FROM text.
            result.LoadMapObjectsQuery = "@SELECT \r\n" +
                "    PV.ReferencePoint.MapObjectId as Id,\r\n" +
                "    PV.MapObject.BellatroWKB,\r\n" +
                "    PV.MapObject.MapSurface,\r\n" +
                "    PV.MapObject.SheetId,\r\n" +
                "    PV.MapObject.ObjectBusinessKindId,\r\n" +
                "    PV_System.SpatialReferenceSystem.SrsId as SrsId,\r\n" +
                "    PV.MapObject.Xmin,\r\n" +
                "    PV.MapObject.Xmax,\r\n" +
                "    PV.MapObject.Ymin,\r\n" +
                "    PV.MapObject.Ymax\r\n";
            // The service fragment must bring in PV.MapObject, since the select and the join both
            // name it.
            result.FromRequest = dalService.GetFromQueryForLoading();
            // This join supplies SrsId and keeps only SRS rows of the Lanlavik domain. The matching
            // parameter is added below.
            result.FromRequest += " INNER JOIN PV_System.SpatialReferenceSystem ON ( PV.MapObject.SpatialReferenceSystemId = PV_System.SpatialReferenceSystem.Id AND PV_System.SpatialReferenceSystem.DomainId = @LanlavikDomainId ) ";

            // Casting to ReferencePointFilter throws InvalidCastException if the request carries
            // another filter type.
            result.WhereRequest = dalService.GetWhereQueryForLoading(LoadingLevel.Map, (ReferencePointFilter)parameters.Filter);
            // Drops reference points without a map object, since their MapObjectId becomes the Id
            // column. It relies on the service WHERE text ending in a condition so that AND can
            // follow.
            result.WhereRequest += " AND PV.ReferencePoint.MapObjectId is not null ";

            // FROM must come before WHERE. Both are appended only after the join has been added to
            // FromRequest.
            result.LoadMapObjectsQuery += result.FromRequest;
            result.LoadMapObjectsQuery += result.WhereRequest;

            result.SqlParams = dalService.GetParametersForLoadingQuery((ReferencePointFilter)parameters.Filter, LoadingLevel.Map, null);
            // The name must match @LanlavikDomainId as it appears in the join text.
            result.SqlParams.Add(DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            // Copied after the join was appended, so label queries see the SRS join as well.
            result.FromRequestLabel = result.FromRequest;

            return result;
        }

        /// <summary>
        /// The query depends only on SyncFilter. ZoneToLoad and the loading filter play no part
        /// here.
        /// </summary>
        public override void SyncLoad()
        {
            ReferencePointQueryBuilder qb = new ReferencePointQueryBuilder();

            ReferencePointDalService.SetFilter(qb, Parameters.Filter.SyncFilter);

            qb.KeywordsPrefix = "@";

            qb.Fields.Set("PV.ReferencePoint.MapObjectId",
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

            // Fields are fully qualified, so no alias is given, only the table name PV.MapObject.
            ExecuteSyncLoadMapObjectsCommand(qb.Query, "PV.MapObject", null, qb.Params);
        }

        #endregion
    }
}
