using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Fertilizing
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    /// <summary>
    /// Classe qui a pour but de cacher les méthodes statiques lors des initialisations des structures fertilisation dans le but de pouvoir les <see cref="Lanlavik.DebugCode.AutoMock">mocker</see>.
    /// </summary>
    public class FertiInitHelperService
    {
        /// <summary>
        /// Lives as long as the helper instance; a plain List searched linearly.
        /// </summary>
        private readonly List<FertiDefaultValuesItem> _fertiDefaultValuesCache = new List<FertiDefaultValuesItem>();

        /// <summary>
        /// Chercher les valeurs par défaut d'une commune
        /// </summary>
        /// <param name="cityId">Identifiant de la commune.</param>
        /// <param name="harvestYearId">Identifiant de l'année culturale.</param>
        public FertiDefaultValues GetFertiDefaultValues(string cityId, Guid harvestYearId)
        {
            // The cache is searched before loading, so each city and harvest year pair reaches the
            // data layer at most once per instance.
            var existing = _fertiDefaultValuesCache.FirstOrDefault(fdvc => fdvc.CityId == cityId && fdvc.HarvestYearId == harvestYearId);
            if (existing != null)
                return existing.FertiDefaultValues;

            var br = FertiDefaultValuesDalService.Load(new FertiDefaultValuesFilter()
            {
                CityId = new Guid(cityId),
                DefaultFilterSettings = new DefaultFilterSettings() { HarvestYearId = harvestYearId }
            });
            FertiDefaultValues result = null;
            if (br.IsSuccess)
                result = br.Value.FirstOrDefault();

            // A null result, from a failure or no matching rows, is cached too, so a miss is never
            // reloaded for that pair.
            _fertiDefaultValuesCache.Add(new FertiDefaultValuesItem()
            {
                CityId = cityId,
                HarvestYearId = harvestYearId,
                FertiDefaultValues = result
            });
            return result;
        }

		/// <summary>
		/// Permet de récupérer la date de destruction d'une parcelle si il s'agit d'une prairie
		/// </summary>
		/// <param name="previousPlot">Parcelle de l'annee N-1.</param>
		/// <param name="harvestYear">Récolte de l'année N.</param>
		/// <param name="previousLookupCrop">Culture la plus récente</param>
		/// <param name="mainFormulaNCode">Code de la formule principale.</param>
		/// <returns>Date de destruction de la parcelle</returns>
		public static DateTime? GetPreviousDestructionDate(Plot previousPlot, int harvestYear, LookupCrop previousLookupCrop, string mainFormulaNCode)
        {
            // Window runs from 1 September three years before harvest to 31 August after it;
            // harvest 2024 gives 2021-09-01 to 2025-08-31, compared by date only.
            var minDate = new DateTime(harvestYear - 3, 9, 1);
            var maxDate = new DateTime(harvestYear + 1, 8, 31);

            if (previousPlot != null
                && previousPlot.PlotCrop.DestructionDate.IsGreaterThanOrEqualTo(minDate, DateComparisonType.DateOnly)
                && previousPlot.PlotCrop.DestructionDate.IsLessThanOrEqualTo(maxDate, DateComparisonType.DateOnly))
            {
                // vérifier que la culture est une prairie
                var prairieFertiCropCodes = new List<string> { "PPERM", "PTEMP", "JACH1", "JACH2" };
                // Only grassland and fallow crop codes count, and the grassland-break main formula
                // never yields a date here.
                if (previousLookupCrop != null && prairieFertiCropCodes.Contains(previousLookupCrop.FertiCropCode) && mainFormulaNCode != FertiMainFormulaCode.F_X_GBRET_PRAIRIE)
                    return previousPlot.PlotCrop.DestructionDate;
            }
            return null;
        }

		/// <summary>
		/// Permet de récupérer la date de destruction d'une parcelle si il s'agit d'une prairie
		/// </summary>
		/// <param name="previousFertiPlot">Parcelle de l'annee N-1.</param>
		/// <param name="penultimatePlot">Avant-Parcelle de l'annee N-1.</param>
		/// <param name="penultimateLookupCrop">Avant-Culture la plus récente</param>
		/// <param name="mainFormulaNCode">Code de la formule principale.</param>
		/// <returns>Date de destruction de la parcelle</returns>
		public static DateTime? GetPenultimateDestructionDate(FertiPlot previousFertiPlot, Plot penultimatePlot, LookupCrop penultimateLookupCrop, string mainFormulaNCode)
        {
            // Returns a date only when the penultimate crop is grassland or fallow and the formula
            // is not the grassland-break one; unlike the previous-plot check, no date window
            // applies.
            var prairieFertiCropCodes = new List<string> { "PPERM", "PTEMP", "JACH1", "JACH2" };
            if (penultimateLookupCrop == null
                || !prairieFertiCropCodes.Contains(penultimateLookupCrop.FertiCropCode)
                || mainFormulaNCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE)
                return null;
            // The N-1 ferti plot's stored destruction date wins over the penultimate plot's own
            // crop date, even when that stored date is null.
            if (previousFertiPlot != null)
                return previousFertiPlot.FertiPlotDescription.PreviousDestructionDate;
            if (penultimatePlot != null)
                return penultimatePlot.PlotCrop.DestructionDate;
            return null;
        }
    }

    public class FertiDefaultValuesItem
    {
        public string CityId { get; set; }
        public Guid HarvestYearId { get; set; }
        public FertiDefaultValues FertiDefaultValues { get; set; }
    }
}
