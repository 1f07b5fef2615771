/*
 * Copies a SpreadingUnitFilter onto a SpreadingUnitQueryBuilder. It first resets every builder
 * filter property it later sets, so a reused builder keeps nothing from the last call. The filter
 * is used without a null check. Sentinel entries are turned into flags: int.MaxValue in
 * CulturalPracticeIds and NoneValueGuidId in LandLenderIds become the matching *Null flag and are
 * taken out of the copied list.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Map.Spreading
{
    public static class SpreadingUnitFilterHelper
    {
        public static void SetFilter(SpreadingUnitQueryBuilder qb, SpreadingUnitFilter filter, Guid? sheetId = null)
        {
            qb.CityIds = null;
            qb.FarmGroupIds = null;
            qb.Ids = null;
            qb.FarmIds = null;
            qb.SheetId = null;
            qb.CulturalPracticeIds = null;
            qb.CulturalPracticeNull = false;
            qb.Area = null;
            qb.LandLenderIds = null;
            qb.LandLenderNull = false;
            qb.MapObjectIds = null;
            qb.GrassingGap = null;
            qb.Abilities = null;

            if (!filter.CityIds.IsNullOrEmpty())
            {
                qb.CityIds = filter.CityIds;
            }

            if (!Lanlavik.GuidHelper.IsNullOrEmpty(sheetId))
            {
                qb.SheetId = sheetId;
            }
            if (filter.DefaultFilterSettings != null)
            {
                qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
            }
            // The list is passed by reference whenever it is non-null. Ids and the lookup lists
            // are copied only when IsNullOrEmpty reports them as filled.
            if (filter.MapFilter != null && filter.MapFilter.MapObjectIds != null)
            {
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }
            if (!filter.Ids.IsNullOrEmpty())
            {
                qb.Ids = new List<Guid>(filter.Ids);
            }
            if (filter.Area != null)
            {
                qb.Area = filter.Area;
            }
            if (!filter.CulturalPracticeIds.IsNullOrEmpty())
            {
                // A new List is a copy, so the Remove below changes only the builder's list and
                // not the filter's collection.
                qb.CulturalPracticeIds = new List<int>(filter.CulturalPracticeIds);
                // For example, [3, int.MaxValue] gives CulturalPracticeIds [3] and
                // CulturalPracticeNull true. [int.MaxValue] alone gives an empty list and the flag
                // set.
                if (filter.CulturalPracticeIds.Contains(int.MaxValue))
                {
                    qb.CulturalPracticeNull = true;
                    qb.CulturalPracticeIds.Remove(int.MaxValue);
                }
            }

            if (!filter.LandLenderIds.IsNullOrEmpty())
            {
                qb.LandLenderIds = new List<Guid>(filter.LandLenderIds);
                // Same sentinel handling as cultural practices: NoneValueGuidId sets
                // LandLenderNull and is removed from the copied list only.
                if (filter.LandLenderIds.Contains(PV.Common.Lookup.LookupFilterBase.NoneValueGuidId))
                {
                    qb.LandLenderNull = true;
                    qb.LandLenderIds.Remove(PV.Common.Lookup.LookupFilterBase.NoneValueGuidId);
                }
            }

            if (filter.HavingGrassingGap.HasValue)
            {
                // Yes maps to true and any other value to false. A filter with no value leaves
                // GrassingGap null, so no grassing-gap condition is written.
                qb.GrassingGap = filter.HavingGrassingGap == HavingGrassingGaps.Yes;
            }

            if(filter.Abilities.IsNotNullOrEmpty())
                qb.Abilities = filter.Abilities;
        }
    }
}
