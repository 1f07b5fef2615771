/*
 * Data provider for sheet right link levels keyed by int, backed by a process-wide query cache.
 * Cached queries match only when the base criteria and SheetBusinessKindKind are both equal. Data
 * comes from ILoadMapService, and displayed entries are further narrowed to the filter's kind.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
	public class LookupSheetRightLinkLevelDataProvider : QueryPVDataProviderBase<LookupSheetRightLinkLevelDataProvider, int, LookupSheetRightLinkLevel, LookupSheetRightLinkLevelFilter>
	{
		static LookupSheetRightLinkLevelDataProvider()
		{
			Description.QueryCacheDescription = new QueryCacheDescription<int, LookupSheetRightLinkLevel, LookupSheetRightLinkLevelFilter>(ObjectScope.Process);
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
		}

		private static bool QueryCacheDescription_AreEqualsEvent(LookupSheetRightLinkLevelFilter publicQuery, LookupSheetRightLinkLevelFilter cachedQuery)
		{
			bool flag = AreEqualsEvent(publicQuery, cachedQuery);
			if (flag)
			{
				// Without this check, a cached list for one business kind could be served for a
				// query on another.
				flag = (publicQuery.SheetBusinessKindKind == cachedQuery.SheetBusinessKindKind);
			}
			return flag;
		}

		protected override IEnumerable<LookupSheetRightLinkLevel> GetDisplayableEntities(IEnumerable<LookupSheetRightLinkLevel> values, LookupSheetRightLinkLevelFilter parameters)
		{
			// None disables filtering; for example, a filter of kind K keeps only entries whose
			// SheetBusinessKindKind is K.
			if (parameters.SheetBusinessKindKind != SheetBusinessKindKind.None)
			{
				values = from dataSource in values
				where dataSource.SheetBusinessKindKind == parameters.SheetBusinessKindKind
				select dataSource;
			}
			return values;
		}

		protected override IEnumerable<LookupSheetRightLinkLevel> LoadData(LookupSheetRightLinkLevelFilter query, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			BusinessResult<LookupSheetRightLinkLevelCollection> businessResult2 = ServiceProviderHelper<Lanlavik.PV.Core.Map.ILoadMapService>.Instance.LoadSheetRightLinkLevel(query);
			// Merging carries the service's violations into the out result so the caller can see
			// them.
			businessResult.Merge(businessResult2);
			return businessResult2.Value;
		}
	}
}
