using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>Sets the conditions of a soil analysis query from the filter of a map load or legend.</summary>
    public static class SoilAnalysisFilterHelper
    {
        /// <summary>
        /// Resets every condition, then keeps the analyses of the filter's map objects, of the farm groups of its default
        /// filter settings (only those: analyses of no farm group are left out), of the sheet (none when null or empty)
        /// and of the ids asked for.
        /// </summary>
        public static void SetFilter(SoilAnalysisQueryBuilder qb, SoilAnalysisFilter filter, Guid? sheetId)
        {
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.FarmGroupNull = false;
            qb.SheetId = null;
            qb.MapObjectIds = null;

            if (sheetId != null && sheetId != Guid.Empty)
            {
                qb.SheetId = sheetId;
            }

            if (filter == null)
            {
                return;
            }
            if (filter.MapFilter != null && filter.MapFilter.HaveMapObjects)
            {
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }
            if (filter.DefaultFilterSettings != null)
            {
                qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
            }
            if (filter.Ids != null)
            {
                qb.Ids = new List<Guid>(filter.Ids);
            }
        }
    }
}
