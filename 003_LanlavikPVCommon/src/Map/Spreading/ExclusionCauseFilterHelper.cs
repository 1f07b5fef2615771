/*
 * Moves a business filter onto an ExclusionCauseQueryBuilder. SetFilterNoSync always resets farm
 * group, sheet, geometry and id filters first, then applies the parts every FilterBase carries,
 * and applies sheet, geometry and business kind settings only when the filter is an
 * ExclusionCauseFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.IC.Common;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Spreading
{
    public static class ExclusionCauseFilterHelper
    {
        public static void ResetFilter(ExclusionCauseQueryBuilder qb)
        {
            qb.FarmGroupNull = false;
            qb.FarmGroupIds = null;
            qb.SheetId = null;
            qb.GeometryBounding = null;
            qb.Ids = null;
        }

        public static void SetFilterNoSync(ExclusionCauseQueryBuilder qb, FilterBase filter)
        {
            ResetFilter(qb);

            // A null filter leaves the builder in its reset state.
            if (filter == null)
            {
                return;
            }
            SetFilterBasePartNoSync(qb, filter);
            // Any other FilterBase subtype stops here, with only the base part applied.
            ExclusionCauseFilter filter_ExclusionCause = filter as ExclusionCauseFilter;
            if (filter_ExclusionCause == null)
            {
                return;
            }
            SetFilterPlotPartNoSync(qb, filter_ExclusionCause);
        }

        private static void SetFilterBasePartNoSync(ExclusionCauseQueryBuilder qb, FilterBase filter)
        {
            // Only a non-null, non-empty list is copied; otherwise MapObjectIds keeps its current
            // value.
            if (filter.MapFilter.MapObjectIds != null && filter.MapFilter.MapObjectIds.Count > 0) //specific plots
            {
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }
            if (filter.DefaultFilterSettings != null)
            {
                qb.FarmGroupNull = false;
                qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
            }
            // Ids ends up null when the filter has none, or as a new list copied from the filter's
            // sequence.
            List<Guid> ids = null;
            if (filter.Ids != null)
            {
                ids = filter.Ids.ToList();
            }
            qb.Ids = ids;
        }

        private static void SetFilterPlotPartNoSync(ExclusionCauseQueryBuilder qb, ExclusionCauseFilter filter)
        {
            qb.SheetId = filter.SheetId;
            qb.GeometryBounding = filter.GeometryBounding;
            qb.ObjectBusinessKindIds = filter.ObjectBusinessKindIds;
        }
    }
}
