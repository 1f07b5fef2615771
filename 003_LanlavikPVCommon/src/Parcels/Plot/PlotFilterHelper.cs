using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// Helpers fonctionnels concernant le filtrage des <see cref="Plot"/>.
    /// </summary>
    public static class PlotFilterHelper
    {
        /// <summary>
        /// Réinitialise les valeurs représentant la définition d'un filtre pour un construction de requête sur les parcelles.
        /// </summary>
        /// <remarks>
        /// Initialise notamment les valeurs par défaut de <see cref="PlotQueryBuilder"/>.
        /// </remarks>
        /// <param name="qb"><see cref="PlotQueryBuilder"/> dont le filtre va être réinitialisé.</param>
        public static void ResetFilter(PlotQueryBuilder qb)
        {
            qb.Ids = null;
            qb.FarmIds = null;
            qb.FarmGroupIds = null;
            qb.Date = null;
            qb.SheetId = null;
            qb.MapObjectIds = null;
            qb.HarvestYearIds = null;
            qb.OnlyWithGeometry = false;
            qb.BlockNumbers = null;
            qb.CityIds = null;
            qb.OADFertilizingIds = null;
            qb.CropIds = null;
            qb.PACCropIds = null;
            qb.VarietyIds = null;
            qb.IsletIds = null;
            qb.MinId = null;
            qb.MinMapObjectId = null;
            qb.AssociatedSpecificationPlotPACIds = null;
            qb.AssociatedSpecificationPlotPACNull = false;
            qb.SpecificationIds = null;
            qb.SupportIds = null;
            // The default includes every plot kind, forecast plots among them. The later steps
            // only narrow this set with &=, and never widen it.
            qb.Kinds = PVPlotKinds.All; // Sélection de tout les types de parcelles par défaut, y compris prévisionnelles
            qb.CropCycleComplete = false;
        }

        /// <summary>
        /// Initialise un filtre d'un <see cref="PlotQueryBuilder"/> à partir d'un <see cref="FilterBase"/> sans Sync.
        /// </summary>
        /// <remarks>
        /// Réinitialise le filtre d'abord à l'aide de la méthode <see cref="ResetFilter(PlotQueryBuilder)"/>
        /// </remarks>
        /// <param name="qb"><see cref="PlotQueryBuilder"/> à initialiser</param>
        /// <param name="filter">Filtre utilisé pour l'initialisation du filtre de <paramref name="qb"/></param>
        public static void SetFilterNoSync(PlotQueryBuilder qb, FilterBase filter)
        {
            // The builder is reset first, so values from a previous filter cannot survive. Without
            // it, a list set earlier would stay set when the new filter's list is empty.
            ResetFilter(qb);

            SetFilterBasePartNoSync(qb, filter);

            var plotFilter = filter as PlotFilter;
            if (plotFilter == null)
            {
                return;
            }
            SetFilterPlotPartNoSync(qb, plotFilter);
        }

        private static void SetFilterBasePartNoSync(PlotQueryBuilder qb, FilterBase filter)
        {
            // At Id or Label loading level only the explicit Ids apply. The map, farm and harvest
            // year settings are ignored entirely.
            if (filter.LoadingLevel == LoadingLevel.Id || filter.LoadingLevel == LoadingLevel.Label)
            {
                qb.Ids = filter.Ids.ToList();
            }
            else
            {
                if (filter.MapFilter != null)
                {
                    if (filter.MapFilter.MapObjectIds.IsNotNullOrEmpty())
                    {
                        qb.MapObjectIds = filter.MapFilter.MapObjectIds;
                    }
                    else if (!filter.MapFilter.LoadTrace)
                    {
                        // When nothing is selected on the map and traces are not requested, trace
                        // plots are removed from the kinds.
                        qb.Kinds &= ~PVPlotKinds.Trace; // On désactive le filtrage sur les traces car pas de sélection sur la carte
                    }
                }
                if (filter.DefaultFilterSettings != null)
                {
                    // FarmIds takes precedence over FarmGroupIds, so the two are never both set
                    // from these settings.
                    if (filter.DefaultFilterSettings.FarmIds != null)
                    {
                        qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                    }
                    else if (filter.DefaultFilterSettings.FarmGroupIds != null)
                    {
                        qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
                    }
                    // Guid.Empty stands for no harvest year, so nothing is filtered on it.
                    if (filter.DefaultFilterSettings.HarvestYearId != Guid.Empty)
                    {
                        qb.HarvestYearIds = new List<Guid> { filter.DefaultFilterSettings.HarvestYearId };
                    }
                }
            }
        }

        private static void SetFilterPlotPartNoSync(PlotQueryBuilder qb, PlotFilter filter)
        {
            if (filter.CropIds.IsNotNullOrEmpty())
            {
                qb.CropIds = filter.CropIds;
            }
            if (filter.VarietyIds.IsNotNullOrEmpty())
            {
                qb.VarietyIds = filter.VarietyIds;
            }
            if (filter.IsletIds.IsNotNullOrEmpty())
            {
                qb.IsletIds = filter.IsletIds;
            }
            if (filter.CityIds.IsNotNullOrEmpty())
            {
                qb.CityIds = filter.CityIds;
            }
            if (filter.OADFertilizingIds.IsNotNullOrEmpty())
            {
                qb.OADFertilizingIds = filter.OADFertilizingIds;
            }
            if (filter.PACCropIds.IsNotNullOrEmpty())
            {
                qb.PACCropIds = filter.PACCropIds;
            }
            if (filter.SpecificationIds.IsNotNullOrEmpty())
            {
                qb.SpecificationIds = filter.SpecificationIds;
            }
            if (filter.PlotFilterSettings.HaveKinds())
            {
                // The filter's kinds are intersected with the current set. Kinds already removed,
                // such as traces, stay removed.
                qb.Kinds &= filter.PlotFilterSettings.GetKinds();
            }
            if (filter.PlotFilterSettings.DateToday == PlotFilterSettings.DateTodayEnum.Today || filter.PlotFilterSettings.FilterDate.HasValue)
            {
                // Today uses the local date at midnight, which takes precedence over any explicit
                // FilterDate.
                qb.Date = filter.PlotFilterSettings.DateToday == PlotFilterSettings.DateTodayEnum.Today ? DateTime.Now.Date : filter.PlotFilterSettings.FilterDate;
            }

            // Unlike the list filters, Area, OnlyWithGeometry, CropCycleComplete and SupportIds
            // are copied as they are, including null or an empty list.
            qb.Area = filter.Area;

            if (!string.IsNullOrEmpty(filter.BlockNumber))
            {
                qb.BlockNumbers = new[] {filter.BlockNumber};
            }

            qb.OnlyWithGeometry = filter.OnlyWithGeometry;
            qb.CropCycleComplete = filter.CropCycleComplete;
            qb.SupportIds = filter.SupportIds;
        }
    }
}
