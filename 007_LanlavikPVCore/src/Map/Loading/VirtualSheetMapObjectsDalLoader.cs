/*
 * Loads every map object of one sheet that lies in the requested zone, whatever its business kind,
 * straight from PV.MapObject. GetLoadingRequestParams builds the select, from, where and parameter
 * pieces. Load first uses them with an id-only select for labels and aspects, then adds the SRS
 * column and join and runs the full query with SyncAction.ReadAll. SyncLoad calls Load, so
 * synchronisation gets the same rows.
 */
using System;
using System.Collections.Generic;
using System.Text;


using Lanlavik.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;

using Lanlavik.PV.Core.Map;


using Lanlavik.PV.Common.Sync;
using DalTools = Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class VirtualSheetMapObjectsDalLoader : MapObjectsDalLoader
    {
        #region MapObjectsDalLoader methods

        public override void Load()
        {
            Result = new ResponseDataMap();

            Result.Br = new BusinessResult();
            Result.Stream = new global::System.IO.MemoryStream();

            LoadingRequestParams loadingRequestParams = GetLoadingRequestParams(Parameters);

            // Labels and aspects are loaded before the SRS join is appended, so these lookups use
            // the plain FROM and the where pieces with a select of the ids alone.
            Dictionary<Guid, LabelMapDescription> labels = LoadLabels(Parameters, loadingRequestParams, "SELECT PV.MapObject.Id as MapObjectId ", Result, Conn);

            Dictionary<Guid, Guid> aspects = LoadAspects(Parameters, loadingRequestParams, "SELECT PV.MapObject.Id as MapObjectId ", Result, Conn);

            // This must come after the label and aspect loads. The select list ends with Ymax and
            // a line break, so the leading comma adds SrsId as an eleventh column.
            loadingRequestParams.LoadMapObjectsQuery += " , PV_System.SpatialReferenceSystem.SrsId as SrsId ";
            // @LanlavikDomainId is already in SqlParams from GetLoadingRequestParams, so this join
            // needs no new parameter.
            loadingRequestParams.FromRequest += " INNER JOIN PV_System.SpatialReferenceSystem ON ( PV.MapObject.SpatialReferenceSystemId = PV_System.SpatialReferenceSystem.Id AND PV_System.SpatialReferenceSystem.DomainId = @LanlavikDomainId ) ";
            // FROM, with its join, is appended before WHERE. Appending them in the other order
            // would give invalid SQL.
            loadingRequestParams.LoadMapObjectsQuery += loadingRequestParams.FromRequest;
            loadingRequestParams.LoadMapObjectsQuery += loadingRequestParams.WhereRequest;

            // ReadAll is passed instead of SyncSqlQueryService.GetSyncAction, so this loader does
            // not depend on the current sync action.
            ExecuteLoadMapObjectsCommand(SyncAction.ReadAll, loadingRequestParams, labels, aspects);
        }

        /// <summary>
        /// Reads parameters.ZoneToLoad without a null test, so a request without a zone throws
        /// NullReferenceException here.
        /// </summary>
        private static LoadingRequestParams GetLoadingRequestParams(RequestDataMapParameters parameters)
        {
            LoadingRequestParams result = new LoadingRequestParams();

            result.LoadMapObjectsQuery = "SELECT\r\n" +
                "    PV.MapObject.Id as Id,\r\n" +
                "    PV.MapObject.BellatroWKB as BellatroWKB,\r\n" +
                "    PV.MapObject.SheetId,\r\n" +
                "    PV.MapObject.ObjectBusinessKindId,\r\n" +
                "    PV.MapObject.MapSurface as MapSurface,\r\n" +
                "    PV.MapObject.Xmin,\r\n" +
                "    PV.MapObject.Xmax,\r\n" +
                "    PV.MapObject.Ymin,\r\n" +
                "    PV.MapObject.Ymax\r\n";
            result.FromRequest = " FROM PV.MapObject ";

            // Objects of both the Lanlavik domain and the current domain are kept. The needed zone
            // uses rectangle index 0.
            result.WhereRequest = " WHERE (PV.MapObject.DomainId = @LanlavikDomainId OR PV.MapObject.DomainId = @DomainId) AND PV.MapObject.SheetId = @sheetId AND " +
                MapObjectQueryHelper.GetSqlWhereIsIntersecting("PV.MapObject", 0);

            result.SqlParams = new List<global::Microsoft.Data.SqlClient.SqlParameter>();
            // Example: with two excluded zones, the loop below uses indices 1 and 2. It appends
            // two NOT intersecting conditions and adds two more sets of rectangle parameters after
            // the index 0 set.
            result.SqlParams.AddRange(MapObjectQueryHelper.GetRectangleParameters(parameters.ZoneToLoad.ZoneNeeded, 0));

            if (parameters.ZoneToLoad.SubZonesExcluded != null && parameters.ZoneToLoad.SubZonesExcluded.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < parameters.ZoneToLoad.SubZonesExcluded.Count; i++)
                {
                    IC.Common.Rectangle2d zone = parameters.ZoneToLoad.SubZonesExcluded[i];
                    int notIntersectIndex = i + 1;
                    sb.Append(" AND " + MapObjectQueryHelper.GetSqlWhereIsNotIntersecting("PV.MapObject", notIntersectIndex));
                    result.SqlParams.AddRange(MapObjectQueryHelper.GetRectangleParameters(zone, notIntersectIndex));
                }

                if (sb.Length > 0)
                {
                    // The exclusion conditions each begin with AND, so they follow on from the
                    // intersecting condition already at the end of WhereRequest.
                    result.WhereRequest = result.WhereRequest + sb;
                }
            }

            // These three parameters back @sheetId, @DomainId and @LanlavikDomainId. The last one
            // is also used by the SRS join added in Load.
            result.SqlParams.Add(DalTools.SqlQueryService.CreateGuidParameter("@sheetId", parameters.SheetId));
            result.SqlParams.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
            result.SqlParams.Add(DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            // Stays the plain FROM without the SRS join, because Load appends the join only to
            // FromRequest.
            result.FromRequestLabel = " FROM PV.MapObject ";

            return result;
        }

        /// <summary>
        /// Delegates to Load, so SyncFilter is never read here and the command runs with ReadAll.
        /// </summary>
        public override void SyncLoad()
        {
            Load();
        }

        #endregion
    }
}
