/*
 * Supplies the cut-kind lookup entries by loading all of them from the parcels load service.
 * Results go into a query cache scoped to the object provider, and the cache's equality handler
 * reports any two filters as equal, so the filter never narrows what is loaded or matched.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
	public class LookupCutKindDataProvider : QueryPVDataProviderBase<LookupCutKindDataProvider, Int32, LookupCutKind, LookupCutKindFilter>
	{
		static LookupCutKindDataProvider()
		{
			Description.QueryCacheDescription = new QueryCacheDescription<Int32, LookupCutKind, LookupCutKindFilter>(ObjectScope.ObjectProvider);
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
		}

		static Boolean QueryCacheDescription_AreEqualsEvent(LookupCutKindFilter publicQuery, LookupCutKindFilter cachedQuery)
		{
			// Both filters are ignored, so any cached query matches any new one.
			return true;
		}

		protected override IEnumerable<LookupCutKind> LoadData(LookupCutKindFilter query, out BusinessResult businessResult)
		{
			// The query is ignored, and the service's business result is handed straight back
			// through the out parameter.
			return ServiceProviderHelper<ILoadParcelsService>.Instance.LoadCutKinds(out businessResult);
		}
	}
}
