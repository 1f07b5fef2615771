/*
 * Copies a SecondaryObjectFilter onto a SecondaryObjectQueryBuilder. It first resets the level to
 * FarmGroup and clears the list, sheet and rectangle filters, so a null filter leaves none of them
 * from a previous call.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Common.Map.Secondary
{
    public static class SecondaryObjectFilterHelper
    {
        public static void SetFilter(SecondaryObjectQueryBuilder qb, SecondaryObjectFilter filter)
        {
            qb.Level = RightLinkLevel.FarmGroup;
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.SheetId = null;
            qb.MapObjectIds = null;
            qb.Intersecting = null;
            qb.NotIntersecting = null;
            qb.AssociatedCauses = null;

            if (filter == null)
            {
                return;
            }
            // Setting Level switches the builder's root and map object tables, and throws
            // NotSupportedException for levels other than FarmGroup and Sheet.
            qb.Level = filter.SheetRightLinkLevel;
            if (filter.MapFilter != null && filter.MapFilter.HaveMapObjects)
            {
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }
            // Paramètres de filtres par défaut
            if (filter.DefaultFilterSettings != null)
            {
                // Farm group ids are copied only at FarmGroup level, matching the builder, which
                // filters on FarmGroupId only at that level.
                if (filter.SheetRightLinkLevel == RightLinkLevel.FarmGroup)
                {
                    qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
                }
            }

            if (filter.SheetId != System.Guid.Empty)
            {
                qb.SheetId = filter.SheetId;
            }

            // Paramètre du Web Dal
            if (filter.Ids != null)
            {
                qb.Ids = new List<System.Guid>(filter.Ids);
            }
            // LastLoadedId becomes MinId, so only greater ids are selected; MinId is not cleared
            // above, so an earlier value remains when this one is empty.
            if (!filter.LastLoadedId.IsNullOrEmpty())
            {
                qb.MinId = filter.LastLoadedId;
            }

            // Copied as given, null included; a non-null list makes the builder add the map object
            // and business kind joins.
            qb.AssociatedCauses = filter.AssociatedCauses;

            qb.Intersecting = filter.Intersecting;
            qb.NotIntersecting = filter.NotIntersecting;            
        }
    }
}
