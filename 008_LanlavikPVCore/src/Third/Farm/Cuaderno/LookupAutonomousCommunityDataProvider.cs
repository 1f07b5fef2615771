/*
 * Loads autonomous communities through the Cuaderno load service and caches the query results,
 * keyed by short id and filtered by LookupAutonomousCommunityFilter. The static constructor
 * attaches the cache settings to Description. LoadData hands the service's business result back to
 * its caller, which has to check it.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    public sealed class LookupAutonomousCommunityDataProvider : QueryPVDataProviderBase<LookupAutonomousCommunityDataProvider, short, LookupAutonomousCommunity, LookupAutonomousCommunityFilter>
    {
        static LookupAutonomousCommunityDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupAutonomousCommunity, LookupAutonomousCommunityFilter>(Lanlavik.ComponentModel.ObjectScope.DataProvider);
            // Cache hits depend on this comparison: two filters judged equal share one cached
            // result. It delegates to the inherited AreEqualsEvent.
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupAutonomousCommunityFilter>(QueryCacheDescription_AreEqualsEvent);
        }
        private static bool QueryCacheDescription_AreEqualsEvent(LookupAutonomousCommunityFilter queryA, LookupAutonomousCommunityFilter queryB)
        {
            return AreEqualsEvent(queryA, queryB);
        }

        protected override IEnumerable<LookupAutonomousCommunity> LoadData(LookupAutonomousCommunityFilter query, out BusinessResult businessResult)
        {
            // The filter is not passed on, so every load fetches the whole list.
            var result = ServiceProviderHelper<ILoadCuadernoService>.Instance.LoadAllAutonomousCommunities();
            businessResult = result;
            return result.Value;
        }
    }
}
