/*
 * Resets the filters of an ExclusionZoneQueryBuilder and refills them from an ExclusionZoneFilter
 * and an optional sheet id. The filter follows one of two paths: at the Ids info level with a
 * SyncFilter, only farm groups and ids come from the SyncFilter; otherwise they come from default
 * settings and the filter's own lists.
 */
using System;
using System.Linq;

using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Spreading
{
    public static class ExclusionZoneFilterHelper
    {
        public static void SetFilter(ExclusionZoneQueryBuilder qb, ExclusionZoneFilter filter, Guid? sheetId = null)
        {
            qb.ExclusionCauseIds = null;
            qb.FarmGroupIds = null;
            qb.FarmIds = null;
            qb.Ids = null;
            qb.SpeKindIds = null;
            qb.SheetId = null;

            // A null filter leaves every reset value in place, including a null SheetId.
            if (filter == null)
            {
                return;
            }

            if (GuidHelper.IsNullOrEmpty(sheetId))
            {
                qb.SheetId = null;
            }
            else
            {
                qb.SheetId = sheetId;
            }

            // In this branch each value is taken only when the SyncFilter's Have flag is set; farm
            // ids, causes and kinds stay null.
            if (filter.FilterInfoLevels == FilterInfoLevels.Ids && filter.SyncFilter != null) //No Sync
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
                }

                qb.ExclusionCauseIds = filter.ExclusionCauseIds;
                // Ids stays null when the filter has none; otherwise it is a new list copied from
                // the filter's sequence.
                System.Collections.Generic.List<Guid> ids = null;
                if (filter.Ids != null)
                {
                    ids = filter.Ids.ToList();
                }
                qb.Ids = ids;
                qb.SpeKindIds = filter.SpeKindIds;
            }
        }
    }
}
