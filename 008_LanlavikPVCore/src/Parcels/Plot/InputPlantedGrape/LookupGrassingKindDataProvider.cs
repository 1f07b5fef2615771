/*
 * Supplies the grassing-kind lookup entries from the parcels load service. It uses the same
 * object-provider-scoped query cache and match-everything filter equality as the cut-kind
 * provider.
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
	public class LookupGrassingKindDataProvider : QueryPVDataProviderBase<LookupGrassingKindDataProvider, Int32, LookupGrassingKind, LookupGrassingKindFilter>
	{
		static LookupGrassingKindDataProvider()
		{
			Description.QueryCacheDescription = new QueryCacheDescription<Int32, LookupGrassingKind, LookupGrassingKindFilter>(ObjectScope.ObjectProvider);
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
		}

		static Boolean QueryCacheDescription_AreEqualsEvent(LookupGrassingKindFilter publicQuery, LookupGrassingKindFilter cachedQuery)
		{
			// Both filters are ignored, so any cached query matches any new one.
			return true;
		}

		protected override IEnumerable<LookupGrassingKind> LoadData(LookupGrassingKindFilter query, out BusinessResult businessResult)
		{
			// This service call takes no out parameter. It returns a wrapper that carries both the
			// outcome and the loaded values.
			var values = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadGrassingKinds();
			// A fresh result is created here because the out parameter must be assigned before the
			// method returns.
			businessResult = new BusinessResult();
			// Merging copies the wrapper's outcome, so callers see any violations the service
			// reported.
			businessResult.Merge(values);
			// The values are returned even when violations were merged, so callers must check
			// businessResult themselves.
			return values.Value;
		}
	}
}
