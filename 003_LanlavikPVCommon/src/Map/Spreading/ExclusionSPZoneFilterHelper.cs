/*
 * Resets the farm, exclusion cause, id and kind filters of an ExclusionSPZoneQueryBuilder, then,
 * when a filter is given, sets the sheet id and copies those four filters from it.
 */
using System;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Spreading
{
    public static class ExclusionSPZoneFilterHelper
    {
        public static void SetFilter(ExclusionSPZoneQueryBuilder qb, ExclusionSPZoneFilter filter, Guid? sheetId = null)
        {
            qb.ExclusionCauseIds = null;
            qb.FarmIds = null;
            qb.Ids = null;
            qb.SpeKindIds = null;

            // With a null filter only the four lists are cleared; SheetId keeps whatever value it
            // had.
            if (filter == null)
            {
                return;
            }

            // A sheet id that GuidHelper reports null or empty clears the sheet filter rather than
            // filtering on it.
            if (GuidHelper.IsNullOrEmpty(sheetId))
            {
                qb.SheetId = null;
            }
            else
            {
                qb.SheetId = sheetId;
            }
            if (filter.DefaultFilterSettings != null)
            {
                qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
            }

            qb.ExclusionCauseIds = filter.ExclusionCauseIds;
            if (filter.Ids != null)
            {
                qb.Ids = filter.Ids.ToList();
            }
            qb.SpeKindIds = filter.SpeKindIds;
        }
    }
}
