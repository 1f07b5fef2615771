/*
 * Loads computed-right lookup entries from the list service and serves them through a
 * domain-scoped query cache. Loaded entries are narrowed to the filter's document kind and sorted
 * by name for display. A single entry can be found by exact name when the query asks for key-level
 * loading.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Right
{
	public class LookupComputedRightDataProvider : QueryPVDataProviderBase<LookupComputedRightDataProvider, int, LookupComputedRight, LookupComputedRightFilter>
	{
		static LookupComputedRightDataProvider()
		{
			// The cache description is set up once per type in the static constructor, before any
			// instance reads Description.
			Description.QueryCacheDescription = new QueryCacheDescription<int, LookupComputedRight, LookupComputedRightFilter>(Lanlavik.ComponentModel.ObjectScope.Domain);
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
		}

		/// <summary>
		/// A cached result is reused only when document kind, filter text, ids to load and loading
		/// level all match. IdsToLoad is compared through EqualsHelper rather than by reference.
		/// </summary>
		private static bool QueryCacheDescription_AreEqualsEvent(LookupComputedRightFilter publicQuery, LookupComputedRightFilter cachedQuery)
		{
			return publicQuery.DocumentKindId == cachedQuery.DocumentKindId &&
			       publicQuery.FilterValue == cachedQuery.FilterValue &&
			       EqualsHelper<int>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad) &&
			       publicQuery.LoadingLevel == cachedQuery.LoadingLevel;
		}

		protected override IEnumerable<LookupComputedRight> LoadData(LookupComputedRightFilter query, out BusinessResult businessResult)
		{
			return ServiceProviderHelper<ILoadListService>.Instance.LoadComputedRights(query, out businessResult);
		}

		protected override IEnumerable<LookupComputedRight> GetDisplayableEntities(IEnumerable<LookupComputedRight> values, LookupComputedRightFilter parameters)
		{
			List<LookupComputedRight> list = new List<LookupComputedRight>();
			foreach (LookupComputedRight current in values)
			{
				// Entries of another document kind are dropped; with a filter kind of 3, only
				// items whose DocumentKindId is 3 are kept.
				if (parameters.DocumentKindId == current.DocumentKindId)
				{
					list.Add(current);
				}
			}
			// The ordering by Name runs lazily, when the caller enumerates the result.
			return from item in list
			       orderby item.Name
			       select item;
		}

		protected override LookupComputedRight GetEntityByQuery(LookupComputedRightFilter query, IEnumerable<LookupComputedRight> cachedEntities)
		{
			LookupComputedRight result = null;
			// Returns null unless the loading level is Key and FilterValue is non-empty. The name
			// match is exact and case-sensitive, and the first hit wins.
			if (query.LoadingLevel == Lanlavik.PV.Common.LoadingLevel.Key && !string.IsNullOrEmpty(query.FilterValue))
			{
				result = cachedEntities.FirstOrDefault((LookupComputedRight item) => item.Name == query.FilterValue);
			}
			return result;
		}
	}
}
