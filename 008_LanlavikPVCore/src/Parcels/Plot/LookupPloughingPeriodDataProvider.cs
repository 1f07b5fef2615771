using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Data provider des Périodes de labourr
    /// </summary>
    public class LookupPloughingPeriodDataProvider : Common.DataProvider.QueryPVDataProviderBase<LookupPloughingPeriodDataProvider, short, LookupPloughingPeriod, LookupPloughingPeriodFilter>
    {
        /// <summary>
        /// Initialise la classe <see cref="LookupPloughingPeriodDataProvider"/>.
        /// </summary>
        static LookupPloughingPeriodDataProvider()
        {
            // Cache : On n'utilise pas LookupFilterBase.Equals car on a parfois besoin des dates
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupPloughingPeriod, LookupPloughingPeriodFilter>(Lanlavik.ComponentModel.ObjectScope.Application);
            // Registered once in the static constructor, so every instance shares the
            // application-wide cache and this equality rule.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Fonction de test d'égalité des filtres pour le cacheing
        /// </summary>
        /// <param name="publicQuery">requête-lookup sur le serveur</param>
        /// <param name="cachedQuery">requête-lookup déjà en cache</param>
        /// <returns></returns>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupPloughingPeriodFilter publicQuery, LookupPloughingPeriodFilter cachedQuery)
        {
            // The base comparison decides first; HarvestYearId is only compared when the base
            // already considers the filters equal.
            bool areEquals = Common.DataProvider.QueryPVDataProviderBase<LookupPloughingPeriodDataProvider, short, LookupPloughingPeriod, LookupPloughingPeriodFilter>.AreEqualsEvent(publicQuery, cachedQuery);

            if (areEquals)
            {
                // Periods depend on the harvest year, so cached results for another year are never
                // reused.
                areEquals = publicQuery.HarvestYearId == cachedQuery.HarvestYearId;
            }

            return areEquals;
        }

        /// <summary>
        /// Méthode de chargement des données.
        /// </summary>
        /// <param name="query">Paramètre de requête.</param>
        /// <param name="businessResult">Résultats des règles fonctionnelles.</param>
        /// <returns>Data load.</returns>
        protected override IEnumerable<LookupPloughingPeriod> LoadData(LookupPloughingPeriodFilter query, out BusinessResult businessResult)
        {
            // Starts empty and takes the violations of the service call through Merge.
            businessResult = new BusinessResult();

            BusinessResult<List<LookupPloughingPeriod>> result = ServiceProviderHelper<Core.List.PACList.ILoadPACListService>.Instance.LoadPloughingPeriod(query);
            businessResult.Merge(result);

            // Returned even when the result carries violations; callers must check businessResult.
            return result.Value;
        }
    }
}
