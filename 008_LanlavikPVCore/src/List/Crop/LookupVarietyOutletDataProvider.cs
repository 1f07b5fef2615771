using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// The outlets of the Farmstar varieties, loaded by the list service and cached per filter: the Farmstar variety and
    /// the ids asked for.
    /// </summary>
    public sealed class LookupVarietyOutletDataProvider : QueryPVDataProviderBase<LookupVarietyOutletDataProvider, int, LookupVarietyOutlet, LookupVarietyOutletFilter>
    {
        static LookupVarietyOutletDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<int, LookupVarietyOutlet, LookupVarietyOutletFilter>();
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>Two filters share a cached list when they ask for the same Farmstar variety and the same ids.</summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupVarietyOutletFilter publicQuery, LookupVarietyOutletFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery)
                && publicQuery.FarmstarVarietyId == cachedQuery.FarmstarVarietyId
                && EqualsHelper<int>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad);
        }

        /// <summary>Loads the variety outlets of the filter.</summary>
        protected override IEnumerable<LookupVarietyOutlet> LoadData(LookupVarietyOutletFilter query, out BusinessResult businessResult)
        {
            BusinessResult<LookupVarietyOutletCollection> result = this.InstanceOf<ILoadListService>().LoadVarietyOutlets(query);
            businessResult = result;
            return result.Value;
        }
    }
}
