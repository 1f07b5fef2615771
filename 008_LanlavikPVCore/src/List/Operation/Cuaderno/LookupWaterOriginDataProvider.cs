/*
 * Supplies short-keyed LookupWaterOrigin items to a lookup, loading them through ILoadListService.
 * The static constructor registers a query-cache equality handler that uses only the inherited
 * comparison, so no LookupWaterOriginFilter field beyond what it covers is compared.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;

namespace Lanlavik.PV.Core.List.Operation.Cuaderno
{
    public sealed class LookupWaterOriginDataProvider: QueryPVDataProviderBase<LookupWaterOriginDataProvider,short,LookupWaterOrigin,LookupWaterOriginFilter>
    {
        static LookupWaterOriginDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<short,LookupWaterOrigin,LookupWaterOriginFilter>();
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }
        
        private static bool QueryCacheDescription_AreEqualsEvent(LookupWaterOriginFilter publicQuery, LookupWaterOriginFilter cachedQuery)
        {
            // No filter-specific checks follow. A filter field that alters the service's result
            // would need its own comparison here.
            bool isEqual = AreEqualsEvent(publicQuery, cachedQuery);
            
            return isEqual;
        }
                
        #region Méthodes
        
        /// <summary>
        /// Charge les LookupWaterOrigin filtrés par le paramètre de la requête.
        /// </summary>
        /// <param name="query">Paramètre du LOV LookupWaterOriginFilter.</param>
        /// <param name="businessResult">Notification du résultat des vérifications.</param>
        /// <returns>Collection de LookupWaterOrigin.</returns>
        protected override IEnumerable<LookupWaterOrigin> LoadData(LookupWaterOriginFilter query, out BusinessResult businessResult)
        {
            // The typed result from the service is handed out as the plain BusinessResult, and its
            // Value list is returned as the items.
            BusinessResult<List<LookupWaterOrigin>> brList = this.InstanceOf<ILoadListService>().LoadWaterOrigins(query);
            businessResult = brList;
            return brList.Value;
        }
        
        #endregion
    }
}
