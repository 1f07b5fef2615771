/*
 * Copies the criteria of an ExcludedAreaFilter and an optional sheet id onto an
 * ExcludedAreaQueryBuilder. SetFilter starts with ClearFilter, so any property the new filter does
 * not set is null instead of left over from an earlier call. This includes the MinPlotId and
 * MinMapObjectId paging keys.
 */
using System;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Spreading
{
    public static class ExcludedAreaFilterHelper
    {
        public static void ClearFilter(ExcludedAreaQueryBuilder qb)
        {
            qb.FarmGroupIds = null;
            qb.FarmIds = null;
            qb.Ids = null;
            qb.HarvestYearIds = null;
            qb.SpeKindIds = null;
            qb.PlotIds = null;
            qb.MinPlotId = null;
            qb.SheetId = null;
            qb.MapObjectIds = null;
            qb.MinMapObjectId = null;
        }
        
        public static void SetFilter(ExcludedAreaQueryBuilder qb, ExcludedAreaFilter filter, Guid? sheetId = null)
        {
            ClearFilter(qb);
            // The sheet id is applied before the null-filter return, so a call with only a sheet
            // id still restricts by sheet.
            if (!sheetId.IsNullOrEmpty())
            {
                qb.SheetId = sheetId;
            }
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
                // An empty harvest year id leaves the harvest year filter off.
                if (filter.DefaultFilterSettings.HarvestYearId != Guid.Empty)
                    qb.HarvestYearIds = filter.DefaultFilterSettings.HarvestYearId.Yield().ToList();
            }

            qb.SpeKindIds = filter.SpeKindIds;
            if (filter.Ids != null)
            {
                // ToList gives the builder a new list, whereas the map object, farm and kind lists
                // are assigned directly.
                qb.Ids = filter.Ids.ToList();
            }
            if (filter.PlotIds != null)
            {
                qb.PlotIds = filter.PlotIds.ToList();
            }
        }
    }
}
