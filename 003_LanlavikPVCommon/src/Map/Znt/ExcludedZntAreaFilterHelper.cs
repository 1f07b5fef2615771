/*
 * Copies filter criteria onto an ExcludedZntAreaQueryBuilder. Each SetFilter overload first clears
 * all seven criteria and then sets only those its filter supplies. A null filter or a reused
 * builder therefore keeps no criteria from an earlier call.
 */
namespace Lanlavik.PV.Common.Map.Znt
{
    public static class ExcludedZntAreaFilterHelper
    {
        public static void ClearFilter(ExcludedZntAreaQueryBuilder qb)
        {
            qb.FarmGroupIds = null;
            qb.FarmIds = null;
            qb.Ids = null;
            qb.MapObjectIds = null;
            qb.PlotIds = null;
            qb.HarvestYearIds = null;
            qb.ZntKindIds = null;
        }

        public static void SetFilter(ExcludedZntAreaQueryBuilder qb, ExcludedZntAreaFilter filter)
        {
            ClearFilter(qb);

            if (filter == null)
                return;

            if (filter.MapFilter != null &&
                filter.MapFilter.MapObjectIds != null)
            {
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }

            if (filter.DefaultFilterSettings != null)
            {
                qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
                // An empty harvest year id leaves HarvestYearIds null instead of a one-item list.
                if (filter.DefaultFilterSettings.HarvestYearId != System.Guid.Empty)
                {
                    qb.HarvestYearIds = new System.Collections.Generic.List<System.Guid>() { filter.DefaultFilterSettings.HarvestYearId };
                }
            }

            // Ids is copied into a new list, while the other lists are shared with the filter
            // object.
            if (filter.Ids != null)
                qb.Ids = new System.Collections.Generic.List<System.Guid>(filter.Ids);

            // PlotIds and ZntKindIds are assigned even when they are null.
            qb.PlotIds = filter.PlotIds;
            qb.ZntKindIds = filter.ZntKindIds;
        }

        public static void SetFilter(ExcludedZntAreaQueryBuilder qb, BusinessFilter.SyncFilter filter)
        {
            ClearFilter(qb);

            if (filter == null)
                return;

            // A SyncFilter sets only farm groups and ids, each gated by its own Have flag.
            if (filter.HaveFarmGroups)
                qb.FarmGroupIds = filter.FarmGroupIds;

            if (filter.HaveIdsToLoad)
                qb.Ids = filter.IdsToLoad;
        }
    }
}
