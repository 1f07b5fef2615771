/*
 * Supplies LookupSpreadingUnit entities, keyed by Guid, by calling the map service's
 * LoadSpreadingUnits with the filter. The static constructor installs a client-scoped query cache
 * and an equality handler. A cached query is reused only when the general AreEqualsEvent check
 * passes and the FarmIds lists match. LoadData returns the service values and passes the service
 * outcome back through a new BusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class LookupSpreadingUnitDataProvider : QueryPVDataProviderBase<LookupSpreadingUnitDataProvider, Guid, LookupSpreadingUnit, LookupSpreadingUnitFilter>
    {
        static LookupSpreadingUnitDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupSpreadingUnit, LookupSpreadingUnitFilter>(ComponentModel.ObjectScope.Client);
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupSpreadingUnitFilter>(QueryCacheDescription_AreEqualsEvent);
        }

        private static bool QueryCacheDescription_AreEqualsEvent(PV.Common.Map.Spreading.LookupSpreadingUnitFilter publicQuery, PV.Common.Map.Spreading.LookupSpreadingUnitFilter cachedQuery)
        {
            // Both checks must pass: if FarmIds were ignored, a query for other farms could be
            // answered from a cache entry filled for different farms.
            bool areEqual = AreEqualsEvent(publicQuery, cachedQuery) && EqualsHelper<Guid>.AreEquals(publicQuery.FarmIds, cachedQuery.FarmIds);
            return areEqual;
        }

        protected override IEnumerable<LookupSpreadingUnit> LoadData(LookupSpreadingUnitFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            var result = ServiceProviderHelper<Map.ILoadMapService>.Instance.LoadSpreadingUnits(query);
            // The service result is merged into the out BusinessResult for the caller to inspect,
            // and result.Value is returned without any check here.
            businessResult.Merge(result);

            return result.Value;
        }
    }
}
