/*
 * Supplies the region kind lookup list from the PLVH load service, with Int32 keys and a cache at
 * application scope. The static constructor runs once per type to install that cache and to
 * register the base AreEqualsEvent as its filter comparison. LoadData is the fetch step the base
 * class calls.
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
    public class LookupRegionKindDataProvider : QueryPVDataProviderBase<LookupRegionKindDataProvider, Int32, LookupRegionKind, LookupRegionKindFilter>
    {
        static LookupRegionKindDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<Int32, LookupRegionKind, LookupRegionKindFilter>(ObjectScope.Application);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static Boolean QueryCacheDescription_AreEqualsEvent(LookupRegionKindFilter queryA, LookupRegionKindFilter queryB)
        {
            return AreEqualsEvent(queryA, queryB);
        }

        protected override IEnumerable<LookupRegionKind> LoadData(LookupRegionKindFilter query, out BusinessResult businessResult)
        {
            // The service method takes no arguments, so the query filter does not narrow what is
            // loaded. The generic result is assigned to the out parameter so the status comes back
            // together with the list.
            BusinessResult<List<LookupRegionKind>> businessResult2 = ServiceProviderHelper<ILoadPLVHService>.Instance.LoadLookupRegionKinds();
            businessResult = businessResult2;
            return businessResult2.Value;
        }
    }
}
