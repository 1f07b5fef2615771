/*
 * Loads cultural practice lookup entries for a filter from the map loading service, behind a query
 * cache with local scope that the static constructor sets up once for the type.
 */
using System.Collections;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Spreading
{
	public class LookupCulturalPracticeDataProvider : QueryPVDataProviderBase<LookupCulturalPracticeDataProvider, int, LookupCulturalPractice, LookupCulturalPracticeFilter>
	{
		static LookupCulturalPracticeDataProvider()
		{
			Description.QueryCacheDescription = new QueryCacheDescription<int, LookupCulturalPractice, LookupCulturalPracticeFilter>(Lanlavik.ComponentModel.ObjectScope.Local);
			// Cached and incoming filters are compared through AreEqualsEvent when the cache looks
			// for a match.
			Description.QueryCacheDescription.AreEqualsEvent += (publicQuery, cachedQuery) =>
				AreEqualsEvent(publicQuery, cachedQuery);
		}

		protected override IEnumerable<LookupCulturalPractice> LoadData(LookupCulturalPracticeFilter query, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

            var result = ServiceProviderHelper<ILoadMapService>.Instance.LoadCulturalPractices(query);
			// The service's messages are merged into the fresh result and reach the caller through
			// the out parameter.
			businessResult.Merge(result);

			return result.Value;
		}
	}
}
