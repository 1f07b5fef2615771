/*
 * Supplies the community lookup list from the PLVH load service, with Int32 keys and a query cache
 * at application scope. The static constructor runs once per type and configures that cache. It
 * also tells the cache to compare filters through the base AreEqualsEvent, and LoadData is the
 * fetch step the base class calls.
 */
using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.Farm.PLVH;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DataProvider;

namespace Lanlavik.PV.Core.Third.Farm.PLVH
{
    public class LookupCommunityDataProvider : QueryPVDataProviderBase<LookupCommunityDataProvider, Int32, LookupCommunity, LookupCommunityFilter>
    {
        static LookupCommunityDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<Int32, LookupCommunity, LookupCommunityFilter>(ObjectScope.Application);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static Boolean QueryCacheDescription_AreEqualsEvent(LookupCommunityFilter queryA, LookupCommunityFilter queryB)
        {
            return AreEqualsEvent(queryA, queryB);
        }

        protected override IEnumerable<LookupCommunity> LoadData(LookupCommunityFilter query, out BusinessResult businessResult)
        {
            // The service call takes no filter, so the query argument does not narrow the result.
            // The generic result is assigned to the out parameter so its status reaches the caller
            // along with the list.
            BusinessResult<List<LookupCommunity>> businessResult2 = ServiceProviderHelper<ILoadPLVHService>.Instance.LoadLookupCommunities();
            businessResult = businessResult2;
            return businessResult2.Value;
        }
    }
}
