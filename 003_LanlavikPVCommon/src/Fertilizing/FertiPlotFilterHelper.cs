/*
 * Copies the criteria of a FertiPlotFilter onto a FertiPlotQueryBuilder, so that the next Build
 * produces a matching WHERE clause. SetFilterNoSync first calls ResetFilter. It then fills the
 * builder either from the explicit id list or, for other loading levels, from the map filter, the
 * default settings and the list criteria. The builder is changed in place, and its Fields and
 * SortingFields are left as they are.
 */
using Lanlavik.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Common.Fertilizing
{
    public static class FertiPlotFilterHelper
    {
        /// <summary>
        /// Remet au défaut tous les critère de filtrages des épandages
        /// </summary>
        public static void ResetFilter(FertiPlotQueryBuilder qb)
        {
            // A null list means no criterion. For FarmGroupIds and OADFertilizingIds, null also
            // drops the Farm and OADFertilizing joins that a non-empty list forces.
            // GeometryBounding is not reset here.
            qb.Ids = null;
            qb.FarmIds = null;
            qb.FarmGroupIds = null;
            qb.SheetId = null;
            qb.MapObjectIds = null;
            qb.HarvestYearIds = null;
            qb.OnlyWithGeometry = false;
            qb.CityIds = null;
            qb.OADFertilizingIds = null;
            qb.CropIds = null;
            qb.VarietyIds = null;
            qb.MinId = null;
            qb.MinMapObjectId = null;
        }

        public static void SetFilterNoSync(FertiPlotQueryBuilder qb, FertiPlotFilter filter)
        {
            FertiPlotFilterHelper.ResetFilter(qb);

            // Small and Medium loads select rows by id only, and every other criterion of the
            // filter is ignored. filter.Ids must not be null, since ToList throws on null.
            if(filter.LoadingLevel == LoadingLevel.Small || filter.LoadingLevel == LoadingLevel.Medium)
            {
                qb.Ids = filter.Ids.ToList();
            }
            else
            {
                if(filter.MapFilter != null && filter.MapFilter.MapObjectIds.IsNotNullOrEmpty())
                {
                    qb.MapObjectIds = filter.MapFilter.MapObjectIds;
                }

                if (filter.DefaultFilterSettings != null)
                {
                    if (filter.DefaultFilterSettings.FarmIds != null)
                    {
                        // ResetFilter clears FarmIds, so no value from an earlier call
                        // survives when these settings carry none.
                        qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                    }

                    if (filter.DefaultFilterSettings.FarmGroupIds != null)
                    {
                        qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
                    }


                    // The single default harvest year becomes a one-element list; with Guid.Empty,
                    // HarvestYearIds stays null.
                    if (filter.DefaultFilterSettings.HarvestYearId != Guid.Empty)
                    {
                        qb.HarvestYearIds = new List<Guid>() { filter.DefaultFilterSettings.HarvestYearId };
                    }
                }

                // Each list below is assigned by reference and only when it passes
                // IsNotNullOrEmpty, so the builder shares the filter's list object.
                if (filter.CropIds.IsNotNullOrEmpty())
                {
                    qb.CropIds = filter.CropIds;
                }

                if (filter.VarietyIds.IsNotNullOrEmpty())
                {
                    qb.VarietyIds = filter.VarietyIds;
                }

                if (filter.CityIds.IsNotNullOrEmpty())
                {
                    qb.CityIds = filter.CityIds;
                }

                if (filter.OADFertilizingIds.IsNotNullOrEmpty())
                {
                    qb.OADFertilizingIds = filter.OADFertilizingIds;
                }
            }
        }
    }
}
