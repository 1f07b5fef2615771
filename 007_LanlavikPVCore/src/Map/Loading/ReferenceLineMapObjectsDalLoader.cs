/*
 * Loads reference line map objects, both for display and for synchronisation. Load puts together a
 * SQL statement by hand from the FROM and WHERE fragments of ReferenceLineDalService, adds a
 * spatial reference system join, and runs it through the base class command without label or
 * aspect dictionaries. SyncLoad instead asks ReferenceLineQueryBuilder for the same ten columns,
 * filtered by the sync filter.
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
    internal class ReferenceLineMapObjectsDalLoader : MapObjectsDalLoader
    {
        #region MapObjectsDalLoader methods

        public override void Load()
        {
            // The check gets true when the filter has FilterInfoLevels.NoFilterInfo. It runs
            // before Result is created, so if it throws, the load stops with Result left unset.
            SyncSqlQueryService.CheckSyncNullParameter(Parameters.Filter.FilterInfoLevels == BusinessFilter.FilterInfoLevels.NoFilterInfo);

            // The sync action is read once, here, and passed unchanged to the command at the end
            // of Load.
            SyncAction action = SyncSqlQueryService.GetSyncAction();

            Result = new ResponseDataMap();

            Result.Br = new BusinessResult();
            Result.Stream = new global::System.IO.MemoryStream();

            LoadingRequestParams loadingRequestParams = GetLoadingRequestParams(Parameters);

            // Reference lines are loaded without labels or aspects. Both dictionaries stay null,
            // unlike the SIE, secondary object and soil analysis loaders, which fill them from the
            // loaded ids.
            Dictionary<Guid, LabelMapDescription> labels = null;

            Dictionary<Guid, Guid> aspects = null;

            ExecuteLoadMapObjectsCommand(action, loadingRequestParams, labels, aspects);
        }

        /// <summary>
        /// Builds the SELECT list, FROM, WHERE and parameters as separate pieces and joins them
        /// only at the end. FromRequest is kept as its own piece because it is also reused as
        /// FromRequestLabel.
        /// </summary>
        private static LoadingRequestParams GetLoadingRequestParams(RequestDataMapParameters parameters)
        {
            ReferenceLineDalService dalService = new ReferenceLineDalService();

            LoadingRequestParams result = new LoadingRequestParams();

            // The columns follow the same order as the field list in SyncLoad. The trailing line
            // break after Ymax keeps it apart from the FROM text appended later.
            result.LoadMapObjectsQuery = "@SELECT \r\n" +
                "    PV.ReferenceLine.MapObjectId as Id,\r\n" +
                "    PV.MapObject.BellatroWKB,\r\n" +
                "    PV.MapObject.MapSurface,\r\n" +
                "    PV.MapObject.SheetId,\r\n" +
                "    PV.MapObject.ObjectBusinessKindId,\r\n" +
                "    PV_System.SpatialReferenceSystem.SrsId as SrsId,\r\n" +
                "    PV.MapObject.Xmin,\r\n" +
                "    PV.MapObject.Xmax,\r\n" +
                "    PV.MapObject.Ymin,\r\n" +
                "    PV.MapObject.Ymax\r\n";
            // The select list and the join both name PV.MapObject, so the FROM fragment from the
            // service has to bring that table in.
            result.FromRequest = dalService.GetFromQueryForLoading();
            // This join adds the SrsId column and keeps only spatial reference systems of the
            // Lanlavik domain. Its @LanlavikDomainId parameter is added further down.
            result.FromRequest += " INNER JOIN PV_System.SpatialReferenceSystem ON ( PV.MapObject.SpatialReferenceSystemId = PV_System.SpatialReferenceSystem.Id AND PV_System.SpatialReferenceSystem.DomainId = @LanlavikDomainId ) ";

            // The filter is cast to ReferenceLineFilter, and any other filter type throws
            // InvalidCastException here.
            result.WhereRequest = dalService.GetWhereQueryForLoading(LoadingLevel.Map, (ReferenceLineFilter)parameters.Filter);
            // Id is taken from MapObjectId, so reference lines that have no map object are
            // dropped. The fragment begins with AND, so the service's WHERE text must end with a
            // condition.
            result.WhereRequest += " AND PV.ReferenceLine.MapObjectId is not null ";

            // The pieces must be joined in this order, SELECT then FROM with its join then WHERE,
            // or the SQL is invalid.
            result.LoadMapObjectsQuery += result.FromRequest;
            result.LoadMapObjectsQuery += result.WhereRequest;

            result.SqlParams = dalService.GetParametersForLoadingQuery((ReferenceLineFilter)parameters.Filter, LoadingLevel.Map, null);
            // The parameter name must match @LanlavikDomainId exactly as written in the join above,
            // or the query fails at execution.
            result.SqlParams.Add(DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            // This is set after the join is appended, so label queries get the same FROM text, SRS
            // join included.
            result.FromRequestLabel = result.FromRequest;

            return result;
        }

        /// <summary>
        /// Only Parameters.Filter.SyncFilter shapes this query. The loading filter and ZoneToLoad
        /// are not read.
        /// </summary>
        public override void SyncLoad()
        {
            ReferenceLineQueryBuilder qb = new ReferenceLineQueryBuilder();

            ReferenceLineDalService.SetFilter(qb, Parameters.Filter.SyncFilter);

            qb.KeywordsPrefix = "@";

            qb.Fields.Set("PV.ReferenceLine.MapObjectId",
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

            // PV.MapObject is the table name and the alias is null, because the fields are fully
            // qualified. The secondary object loader passes the alias MapObject instead.
            ExecuteSyncLoadMapObjectsCommand(qb.Query, "PV.MapObject", null, qb.Params);
        }

        #endregion
    }
}
