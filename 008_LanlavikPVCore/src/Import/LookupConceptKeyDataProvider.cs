/*
 * Supplies Guid-keyed concept keys to a lookup. The import service is called only when the filter
 * names ids or a concept, successful loads go into a cache scoped per session and UI context, and
 * only keys of the filter's concept are displayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Import
{
	public class LookupConceptKeyDataProvider : DataProviderBase<Guid, LookupConceptKey, LookupConceptKeyFilter>
	{

		public static readonly BusinessDataProviderDescription<LookupConceptKeyDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupConceptKeyDataProvider>(ObjectScope.MultiInstanceBySessionAndUIContext);

		#region CacheDescription

		static CacheDescription<Guid, LookupConceptKey> _lookupConceptKeyCacheDescription = new CacheDescription<Guid, LookupConceptKey>(ObjectScope.MultiInstanceBySessionAndUIContext);

		Cache<Guid, LookupConceptKey> CacheLookupConceptKey
		{
			get
			{
				return InstanceFor(_lookupConceptKeyCacheDescription);
			}
		}

		#endregion


		protected override BusinessResult<IEnumerable<LookupConceptKey>> LoadEntities(LookupConceptKeyFilter parameters, LoadingKind loadingKind)
		{
			var Result = new BusinessResult<IEnumerable<LookupConceptKey>>();
			var result = new BusinessResult<List<LookupConceptKey>> { Value = new List<LookupConceptKey>() };

			// && binds tighter than ||, so the service is called when IdsToLoad is non-empty or
			// ConceptId is nonzero. Otherwise the value stays an empty list.
			if (parameters.IdsToLoad != null && parameters.IdsToLoad.Any() || parameters.ConceptId != 0)
			{
				result = ServiceProviderHelper<ILoadIEService>.Instance.LoadIEConceptKeys(parameters);

				if (result.IsSuccess)
					CacheLookupConceptKey.Add(result.Value);
			}

			// Only the value is copied into the returned result. The service result's messages and
			// success state are not carried over.
			Result.Value = result.Value;

			return Result;
		}

		protected override IEnumerable<LookupConceptKey> GetDisplayableEntities(IEnumerable<LookupConceptKey> values, LookupConceptKeyFilter parameters)
		{
			IEnumerable<LookupConceptKey> results;

			// A ConceptId of 0 yields an empty list, so nothing shows until a concept is chosen.
			// The Where is deferred and runs when the result is enumerated.
			if (parameters.ConceptId != 0)
			{
				results = values.Where(value => value.ConceptId == parameters.ConceptId);
			}
			else
			{
				results = new List<LookupConceptKey>();
			}

			return results;
		}


	}
}
