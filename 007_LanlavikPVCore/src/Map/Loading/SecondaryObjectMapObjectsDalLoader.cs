/*
 * Loads secondary object map objects, the loader the factory also picks for exclusion centers and
 * SP cylinders. Load uses SetFilter to apply the secondary object filter and the requested zone to
 * one query builder. It then builds the full query, rebuilds it for ids only to load labels and
 * aspects, and runs the full query. SyncLoad builds from the sync filter and uses the MapObject
 * alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map.Secondary;

using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Common.Right;


using Lanlavik.PV.Common.Sync;
using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Map.Loading
{
    internal class SecondaryObjectMapObjectsDalLoader : MapObjectsDalLoader
    {
        /// <summary>
        /// Applies the business filter, then the zone. ZoneNeeded becomes the only rectangle the
        /// objects must intersect, and the excluded sub-zones, when there are any, become
        /// rectangles they must not intersect.
        /// </summary>
        private void SetFilter(SecondaryObjectQueryBuilder qb)
        {
            SecondaryObjectFilterHelper.SetFilter(qb, (SecondaryObjectFilter)Parameters.Filter);

            if (Parameters.ZoneToLoad != null)
            {
                // Yield wraps the single needed zone so that it becomes a one-element list.
                qb.Intersecting = Parameters.ZoneToLoad.ZoneNeeded.Yield().ToList();
                // A null or empty exclusion list leaves NotIntersecting as the builder had it.
                if (Parameters.ZoneToLoad.SubZonesExcluded != null && Parameters.ZoneToLoad.SubZonesExcluded.Count > 0)
                {
                    qb.NotIntersecting = Parameters.ZoneToLoad.SubZonesExcluded;
                }
            }
        }

        #region MapObjectsDalLoader methods

        public override void Load()
        {
            // The no-filter-info check runs before Result is created, so a throw leaves Result
            // unassigned.
            SyncSqlQueryService.CheckSyncNullParameter(Parameters.Filter.FilterInfoLevels == BusinessFilter.FilterInfoLevels.NoFilterInfo);

            Result = new ResponseDataMap();

            Result.Br = new BusinessResult();
            Result.Stream = new global::System.IO.MemoryStream();

            LoadingRequestParams loadingRequestParams = new LoadingRequestParams();

            SecondaryObjectQueryBuilder qb = new SecondaryObjectQueryBuilder();

            SetFilter(qb);
            // This is read after SetFilter, so it uses the builder's Level after filtering. At
            // Tour level, labels and aspects come from the combined secondary-object-or-tour
            // table. At any other level they come from MapObject.
            var mapObjectTable = qb.Level == RightLinkLevel.Tour ? MapObjectTables.MapObjectAndSecondaryObjectOrTourMapObject : MapObjectTables.MapObject;

            // Columns use the MapObject and SecondaryObject aliases, not PV-qualified names. The
            // builder's FROM text has to define these aliases.
            qb.Fields.Set("SecondaryObject.MapObjectId",
                "MapObject.BellatroWKB",
                "MapObject.MapSurface",
                "MapObject.SheetId",
                "MapObject.ObjectBusinessKindId",
                "PV_System.SpatialReferenceSystem.SrsId",
                "MapObject.Xmin",
                "MapObject.Xmax",
                "MapObject.Ymin",
                "MapObject.Ymax");

            qb.Build();
            loadingRequestParams.LoadMapObjectsQuery = qb.Query;
            loadingRequestParams.SqlParams = qb.Params;

            // The same filter and zone with only the id column, so the ids match the rows of the
            // main query built just above.
            qb.Fields.Set("SecondaryObject.MapObjectId");
            qb.Build();
            // Runs at once on Conn, because the label and aspect lookups below need these ids.
            List<Guid> objectIds = LoadMapObjectIds(Conn, qb.Query, qb.Params);

            Dictionary<Guid, LabelMapDescription> labels = LoadLabels(objectIds, mapObjectTable);

            Dictionary<Guid, Guid> aspects = LoadAspects(objectIds, mapObjectTable);

            ExecuteLoadMapObjectsCommand(SyncSqlQueryService.GetSyncAction(), loadingRequestParams, labels, aspects);
        }

        public override void SyncLoad()
        {
            SecondaryObjectQueryBuilder qb = new SecondaryObjectQueryBuilder();

            SecondaryObjectDalService.SetFilter(qb, Parameters.Filter.SyncFilter);

            qb.KeywordsPrefix = "@";

            qb.Fields.Set("SecondaryObject.MapObjectId",
                             "MapObject.BellatroWKB",
                            "MapObject.MapSurface",
                            "MapObject.SheetId",
                            "MapObject.ObjectBusinessKindId",
                            "PV_System.SpatialReferenceSystem.SrsId",
                            "MapObject.Xmin",
                            "MapObject.Xmax",
                            "MapObject.Ymin",
                            "MapObject.Ymax");

            qb.Build();

            // The alias MapObject is passed with the table name because the fields above use that
            // alias and not PV.MapObject.
            ExecuteSyncLoadMapObjectsCommand(qb.Query, "PV.MapObject", "MapObject", qb.Params);
        }

        #endregion
    }
}
