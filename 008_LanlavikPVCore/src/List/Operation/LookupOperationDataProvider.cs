/*
 * Serves lookup operations from an application-scoped query cache, loading missing ones through
 * the list service and filtering and sorting them for display. The static constructor sets up the
 * cache description once and registers the comparison that decides when a new filter can reuse a
 * cached query. The cached form of a query has no operation kinds and leaves out ids that are
 * already cached, so kind filtering happens afterwards in GetDisplayableEntities. The same cache
 * also backs a read-only dictionary keyed by operation id, and Load fetches only the ids it cannot
 * yet resolve.
 */
namespace Lanlavik.PV.Core.List.Operation
{
    using System;
    using System.Globalization;

    using Common.DataProvider;
	using Lanlavik.Data;
	using PV.Common;
	using PV.Common.List.Operation;
	using System.Collections.Generic;
	using System.Linq;

	public class LookupOperationDataProvider : QueryPVDataProviderBase<LookupOperationDataProvider,
		Guid, LookupOperation, LookupOperationFilter>, ILookupOperationProvider, IReadOnlyDictionary<Guid, LookupOperation>
	{
	#region Constructors

	/// <summary>
	/// Standard ctor.
	/// </summary>
	public LookupOperationDataProvider()
	{
	}

	#endregion

	#region Static Ctor
	static LookupOperationDataProvider()
	{
		Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupOperation, LookupOperationFilter>(ComponentModel.ObjectScope.ApplicationScope);
		Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
	}

	#endregion

	#region Private methods

	private static bool QueryCacheDescription_AreEqualsEvent(LookupOperationFilter publicQuery, LookupOperationFilter cachedQuery)
	{
		// The extra fields are compared only once the base comparison already matches; a mismatch
		// in any of farm groups, harvest year, info levels, support kind or used-action flag means
		// a new load.
		bool retour = AreEqualsEvent(publicQuery, cachedQuery);
		if (retour)
		{
			retour = EqualsHelper<Guid>.AreEquals(publicQuery.FarmGroupIds, cachedQuery.FarmGroupIds) &&
		        publicQuery.HarvestYearId == cachedQuery.HarvestYearId &&
		        publicQuery.OperationInfoLevels == cachedQuery.OperationInfoLevels &&
		        publicQuery.SupportKindId == cachedQuery.SupportKindId &&
		        publicQuery.UsedActionOnly == cachedQuery.UsedActionOnly;
		}
		return retour;
	}

	#endregion

	/// <summary>
	/// Conversion de la requête publique en requête de cache
	/// </summary>
	/// <param name="publicQuery"></param>
	/// <returns></returns>
	protected override LookupOperationFilter ConvertToCachedQuery(LookupOperationFilter publicQuery)
	{
		LookupOperationFilter filter = base.ConvertToCachedQuery(publicQuery);
		// With kinds set to none, the cached query carries no kind restriction, and the kind
		// filter is applied later to the cached results.
		filter.OperationKinds = OperationKinds.None;

		if (filter.IdsToLoad != null && filter.IdsToLoad.Any())
		{
			// Cached ids are dropped so the service is asked only for the rest; if every id is
			// cached, the set ends up empty.
			filter.IdsToLoad.RemoveWhere(item => QueriesCache.ContainsEntity(item));
		}

		return filter;
	}

	/// <summary>
	/// Chargement des données depuis le service
	/// </summary>
	/// <param name="query">The query.</param>
	/// <param name="businessResult">The business result.</param>
	/// <returns>The collection of data.</returns>
	protected override System.Collections.Generic.IEnumerable<LookupOperation> LoadData(LookupOperationFilter query, out BusinessResult businessResult)
	{
		var collection = List.ILoadListServiceHelper.Instance.LoadOperations(query, out businessResult);
		return collection;
	}

	/// <summary>
	/// Renvoie la liste des entités
	/// </summary>
	/// <param name="values">Liste des entités</param>
	/// <param name="parameters">Filtres</param>
	/// <returns>La liste des entités filtrées</returns>
	protected override System.Collections.Generic.IEnumerable<LookupOperation> GetDisplayableEntities(System.Collections.Generic.IEnumerable<LookupOperation> values, LookupOperationFilter parameters)
	{
		var retour = values.ToList();
		if (parameters.LoadingLevel == LoadingLevel.Tabular)
		{
			// The kind test keeps an item when all of its kind's flags lie within the requested
			// flags. For example, with X|Y requested, an item of kind X gives X & (X|Y) = X and
			// passes, while an item of kind Z gives 0 and fails. The item's kind is parsed from
			// its OperationKindId as an invariant string. At this level the test runs whether or
			// not IsOperationKindsFilterMode is set.
			if (parameters.OperationKinds != OperationKinds.None)
			{
				// Le filtre OperationKinds doit s'appliquer dans le cas où OperationKinds est différent de OperationKinds.None mais il est plus importants que toutes les autres conditions.
				retour = retour.Where(item => (item.OperationKindId.ToString(CultureInfo.InvariantCulture).Trim().EnumValueOf<OperationKinds>()
						& parameters.OperationKinds) == item.OperationKindId.ToString(CultureInfo.InvariantCulture).Trim().EnumValueOf<OperationKinds>()).ToList();
			}
			// Support kind 4 and reference data sort by name, and everything else at this level
			// sorts by Order.
			if (parameters.SupportKindId == 4)
			{
				return retour.OrderBy(item => item.Name);
			}
			if (parameters.DataKinds == PV.Common.DataKinds.Reference)
			{
				return retour.OrderBy(item => item.Name);
			}
			return retour.OrderBy(item => item.Order);
		}
		if (parameters.LoadingLevel == LoadingLevel.References)
		{
			// Only items with IsVisible equal to 1 are kept, and the kind filter below then works
			// on this subset.
			values = retour.Where(item => item.IsVisible == 1);
		}
		// Outside the tabular level, the same subset test runs only when the filter mode flag is
		// set.
		if (parameters.OperationKinds != OperationKinds.None && parameters.IsOperationKindsFilterMode)
		{
			values = values.Where(item =>
				(item.OperationKindId.ToString(CultureInfo.InvariantCulture).Trim().EnumValueOf<OperationKinds>()
				 & parameters.OperationKinds) == item.OperationKindId.ToString(CultureInfo.InvariantCulture).Trim().EnumValueOf<OperationKinds>()).ToList(); // Do not use ==, because Enum attributes can generates multiple values.
		}
		return values.OrderBy(item => item.IsReferential).ThenBy(item => item.Name);
	}
	protected override LookupOperation GetEntityByQuery(LookupOperationFilter query, IEnumerable<LookupOperation> cachedEntities)
	{
		// A single entity is resolved only at the OneLevel level with a filter value, by exact
		// name; the first match wins, and otherwise the result is null.
		if (query.LoadingLevel == LoadingLevel.OneLevel && query.FilterValue != null)
		{
			return cachedEntities.FirstOrDefault(operation => operation.Name == query.FilterValue);
		}
		return null;
	}

	#region ILookupOperationProvider Members

	public System.Collections.Generic.IEnumerable<Guid> Keys
	{
		get
		{
			return QueriesCache.GetEntities().Select(item => item.Id);
		}
	}

	public System.Collections.Generic.IEnumerable<LookupOperation> Values
	{
		get { return QueriesCache.GetEntities(); }
	}

	public int Count
	{
		// Each call enumerates every cached entity to count them.
		get { return QueriesCache.GetEntities().Count(); }
	}

	public LookupOperation this[Guid key]
	{
		get
		{
			// An unknown key yields null here instead of throwing.
			LookupOperation value;
			this.TryGetValue(key, out value);
			return value;
		}
	}

	public bool ContainsKey(Guid key)
	{
		LookupOperation value;
		return this.TryGetValue(key, out value);
	}

	public bool TryGetValue(Guid key, out LookupOperation value)
	{
		// A null from KeyToEntity is what marks the key as absent.
		value = this.KeyToEntity(key);
		return value != null;
	}

	public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<Guid, LookupOperation>> GetEnumerator()
	{
		return QueriesCache.GetEntities().Select(item => new KeyValuePair<Guid, LookupOperation>(item.Id, item)).GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public void Load(System.Collections.Generic.IEnumerable<Guid> ids, out BusinessResult br)
	{
		// Ids the cache can already resolve are skipped, and duplicates among the rest collapse in
		// the HashSet below.
		var unknown = (from id in ids
			where !((System.Collections.Generic.IReadOnlyDictionary<Guid, LookupOperation>)this).ContainsKey(id)
			select id).ToList();
		if (unknown.Count > 0)
		{
			var query = new LookupOperationFilter
			{
				IdsToLoad = new System.Collections.Generic.HashSet<Guid>(unknown),
				DataKinds = PV.Common.DataKinds.User,
				LoadingLevel = LoadingLevel.AllLevels,
				OperationInfoLevels = OperationInfoLevels.Animal | OperationInfoLevels.Plot | OperationInfoLevels.Material
			};

			// LoadData calls the service directly, so the results reach the cache only through the
			// explicit AddToCache.
			var collection = this.LoadData(query, out br);
			var itemsList = collection.ToList();
			AddToCache(query, itemsList);
		}
		else
		{
			// When every id is known, no service call is made and an empty business result is
			// returned.
			br = new BusinessResult();
		}
	}

	#endregion
	}
}
