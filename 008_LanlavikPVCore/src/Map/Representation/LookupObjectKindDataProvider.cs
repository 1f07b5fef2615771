/*
 * Loads the list of object kinds through ILoadListService and caches the result at application
 * scope. Because the cache comparison accepts any pair of filters, a single cached result serves
 * every query.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.List;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Data provider for LookupObjectKind
    /// </summary>
	public class LookupObjectKindDataProvider : QueryPVDataProviderBase<LookupObjectKindDataProvider, LookupObjectKindKey, LookupObjectKind, LookupObjectKindFilter>
	{
        static LookupObjectKindDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<LookupObjectKindKey, LookupObjectKind, LookupObjectKindFilter>(Lanlavik.ComponentModel.ObjectScope.Application);
            // The handler below decides whether a new query may reuse a cached one.
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupObjectKindFilter>(QueryCacheDescription_AreEqualsEvent);
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupObjectKindFilter publicQuery, LookupObjectKindFilter cachedQuery)
        {
            // Always equal, so the filter never causes a reload once data is cached.
            return true;
        }

        /// <summary>
        /// Gets all
        /// </summary>
        protected override IEnumerable<LookupObjectKind> LoadData(LookupObjectKindFilter query,
            out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            return ServiceProviderHelper<ILoadListService>.Instance.LoadObjectKind(out businessResult);
        }
	}
}
