/*
 * Fills the filter properties of an ExclusionZntZoneQueryBuilder from either an
 * ExclusionZntZoneFilter or a SyncFilter. Both overloads first call ClearFilter, so a null filter
 * leaves those five properties null and nothing carries over from an earlier call.
 */
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Znt
{
    public static class ExclusionZntZoneFilterHelper
    {
        public static void ClearFilter(ExclusionZntZoneQueryBuilder qb)
        {
            qb.FarmGroupIds = null;
            qb.FarmIds = null;
            qb.Ids = null;
            qb.MapObjectIds = null;
            qb.ExclusionCauseIds = null;
        }

        public static void SetFilter(ExclusionZntZoneQueryBuilder qb, ExclusionZntZoneFilter filter)
        {
            ClearFilter(qb);
            if (filter == null)
                return;

            if (filter.MapFilter?.MapObjectIds != null)
            {
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }
            
            if(filter.DefaultFilterSettings != null)
            {
                qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
            }
            
            if (filter.Ids != null)
            {
                qb.Ids = filter.Ids.ToList();
            }

            // The cause list is assigned directly, so a null cause list in the filter leaves the
            // cause filter off.
            qb.ExclusionCauseIds = filter.ExclusionCauseIds;
        }

        public static void SetFilter(ExclusionZntZoneQueryBuilder qb, SyncFilter filter)
        {
            ClearFilter(qb);
            if (filter == null)
                return;

            // Only farm groups and ids to load come from a sync filter; farms, map objects and
            // causes stay cleared.
            if (filter.HaveFarmGroups)
            {
                qb.FarmGroupIds = filter.FarmGroupIds;
            }

            if (filter.HaveIdsToLoad)
            {
                qb.Ids = filter.IdsToLoad;
            }
        }
    }
}
