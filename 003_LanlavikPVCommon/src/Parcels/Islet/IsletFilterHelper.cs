/*
 * Resets and fills the criteria of an IsletQueryBuilder from an IsletFilter. SetFilter always
 * calls ClearFilter first, so criteria left over from an earlier use of the builder never carry
 * over. It then copies only the parts of the filter that are set, and anything left unset stays
 * null or None and so does not narrow the query.
 */
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Map;
using System;
using System.Linq;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary> 
    /// Aide pour l'application d'un filtre sur un IsletQueryBuilder 
    /// </summary> 
    public static class IsletFilterHelper
    {
        /// <summary> 
        /// Efface le filtre de l'IsletQueryBuilder 
        /// </summary> 
        /// <param name="qb">IsletQueryBuilder</param> 
        public static void ClearFilter(IsletQueryBuilder qb)
        {
            // Every criterion goes back to its empty state: null lists, PVIsletKinds.None and
            // GeometryFilter.None.
            qb.Ids = null;
            qb.MapObjectIds = null;
            qb.Codes = null;
            qb.FarmGroupIds = null;
            qb.FarmIds = null;
            qb.HarvestYearIds = null;
            qb.Kinds = PVIsletKinds.None;
            qb.MinId = null;
            qb.MinMapObjectId = null;
            qb.Area = null;
            qb.CityIds = null;
            qb.GeometryFilter = GeometryFilter.None;
        }

        /// <summary>
        /// Applique le filtre
        /// </summary>
        /// <param name="qb"></param>
        /// <param name="filter"></param>
        public static void SetFilter(IsletQueryBuilder qb, IsletFilter filter)
        {
            // Clearing first means a filter with no ids or map objects also removes those criteria
            // from a builder that is reused across calls.
            ClearFilter(qb);

            if (filter.Ids != null)
            {
                qb.Ids = filter.Ids.ToList();
            }
            if ((filter.MapFilter != null) && filter.MapFilter.HaveMapObjects)
            {
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }
            if (filter.DefaultFilterSettings != null)
            {
                qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
                // An empty harvest year id means no year restriction, so HarvestYearIds then stays
                // null.
                if (filter.DefaultFilterSettings.HarvestYearId != Guid.Empty)
                {
                    qb.HarvestYearIds = filter.DefaultFilterSettings.HarvestYearId.Yield().ToList();
                }
            }

            qb.Area = filter.Area;
            // An empty city list counts as no restriction and leaves CityIds null.
            if (filter.CityIds != null && filter.CityIds.Count > 0)
            {
                qb.CityIds = filter.CityIds;
            }

            // Area, kinds and geometry filter are taken as they are, even when the filter leaves
            // them unset.
            qb.Kinds = filter.PVIsletKinds;

            qb.GeometryFilter = filter.GeometryFilter;
        }
    }
}
