/*
 * Supplies the farm mode lookup list from the PLVH load service, with Int32 keys and a query cache
 * kept at application scope. The static constructor sets up that cache once per type and routes
 * filter comparison to the base AreEqualsEvent. LoadData is the fetch the base class calls.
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
    public class LookupFarmModeDataProvider : QueryPVDataProviderBase<LookupFarmModeDataProvider, Int32, LookupFarmMode, LookupFarmModeFilter>
    {
        static LookupFarmModeDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<Int32, LookupFarmMode, LookupFarmModeFilter>(ObjectScope.Application);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static Boolean QueryCacheDescription_AreEqualsEvent(LookupFarmModeFilter queryA, LookupFarmModeFilter queryB)
        {
            return AreEqualsEvent(queryA, queryB);
        }

        protected override IEnumerable<LookupFarmMode> LoadData(LookupFarmModeFilter query, out BusinessResult businessResult)
        {
            // No filter is passed to the service, so every load returns the whole list. The
            // generic result is copied into the out parameter so its status travels back with the
            // list.
            BusinessResult<List<LookupFarmMode>> businessResult2 = ServiceProviderHelper<ILoadPLVHService>.Instance.LoadLookupFarmModes();
            businessResult = businessResult2;
            return businessResult2.Value;
        }
    }
}
