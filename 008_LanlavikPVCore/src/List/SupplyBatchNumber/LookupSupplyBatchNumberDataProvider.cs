namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.List.SupplyBatchNumber;
    using Lanlavik.ServiceModel;
    using Lanlavik.PV.Common.DataProvider;
    using Lanlavik.ComponentModel;

    /// <summary>
    /// Implémentation du fournisseur de données des lots d'approvisionnement
    /// </summary>
    public class LookupSupplyBatchNumberDataProvider : QueryPVDataProviderBase<LookupSupplyBatchNumberDataProvider, System.Guid, LookupSupplyBatchNumber, LookupSupplyBatchNumberFilter>
    {
        /// <summary>
        /// Constructeur statique
        /// </summary>
        static LookupSupplyBatchNumberDataProvider()
        {
            // Query results are cached per session.
            Description.QueryCacheDescription = new QueryCacheDescription<System.Guid, LookupSupplyBatchNumber, LookupSupplyBatchNumberFilter>(ObjectScope.Session);

            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupSupplyBatchNumberFilter publicQuery, LookupSupplyBatchNumberFilter cachedQuery)
        {
            // Cached queries match only when the base comparison, supply and farm group all agree,
            // so lots of one supply or group are never served for another.
            return AreEqualsEvent(publicQuery, cachedQuery)
                & publicQuery.SupplyId.Equals(cachedQuery.SupplyId)
                & publicQuery.FarmGroupId.Equals(cachedQuery.FarmGroupId);
        }

        /// <summary>
        /// Chargement des données de lots d'approvisionnement dont le texte contient la chaîne spécifiée
        /// </summary>        
        /// <param name="query">Paramètres de la requête.</param>
        /// <param name="businessResult">Résultat associé à la requête.</param>
        /// <returns>Données de lots d'approvisionnement.</returns>
        protected override IEnumerable<LookupSupplyBatchNumber> LoadData(LookupSupplyBatchNumberFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            BusinessResult<List<LookupSupplyBatchNumber>> result = ServiceProviderHelper<IInputSupplyBatchNumberService>.Instance.LoadLookup(query);
            // Violations from the service are merged into the caller's result; the value is
            // returned whether or not the call succeeded.
            businessResult.Merge(result);

            return result.Value;
        }
    }
}
