/*
 * Copies a PlantedGrapeFilter's criteria onto a PlantedGrapeQueryBuilder after clearing every
 * criterion, so nothing from a previous filter survives and a null filter leaves the builder
 * cleared.
 */
using System.Linq;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public static class PlantedGrapeFilterHelper
    {
        /// <summary>
        /// Ids and PlotIds are copied into new lists, while the other collections are assigned as
        /// the same instances the filter holds. OnlyWithGeometry is reset to false here and never
        /// set from the filter.
        /// </summary>
        public static void SetFilter(PlantedGrapeQueryBuilder qb, PlantedGrapeFilter filter)
        {
            qb.Ids = null;
            qb.FarmIds = null;
            qb.HarvestYearIds = null;
            qb.MapObjectIds = null;
            qb.PlotIds = null;
            qb.PlotArea = null;
            qb.PlotIsletIds = null;
            qb.PlotCityIds = null;
            qb.PlotDate = null;
            qb.PlotCropIds = null;
            qb.PlotPACCropIds = null;
            qb.PlotVarietyIds = null;
            qb.PlotOADFertilizingIds = null;
            qb.PlotSpecificationIds = null;
            qb.OnlyWithGeometry = false;
            qb.PlotSupportIds = null;

            if (filter == null)
            {
                return;
            }

            if (filter.Ids != null)
            {
                qb.Ids = filter.Ids.ToList();
            }

            if (filter.PlotIds != null)
            {
                qb.PlotIds = filter.PlotIds.ToList();
            }

            qb.PlotArea = filter.PlotArea;
            qb.PlotIsletIds = filter.PlotIsletIds;
            qb.PlotCityIds = filter.PlotCityIds;
            qb.PlotDate = filter.PlotDate;
            qb.PlotCropIds = filter.PlotCropIds;
            qb.PlotPACCropIds = filter.PlotPACCropIds;
            qb.PlotVarietyIds = filter.PlotVarietyIds;
            qb.PlotOADFertilizingIds = filter.PlotOADFertilizingIds;
            // This criterion is in the reset list above, so a null filter leaves it cleared.
            qb.PlotSpecificationIds = filter.PlotSpecificationIds;
            qb.PlotSupportIds = filter.PlotSupportIds;

            // Map objects apply only when the map filter both has a list and reports
            // HaveMapObjects; otherwise MapObjectIds stays null from the reset.
            if (filter.MapFilter.MapObjectIds != null && filter.MapFilter.HaveMapObjects)
            {
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }

            // Without default settings, FarmIds and HarvestYearIds stay null. A HarvestYearId
            // equal to Guid.Empty also leaves HarvestYearIds null; any other value becomes a
            // one-item list.
            if (filter.DefaultFilterSettings != null)
            {
                qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                if (!Lanlavik.GuidHelper.IsEqual(filter.DefaultFilterSettings.HarvestYearId, System.Guid.Empty))
                {
                    qb.HarvestYearIds = new System.Collections.Generic.List<System.Guid> { filter.DefaultFilterSettings.HarvestYearId };
                }
            }
        }
    }
}
