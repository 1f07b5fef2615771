/*
 * Supplies short-keyed LookupRenewableEnergy items to a lookup, loading them through
 * ILoadListService. Its static constructor registers a query-cache equality handler. That handler
 * relies only on the inherited comparison, so no LookupRenewableEnergyFilter field beyond what it
 * covers is checked.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;

namespace Lanlavik.PV.Core.List.Operation.Cuaderno
{
    public sealed class LookupRenewableEnergyDataProvider: QueryPVDataProviderBase<LookupRenewableEnergyDataProvider,short,LookupRenewableEnergy,LookupRenewableEnergyFilter>
    {
        static LookupRenewableEnergyDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<short,LookupRenewableEnergy,LookupRenewableEnergyFilter>();
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }
        
        private static bool QueryCacheDescription_AreEqualsEvent(LookupRenewableEnergyFilter publicQuery, LookupRenewableEnergyFilter cachedQuery)
        {
            // No filter-specific checks follow. A filter field that changes what the service
            // returns would need a comparison here to tell such queries apart.
            bool isEqual = AreEqualsEvent(publicQuery, cachedQuery);
            
            return isEqual;
        }
                
        #region Méthodes
        
        /// <summary>
        /// Charge les LookupRenewableEnergy filtrés par le paramètre de la requête.
        /// </summary>
        /// <param name="query">Paramètre du LOV LookupRenewableEnergyFilter.</param>
        /// <param name="businessResult">Notification du résultat des vérifications.</param>
        /// <returns>Collection de LookupRenewableEnergy.</returns>
        protected override IEnumerable<LookupRenewableEnergy> LoadData(LookupRenewableEnergyFilter query, out BusinessResult businessResult)
        {
            // The service returns a typed result. It is passed out as the plain BusinessResult,
            // and its Value list becomes the returned collection.
            BusinessResult<List<LookupRenewableEnergy>> brList = this.InstanceOf<ILoadListService>().LoadRenewableEnergies(query);
            businessResult = brList;
            return brList.Value;
        }
        
        #endregion
    }
}
