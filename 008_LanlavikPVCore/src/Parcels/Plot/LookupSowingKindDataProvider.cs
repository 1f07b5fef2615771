using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Data provider des Types de semis
    /// </summary>
    public class LookupSowingKindDataProvider : Common.DataProvider.QueryPVDataProviderBase<LookupSowingKindDataProvider, int, LookupSowingKind, LookupSowingKindFilter>
    {
        /// <summary>
        /// Initialise la classe <see cref="LookupSowingKindDataProvider"/>.
        /// </summary>
        static LookupSowingKindDataProvider()
        {
            // Cache : On n'utilise pas LookupFilterBase.Equals car on a parfois besoin des dates
            Description.QueryCacheDescription =
                new QueryCacheDescription<int, LookupSowingKind, LookupSowingKindFilter>(Lanlavik.ComponentModel.ObjectScope.Application);
            // Registered once in the static constructor, so all instances share the
            // application-scoped cache.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Fonction de test d'égalité des filtres pour le cacheing
        /// </summary>
        /// <param name="publicQuery">requête-lookup sur le serveur</param>
        /// <param name="cachedQuery">requête-lookup déjà en cache</param>
        /// <returns></returns>
        /// <remarks>Les types de semis ne dépendant de rien il n'y a rien à comparer ici</remarks>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupSowingKindFilter publicQuery, LookupSowingKindFilter cachedQuery)
        {
            // Every filter counts as equal, so the first loaded list is reused for every later
            // query for the lifetime of the application.
            return true;
        }

        /// <summary>
        /// Méthode de chargement des données.
        /// </summary>
        /// <param name="query">Paramètre de requête.</param>
        /// <param name="businessResult">Résultats des règles fonctionnelles.</param>
        /// <returns>Data load.</returns>
        protected override IEnumerable<LookupSowingKind> LoadData(LookupSowingKindFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // The query is not passed to the service: the full list is always loaded, which is why
            // the cache may ignore the filter.
            BusinessResult<LookupSowingKindCollection> result = ServiceProviderHelper<Core.Parcels.ILoadParcelsService>.Instance.LoadSowingKinds();
            businessResult.Merge(result);

            // Returned even when the result carries violations; the caller must check
            // businessResult.
            return result.Value;
        }
    }
}
