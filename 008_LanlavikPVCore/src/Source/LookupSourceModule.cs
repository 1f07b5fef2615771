/*
 * Lookup over sources: entities come from the context-scoped LookupSourceDataProvider, keys
 * resolve through the same provider, and each row displays its Name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Source;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.Source {
	public class LookupSourceModule : UICustomLookupModule<LookupSourceModule, LookupSource, LookupSourceView, Int16, LookupSourceFilter> {

		#region Protected methods
		protected override String ViewToText(LookupSourceView view) {
			return view.Name;
		}
		protected override LookupSource KeyToEntity(Int16 key) {
			return InstanceFor<LookupSourceDataProvider>(LookupSourceDataProvider.ContextDescription).GetEntity(key);
		}
		protected override IEnumerable<LookupSource> LoadEntities() {
			BusinessResult violations;
			// Params.Entity is the filter passed to the provider; any business violation it
			// reports is thrown before the data is returned.
			IEnumerable<LookupSource> aData = InstanceFor<LookupSourceDataProvider>(LookupSourceDataProvider.ContextDescription).GetEntities(Params.Entity, out violations);
			if (violations.HasViolations()) {
				ThrowBusinessResult(violations);
			}
			return aData;
		}
		#endregion
	}
}
