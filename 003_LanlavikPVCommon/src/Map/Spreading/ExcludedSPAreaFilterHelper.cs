/*
 * Moves a business filter's restrictions onto an ExcludedSPAreaQueryBuilder. SetFilter clears the
 * farm, farm group, id, spreading unit and sheet filters, sets the sheet id unless GuidHelper
 * reports it null or empty, and then copies map objects, default farm settings, kinds, ids and
 * spreading units from the filter.
 */
using System;
using System.Linq;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Spreading
{
    public static class ExcludedSPAreaFilterHelper
    {
        public static void ClearFilter(ExcludedSPAreaQueryBuilder qb)
        {
            qb.FarmGroupIds = null;
            qb.FarmIds = null;
            qb.Ids = null;
            qb.SpreadingUnitIds = null;
            qb.SheetId = null;
        }

        public static void SetFilter(ExcludedSPAreaQueryBuilder qb, ExcludedSPAreaFilter filter, Guid? sheetId)
        {
            ClearFilter(qb);
            if (!GuidHelper.IsNullOrEmpty(sheetId))
            {
                qb.SheetId = sheetId;
            }
            if (filter.MapFilter != null && filter.MapFilter.MapObjectIds != null)
            {
                //specific plots
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }
            if (filter.DefaultFilterSettings != null)
            {
                qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
            }
            qb.SPEKindIds = filter.SpeKindIds;
            if (filter.Ids != null)
            {
                // ToList builds a new list, so later changes to the filter's sequence do not reach
                // the builder.
                qb.Ids = filter.Ids.ToList();
            }
            qb.SpreadingUnitIds = filter.SpreadingUnitIds;
        }
    }
}
