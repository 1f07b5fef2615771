/*
 * Translates a FilterBase and an optional sheet id into the filter properties of a
 * ZDHQueryBuilder. With an id-level sync filter, farm groups and ids to load come from the sync
 * filter. Otherwise the default settings give farms, farm groups and harvest year, and the
 * filter's own ids are copied. Map object ids and the sheet id apply on either route.
 */
using System.Linq;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.ZDH
{
    public static class ZdhFilterHelper
    {
        public static void SetFilter(ZDHQueryBuilder qb, FilterBase filter, System.Guid? sheetId = null)
        {
            // All filter values are reset so nothing is kept from an earlier call, even when
            // filter is null.
            qb.FarmIds = null;
            qb.Ids = null;
            qb.MapObjectIds = null;
            qb.FarmGroupIds = null;
            qb.HarvestYearIds = null;
            qb.SheetId = null;
            // A null filter returns before the sheet id is looked at, so the sheet restriction is
            // dropped as well.
            if (filter == null)
                return;

            
            if (sheetId.IsNullOrEmpty())
            {
                qb.SheetId = null;
            }
            else
            {
                qb.SheetId = sheetId.Value;
            }

            // An empty map object list is treated like no list, leaving that filter off.
            if (filter.MapFilter.MapObjectIds != null && filter.MapFilter.MapObjectIds.Count > 0)
            {
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }
            
            if (filter.FilterInfoLevels == FilterInfoLevels.FilterInfoIds && filter.SyncFilter != null)
            {
                if (filter.SyncFilter.HaveFarmGroups)
                {
                    qb.FarmGroupIds = filter.SyncFilter.FarmGroupIds;
                }

                if (filter.SyncFilter.HaveIdsToLoad)
                {
                    qb.Ids = filter.SyncFilter.IdsToLoad;
                }
            }
            else
            {
                if (filter.DefaultFilterSettings != null)
                {
                    qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                    qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
                    // An empty harvest year id leaves the harvest year filter off.
                    if (filter.DefaultFilterSettings.HarvestYearId != System.Guid.Empty)
                        qb.HarvestYearIds = new System.Collections.Generic.List<System.Guid> { filter.DefaultFilterSettings.HarvestYearId };
                }

                if (filter.Ids != null)
                {
                    qb.Ids = filter.Ids.ToList();
                }
            }
        }
    }
}
