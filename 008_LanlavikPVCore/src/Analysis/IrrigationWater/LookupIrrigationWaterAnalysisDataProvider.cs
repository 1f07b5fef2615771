/*
 * A lookup cache for irrigation water analysis items that loads only the part of a query the cache
 * cannot already answer, then builds every answer from the cache. GetEntities asks
 * GetLoadingFilter what is missing, passes that narrower filter to the load delegate, and records
 * the loaded items through Add, keyed by id, by farm group, by normalized search text, or as the
 * full set. The answer is then collected by GetCandidatesFromCache, narrowed by
 * ConvertToPublicResult and ordered by Sort. Change notifications patch the cached items in place,
 * and Clear resets every cache so the next query reloads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
	public class LookupIrrigationWaterAnalysisDataProvider : BusinessDataProviderBase
	{
		/// <summary>
		/// Loader called for every cache miss; the parameterless constructor supplies DefaultLoad.
		/// </summary>
		private readonly Func<LookupIrrigationWaterAnalysisFilter, BusinessResult<List<LookupIrrigationWaterAnalysis>>> _load;
		/// <summary>
		/// Every loaded item keyed by id; the other caches hold only ids, which are resolved
		/// through this dictionary.
		/// </summary>
		private readonly Dictionary<Guid, LookupIrrigationWaterAnalysis> _itemsCache;
		/// <summary>
		/// Item ids per farm group, with an entry only for groups fully loaded by a FarmGroupIds
		/// query; Add and Remove update existing sets but never create one.
		/// </summary>
		private readonly Dictionary<Guid, HashSet<Guid>> _farmGroupsQueryCache;
		/// <summary>
		/// Item ids per normalized search text (diacritics removed, upper-cased in the current
		/// culture).
		/// </summary>
		private readonly IncrementalFilterCache<Guid> _filterValueQueryCache;
		/// <summary>
		/// Set after an unfiltered load is cached, meaning _itemsCache holds the full set and no
		/// further unfiltered load is needed.
		/// </summary>
		private bool _complete;

		public static readonly ObjectDescription<LookupIrrigationWaterAnalysisDataProvider> Description = new ObjectDescription<LookupIrrigationWaterAnalysisDataProvider>(ObjectScope.Database);

		#region Constructor & destructor

		public LookupIrrigationWaterAnalysisDataProvider() : this(DefaultLoad)
		{
		}

		public LookupIrrigationWaterAnalysisDataProvider(Func<LookupIrrigationWaterAnalysisFilter, BusinessResult<List<LookupIrrigationWaterAnalysis>>> load)
		{
			_load = load;
			_itemsCache = new Dictionary<Guid, LookupIrrigationWaterAnalysis>();
			_farmGroupsQueryCache = new Dictionary<Guid, HashSet<Guid>>();
			_filterValueQueryCache = new IncrementalFilterCache<Guid>();
			// Subscribes so that data-change notifications keep the caches current.
			InstanceFor<UINotifier<IrrigationWaterAnalysisDataChangedNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.IrrigationWaterAnalysisDataChangedNotifierDescription).Notified += IrrigationWaterAnalysisDataChanged_Notified;
		}

		#endregion Constructor & destructor

		public void Clear()
		{
			_itemsCache.Clear();
			_farmGroupsQueryCache.Clear();
			_filterValueQueryCache.Clear();
			_complete = false;
		}

		/// <summary>
		/// Updates replace only items already cached, adds are always inserted, and deletes run
		/// last, so an id present in both Added and Deleted ends up removed.
		/// </summary>
		private void IrrigationWaterAnalysisDataChanged_Notified(object sender, IrrigationWaterAnalysisDataChangedNotifierEventArgs e)
		{
			if (e.Updated != null)
			{
				foreach (var updatedItem in e.Updated)
				{
					if (_itemsCache.ContainsKey(updatedItem.Id))
					{
						// Removing the old copy first takes its id out of the old farm group set,
						// so an item whose farm group changed moves to the new group's set.
						Remove(_itemsCache[updatedItem.Id]);
						Add(new LookupIrrigationWaterAnalysis(updatedItem));
					}
				}
			}
			if (e.Added != null)
			{
				foreach (var addedItem in e.Added)
				{
					Add(new LookupIrrigationWaterAnalysis(addedItem));
				}
			}
			if (e.Deleted != null)
			{
				foreach (var deletedItem in e.Deleted)
				{
					Remove(new LookupIrrigationWaterAnalysis(deletedItem));
				}
			}
		}

		/// <summary>
		/// The id joins its farm group set only if that group is already cached; an uncached group
		/// is loaded whole on its next query.
		/// </summary>
		private void Add(LookupIrrigationWaterAnalysis item)
		{
			if (_farmGroupsQueryCache.TryGetValue(item.FarmGroupId, out var byFarmGroup))
			{
				byFarmGroup.Add(item.Id);
			}
			_itemsCache[item.Id] = item;
		}

		/// <summary>
		/// Uses the FarmGroupId of the passed item, which for deletions is built from the event
		/// data.
		/// </summary>
		private void Remove(LookupIrrigationWaterAnalysis item)
		{
			if (_farmGroupsQueryCache.TryGetValue(item.FarmGroupId, out var byFarmGroup))
			{
				byFarmGroup.Remove(item.Id);
			}
			_itemsCache.Remove(item.Id);
		}

		public LookupIrrigationWaterAnalysis GetEntity(Guid id)
		{
			return GetEntityBr(id).Value;
		}

		/// <summary>
		/// Runs a single-id query through GetEntities; Value stays null when nothing matches, while
		/// messages from the load are still merged in.
		/// </summary>
		public BusinessResult<LookupIrrigationWaterAnalysis> GetEntityBr(Guid id)
		{
			var query = new LookupIrrigationWaterAnalysisFilter();
			query.Ids = new HashSet<Guid>(id.Yield());
			var br = GetEntities(query);
			var result = new BusinessResult<LookupIrrigationWaterAnalysis>();
			result.Merge(br);
			if (br.Value.IsNotNullOrEmpty())
			{
				result.Value = br.Value[0];
			}
			return result;
		}

		public IEnumerable<LookupIrrigationWaterAnalysis> GetEntities(LookupIrrigationWaterAnalysisFilter query, out BusinessResult br)
		{
			var result = GetEntities(query);
			br = result;
			return result.Value;
		}

		/// <summary>
		/// Loads what is missing, caches it, then answers from the cache so loaded and previously
		/// cached items are filtered and sorted the same way.
		/// </summary>
		public BusinessResult<List<LookupIrrigationWaterAnalysis>> GetEntities(LookupIrrigationWaterAnalysisFilter query)
		{
			var result = new BusinessResult<List<LookupIrrigationWaterAnalysis>>();
			var loadingFilter = GetLoadingFilter(query);
			if (loadingFilter != null)
			{
				var loadingResult = LoadEntities(loadingFilter);
				result.Merge(loadingResult);
				// A HasTooManyItems result passes null, so nothing is cached and no query entry or
				// completeness flag is recorded.
				Add(loadingFilter, loadingResult.HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems) ? null : loadingResult.Value);
			}
			// Null only for a search text with no cached entry, for example after a
			// HasTooManyItems load.
			result.Value = GetCandidatesFromCache(query);
			if (result.Value != null)
			{
				result.Value = ConvertToPublicResult(query, result.Value);
				Sort(result.Value, query);
			}
			return result;
		}

		/// <summary>
		/// Criteria are checked in the order Ids, FarmGroupIds, FilterValue, then none; null means
		/// the cache already covers the query. Example: Ids {A, B} with A cached yields a loading
		/// filter with Ids {B}.
		/// </summary>
		public LookupIrrigationWaterAnalysisFilter GetLoadingFilter(LookupIrrigationWaterAnalysisFilter query)
		{
			if (query.Ids != null)
			{
				var loadingFilter = new LookupIrrigationWaterAnalysisFilter();
				loadingFilter.Ids = new HashSet<Guid>(query.Ids.Where(id => id != Guid.Empty).Where(id => !_itemsCache.ContainsKey(id)));
				if (loadingFilter.Ids.Count == 0)
				{
					return null;
				}
				return loadingFilter;
			}
			if (query.FarmGroupIds != null)
			{
				var loadingFilter = new LookupIrrigationWaterAnalysisFilter();
				loadingFilter.FarmGroupIds = query.FarmGroupIds.Where(id => !_farmGroupsQueryCache.ContainsKey(id)).ToList();
				if (loadingFilter.FarmGroupIds.Count == 0)
				{
					return null;
				}
				return loadingFilter;
			}
			if (query.FilterValue != null)
			{
				// An empty search text never loads; GetCandidatesFromCache answers it with an
				// empty list.
				if (query.FilterValue == string.Empty)
				{
					return null;
				}
				var filterValue = query.FilterValue.RemoveDiacritics().ToUpper(CultureInfo.CurrentCulture);
				if (_filterValueQueryCache.TryGet(filterValue, out _))
				{
					return null;
				}
				var loadingFilter = new LookupIrrigationWaterAnalysisFilter();
				loadingFilter.FilterValue = filterValue;
				return loadingFilter;
			}
			if (_complete)
			{
				return null;
			}
			// No criteria loads every item; once that is cached, _complete suppresses the reload.
			return new LookupIrrigationWaterAnalysisFilter();
		} 

		/// <summary>
		/// Loads by id only fill the item cache, since GetLoadingFilter checks ids against it
		/// directly.
		/// </summary>
		public void Add(LookupIrrigationWaterAnalysisFilter loadingFilter, List<LookupIrrigationWaterAnalysis> items)
		{
			if (items == null)
			{
				return;
			}
			MergeInItemsCache(items);
			if (loadingFilter.Ids == null)
			{
				if (loadingFilter.FarmGroupIds != null)
				{
					// Groups come from the loaded items, so a requested group that returned no
					// items gets no entry and stays in the next loading filter.
					foreach (var itemsByFarmGroup in items.GroupBy(item => item.FarmGroupId))
					{
						_farmGroupsQueryCache[itemsByFarmGroup.Key] = new HashSet<Guid>(itemsByFarmGroup.Select(item => item.Id));
					}
				}
				else
				{
					if (loadingFilter.FilterValue != null)
					{
						// Stored under the normalized text GetLoadingFilter built, matching the
						// key GetCandidatesFromCache looks up.
						_filterValueQueryCache.Add(loadingFilter.FilterValue, items.Select(item => item.Id).ToList());
					}
					else
					{
						_complete = true;
					}
				}
			}
		}

		/// <summary>
		/// Returns a superset of the answer, or null for an uncached search text;
		/// ConvertToPublicResult does the exact filtering.
		/// </summary>
		private List<LookupIrrigationWaterAnalysis> GetCandidatesFromCache(LookupIrrigationWaterAnalysisFilter query)
		{
			List<LookupIrrigationWaterAnalysis> result;
			if (query.Ids != null)
			{
				result = GetFromItemsCache(query.Ids);
			}
			else if (query.FarmGroupIds != null)
			{
				var ids = GetIdsFromFarmGroupIds(query.FarmGroupIds);
				result = GetFromItemsCache(ids);
			}
			else if (query.FilterValue != null)
			{
				if (query.FilterValue != string.Empty)
				{
					var filterValue = query.FilterValue.RemoveDiacritics().ToUpper(CultureInfo.CurrentCulture);
					_filterValueQueryCache.TryGet(filterValue, out var ids);
					result = ids != null ? GetFromItemsCache(ids) : null;
				}
				else
				{
					result = new List<LookupIrrigationWaterAnalysis>();
				}
			}
			else
			{
				result = GetFromItemsCache(_itemsCache.Keys);
			}
			return result;
		}

		private void MergeInItemsCache(IEnumerable<LookupIrrigationWaterAnalysis> items)
		{
			foreach (var item in items)
			{
				_itemsCache[item.Id] = item;
			}
		}

		/// <summary>
		/// Hide rules run in order and ToShow runs last, so it re-reveals candidates any earlier
		/// rule hid; it cannot add items that were not candidates. Example: a hidden item listed in
		/// ToShow is returned even when ShowHidden is false.
		/// </summary>
		private static List<LookupIrrigationWaterAnalysis> ConvertToPublicResult(LookupIrrigationWaterAnalysisFilter filter, IEnumerable<LookupIrrigationWaterAnalysis> cachedResult)
		{
			var result = new ItemsVisibility<LookupIrrigationWaterAnalysis>(cachedResult);
			if (filter.Ids != null)
			{
				result.Hide(item => !filter.Ids.Contains(item.Id));
			}
			if (!filter.ShowVisible)
			{
				result.Hide(item => item.IsVisible);
			}
			if (!filter.ShowHidden)
			{
				result.Hide(item => !item.IsVisible);
			}
			if (filter.FarmGroupIds != null)
			{
				var farmIds = new HashSet<Guid>(filter.FarmGroupIds);
				result.Hide(item => !farmIds.Contains(item.FarmGroupId));
			}
			if (filter.ToHide != null)
			{
				result.Hide(item => filter.ToHide.Contains(item.Id));
			}
			if (filter.FilterValue != null)
			{
				var search = new StringWithoutDiacriticsSearch();
				search.Search = filter.FilterValue;
				search.IgnoreCase = true;
				// Matches the raw filter text against the name ignoring case and diacritics,
				// instead of the normalized cache key.
				result.Hide(item => !search.ContainsSearch(item.Name));
			}
			if (filter.ToShow != null)
			{
				result.Show(item => filter.ToShow.Contains(item.Id));
			}
			return result.GetVisible();
		}

		private static void Sort(List<LookupIrrigationWaterAnalysis> items, LookupIrrigationWaterAnalysisFilter publicQuery)
		{
			var comparer = new LookupIrrigationWaterAnalysisComparer();
			// The comparer gets the search text only when it is non-empty.
			if (!string.IsNullOrEmpty(publicQuery.FilterValue))
			{
				comparer.FilterValue = publicQuery.FilterValue;
			}
			items.Sort(comparer);
		}

		/// <summary>
		/// Farm groups without a cache entry contribute no ids.
		/// </summary>
		private HashSet<Guid> GetIdsFromFarmGroupIds(IEnumerable<Guid> farmGroupIds)
		{
			var result = new HashSet<Guid>();
			foreach (var farmGroupId in farmGroupIds)
			{
				if (_farmGroupsQueryCache.TryGetValue(farmGroupId, out var itemsByFarmGroup))
				{
					result.UnionWith(itemsByFarmGroup);
				}
			}
			return result;
		}

		/// <summary>
		/// Ids missing from the item cache are skipped, so the list can be shorter than the ids
		/// given.
		/// </summary>
		private List<LookupIrrigationWaterAnalysis> GetFromItemsCache(IEnumerable<Guid> ids)
		{
			var result = new List<LookupIrrigationWaterAnalysis>();
			foreach (var id in ids)
			{
				if (_itemsCache.TryGetValue(id, out var item))
				{
					result.Add(item);
				}
			}
			return result;
		}

		private BusinessResult<List<LookupIrrigationWaterAnalysis>> LoadEntities(LookupIrrigationWaterAnalysisFilter filter)
		{
			return _load.Invoke(filter);
		}

		/// <summary>
		/// Resolves the service instance on every load.
		/// </summary>
		private static BusinessResult<List<LookupIrrigationWaterAnalysis>> DefaultLoad(LookupIrrigationWaterAnalysisFilter filter)
		{
			return ServiceProviderHelper<IInputIrrigationWaterAnalysisService>.Instance.Load(filter);
		}
	}
}
