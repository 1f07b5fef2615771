/*
 * Supplies LookupSource entities keyed by Int16. It forwards the filter to the source loading
 * service and passes back both the service's value and any business violations.
 */
using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Source;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.DataProvider;

namespace Lanlavik.PV.Core.Source {
	public class LookupSourceDataProvider : DataProviderBase<Int16, LookupSource, LookupSourceFilter> {

		/// <summary>
		/// Description used to get this provider at context scope; LookupSourceModule asks for its
		/// instance through it.
		/// </summary>
		public static readonly BusinessDataProviderDescription<LookupSourceDataProvider> ContextDescription =
			new BusinessDataProviderDescription<LookupSourceDataProvider>(ObjectScope.Context);

		protected override BusinessResult<IEnumerable<LookupSource>> LoadEntities(LookupSourceFilter parameters, LoadingKind loadingKind) {
			var aResult = new BusinessResult<IEnumerable<LookupSource>>();
			var result = ServiceProviderHelper<ILoadSourceService>.Instance.Load(parameters);
			// Merging carries the service's violations into the returned result, and the entities
			// are then copied across.
			aResult.Merge(result);
			aResult.Value = result.Value;
			return aResult;
		}
	}
}
