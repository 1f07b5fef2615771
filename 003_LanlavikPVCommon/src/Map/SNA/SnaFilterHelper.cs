/*
 * Copies the criteria of an SnaFilter onto an SnaQueryBuilder. The builder's ID lists and geometry
 * list are cleared first, so criteria from an earlier filter do not carry over. A null filter
 * returns right after that clearing and leaves SheetId as it was. Single values from the filter
 * are wrapped into one-element lists, because the builder only takes lists.
 */
using System.Linq;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Map.SNA;

namespace Lanlavik.PV.Common.Map.SNA
{
    public static class SnaFilterHelper
    {
        public static void SetFilter(SnaQueryBuilder qb, SnaFilter filter, System.Guid? sheetId = null)
        {
            // Reset
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.FarmIds = null;
            qb.HarvestYearIds = null;
            qb.MapObjectIds = null;
            qb.GeometryBoundings = null;

            // Returning here leaves the cleared lists null, so no filter criteria are passed on
            // from a null filter.
            if (filter == null)
            {
                return;
            }

            // Sheet
            if (Lanlavik.GuidHelper.IsNullOrEmpty(sheetId))
            {
                qb.SheetId = null;
            }
            else
            {
                qb.SheetId = sheetId;
            }

            // Map
            if (filter.MapFilter != null && filter.MapFilter.HaveMapObjects)
            {
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }

            // Default settings
            if (filter.DefaultFilterSettings != null)
            {
                qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;

                // An empty GUID means no harvest year was chosen, and HarvestYearIds then stays
                // null. Otherwise the one ID is wrapped with Yield into a one-element list.
                if (filter.DefaultFilterSettings.HarvestYearId != System.Guid.Empty)
                {
                    qb.HarvestYearIds = filter.DefaultFilterSettings.HarvestYearId.Yield().ToList();
                }
            }

            // Ids
            if (filter.Ids != null)
            {
                qb.Ids = filter.Ids.ToList();
            }

            // Geometry
            if (filter.GeometryBounding.HasValue)
            {
                // The nullable rectangle is unwrapped and stored as a one-element list, because
                // the builder's GeometryBoundings takes a list.
                qb.GeometryBoundings = filter.GeometryBounding.Value.Yield().ToList();
            }
        }
    }
}
