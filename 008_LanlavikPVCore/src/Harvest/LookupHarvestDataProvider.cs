/*
 * Answers LookupHarvest queries from local caches and calls ILoadHarvestService only for what
 * those caches lack. GetEntities asks GetLoadingFilter for a narrowed filter covering missing ids,
 * botanical species, farm-group usage or search text. It loads that filter, records the result
 * with Add, then reads candidates back through GetCandidatesFromCache, applies the visibility
 * rules in ConvertToPublicResult and sorts. Harvests are held once by id in _itemsCache, while the
 * query caches hold only ids, so those caches are useful only while the matching items are in
 * _itemsCache. Clear and HarvestUsageChanged drop cached state so that later calls load it again.
 */
namespace Lanlavik.PV.Core.Harvest
{
   using System;
   using System.Collections.Generic;
   using System.Globalization;
   using System.Linq;
   using Lanlavik;
   using Lanlavik.ComponentModel;
   using Lanlavik.Data;
   using Lanlavik.IC.Common.Linq;
   using Lanlavik.PV.Common;
   using Lanlavik.PV.Common.Harvest;
   using Lanlavik.PV.Common.Lookup;
   using Lanlavik.ServiceModel;
   using Lanlavik.Windows.Rights;

   /// <summary>
   /// Lookup provider for LookupHarvest.
   /// </summary>
   public class LookupHarvestDataProvider : BusinessDataProviderBase
   {
      #region Fields
      /// <summary>
      /// The cache of harvest per id.
      /// </summary>
      private readonly Dictionary<Guid, LookupHarvest> _itemsCache;

      /// <summary>
      /// A cache of filter values already loaded to detect duplicated query.
      /// </summary>
      private readonly IncrementalFilterCache<Guid> _filterValueQueryCache;

      /// <summary>
      /// A cache of botanical species already loaded to detect duplicated query.
      /// </summary>
      private readonly Dictionary<int, HashSet<Guid>> _botSpeciesQueryCache;

      /// <summary>
      /// All harvest used per farm group.
      /// </summary>
      private readonly Dictionary<HarvestYearIdFarmGroupId, HashSet<Guid>> _usedHarvestPerFarmGroup;

      /// <summary>
      /// True if all harvests are already loaded.
      /// </summary>
      private bool _complete;

      /// <summary>
      /// The flag for the sorting used harvest puts first. It equals right ("217", "Afficher dans la page les intrants utilisés en tête de la liste").
      /// </summary>
      private readonly bool _sortUsedHarvestFirst;
      #endregion

      #region Construction
      /// <summary>
      /// Initializes a new instance of the <see cref="LookupHarvestDataProvider"/>.
      /// </summary>
      public LookupHarvestDataProvider()
      {
         _itemsCache = new Dictionary<Guid, LookupHarvest>();
         _filterValueQueryCache = new IncrementalFilterCache<Guid>();
         _botSpeciesQueryCache = new Dictionary<int, HashSet<Guid>>();
         _usedHarvestPerFarmGroup = new Dictionary<HarvestYearIdFarmGroupId, HashSet<Guid>>();
         // The right for function "217" is read once, at construction, so a later change to that
         // right is not seen by this instance.
         _sortUsedHarvestFirst = (int)FunctionManager.Instance.GetFunction("217").RightType > 0;
      }

      public static readonly ObjectDescription<LookupHarvestDataProvider> Description = new ObjectDescription<LookupHarvestDataProvider>(ObjectScope.StatelessClient);
      #endregion

      #region Public methods
      /// <summary>
      /// Clear query cache (item cache and filtered value query cache).
      /// </summary>
      public void Clear()
      {
         // All four caches are cleared together. Clearing only some would leave query caches
         // pointing to ids missing from _itemsCache, which GetFromItemsCache silently skips.
         // _complete is reset too.
         _complete = false;
         _itemsCache.Clear();
         _botSpeciesQueryCache.Clear();
         _filterValueQueryCache.Clear();
         _usedHarvestPerFarmGroup.Clear();
      }

      /// <summary>
      /// Invalidate used data for a given harvest year.
      /// </summary>
      /// <param name="harvestYearId">The id of the harvest year.</param>
      /// <param name="farmGroupIds">The farm group to be invalidated. If not set, all farm groups for the given harvest year.</param>
      public void HarvestUsageChanged(Guid harvestYearId, IEnumerable<Guid> farmGroupIds = null)
      {
         // An empty year id clears usage for every year and farm group, including the entries Sort
         // stores under the empty year id.
         if (harvestYearId == Guid.Empty)
         {
            _usedHarvestPerFarmGroup.Clear();
         }
         else if (farmGroupIds == null)
         {
            // ToList copies the matching keys first, because removing entries from a dictionary
            // while enumerating its keys would throw.
            foreach (var item in _usedHarvestPerFarmGroup.Keys.Where(item => item.HarvestYearId == harvestYearId).ToList())
            {
               _usedHarvestPerFarmGroup.Remove(item);
            }
         }
         else
         {
            foreach (var farmGroupId in farmGroupIds)
            {
               // Removing a key that was never loaded does nothing, so unknown farm groups are
               // harmless.
               _usedHarvestPerFarmGroup.Remove(new HarvestYearIdFarmGroupId(harvestYearId, farmGroupId));
            }
         }
      }

      /// <summary>
      /// Returns the Value of GetEntityBr, which stays unset when no harvest is found; any
      /// violations in the BusinessResult are not passed on to the caller.
      /// </summary>
      public LookupHarvest GetEntity(Guid id)
      {
         return GetEntityBr(id).Value;
      }

      public BusinessResult<LookupHarvest> GetEntityBr(Guid id)
      {
         // A single id goes through the IdsToLoad path, so an id already in _itemsCache costs no
         // service call.
         var filter = new LookupHarvestFilter
                          {
                             LoadingLevel = LoadingLevel.FromList,
                             IdsToLoad = new HashSet<Guid>(id.Yield())
                          };

         var res = GetEntities(filter);

         var br = new BusinessResult<LookupHarvest>();
         br.Merge(res);

         if (res.Value.IsNotNullOrEmpty())
         {
            br.Value = res.Value[0];
         }

         return br;
      }

      /// <summary>
      /// Retrieves filtered harvest.
      /// </summary>
      /// <param name="query">Filter within criteria.</param>
      /// <param name="br">Outcome of the request.</param>
      /// <returns>Filtered harvest.</returns>
      public IEnumerable<LookupHarvest> GetEntities(LookupHarvestFilter query, out BusinessResult br)
      {
         var res = GetEntities(query);
         br = res;
         return res.Value;
      }

      public BusinessResult<List<LookupHarvest>> GetEntities(LookupHarvestFilter query)
      {
         var result = new BusinessResult<List<LookupHarvest>>();
         var loadingFilter = GetLoadingFilter(query);
         if (loadingFilter != null)
         {
            var resLoading = LoadEntities(loadingFilter);
            result.Merge(resLoading);
            // When the service reports too many items, the loaded value is discarded and Add
            // records nothing, so the same query calls the service again next time.
            var loadedItems = resLoading.HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems) ? null : resLoading.Value;
            Add(loadingFilter, loadedItems);
            // With several farm groups, Add cannot attribute the loaded ids to a group, so usage
            // is fetched per group here. The harvests themselves are already in _itemsCache.
            if (loadedItems != null && loadingFilter.UsedActionOnly && loadingFilter.FarmGroupIds.Count > 1)
            {
               LoadMissingUsedHarvestPerFarmGroup(loadingFilter.HarvestYearId, loadingFilter.FarmGroupIds, result);
            }
         }

         // Candidates are always read from the cache, not from the load result, so items loaded by
         // earlier queries join the answer. For search text whose load was discarded this is null,
         // and sorting is skipped.
         result.Value = GetCandidatesFromCache(query);
         if (result.Value != null)
         {
            result.Value = ConvertToPublicResult(query, result.Value);
            Sort(result.Value, query, result);
         }

         return result;
      }

      /// <summary>
      /// Returns null when the cache already covers the query, and otherwise a filter limited to
      /// what is missing. The first of IdsToLoad, BotanicalSpeciesIds, UsedActionOnly and
      /// FilterValue that is set picks the branch, in the same order as Add and
      /// GetCandidatesFromCache. Example: a query for ids {A, B} with A cached yields a FromList
      /// filter for {B} only.
      /// </summary>
      public LookupHarvestFilter GetLoadingFilter(LookupHarvestFilter query)
      {
         if (query.IdsToLoad != null)
         {
            var filter = new LookupHarvestFilter
            {
               LoadingLevel = LoadingLevel.FromList,
               IdsToLoad = new HashSet<Guid>(query.IdsToLoad.Where(id => id != Guid.Empty).Where(id => _itemsCache.ContainsKey(id) == false))
            };
            if (filter.IdsToLoad.Count == 0)
            {
               return null;
            }

            return filter;
         }

         if (query.BotanicalSpeciesIds != null)
         {
            var filter = new LookupHarvestFilter
            {
               LoadingLevel = LoadingLevel.AllColumns,
               BotanicalSpeciesIds = query.BotanicalSpeciesIds.Where(id => _botSpeciesQueryCache.ContainsKey(id) == false).ToList()
            };
            if (filter.BotanicalSpeciesIds.Count == 0)
            {
               return null;
            }

            return filter;
         }

         if (query.UsedActionOnly)
         {
            // Example: for year Y and farm groups {F1, F2}, with (Y, F1) already cached, only F2
            // is requested.
            var missingFarmGroupIds = query.FarmGroupIds.Where(item => _usedHarvestPerFarmGroup.ContainsKey(new HarvestYearIdFarmGroupId(query.HarvestYearId, item)) == false).ToList();
            if (missingFarmGroupIds.Count == 0)
            {
               return null;
            }

            var filter = new LookupHarvestFilter
            {
               LoadingLevel = LoadingLevel.AllColumns,
               UsedActionOnly = true,
               HarvestYearId = query.HarvestYearId,
               FarmGroupIds = missingFarmGroupIds
            };
            return filter;
         }


         // With no search text and no narrowing criteria, all harvests are loaded; once Add sets
         // _complete, such queries use the cache only.
         if (query.FilterValue == null)
         {
            var filter = _complete == false
                            ? new LookupHarvestFilter { LoadingLevel = LoadingLevel.AllColumns }
                            : null;
            return filter;
         }

         // Empty search text loads nothing, and GetCandidatesFromCache answers it with an empty
         // list.
         if (query.FilterValue == String.Empty)
         {
            return null;
         }

         // The text is stripped of diacritics and upper-cased in the current culture, as in
         // GetCandidatesFromCache. The normalised text also becomes the loading filter's
         // FilterValue, which Add uses as the cache key.
         var filterValue = query.FilterValue.RemoveDiacritics().ToUpper(CultureInfo.CurrentCulture);
         if (_filterValueQueryCache.TryGet(filterValue, out _) == true)
         {
            return null;
         }

         var filterResult = new LookupHarvestFilter
         {
            LoadingLevel = LoadingLevel.AutocompleteColumns,
            FilterValue = filterValue
         };
         return filterResult;
      }

      /// <summary>
      /// Every loaded item goes into _itemsCache first. Then the query cache matching the filter's
      /// branch records which ids answered it. A null list, as GetEntities passes after a discarded
      /// load, records nothing.
      /// </summary>
      public void Add(LookupHarvestFilter loadingFilter, List<LookupHarvest> items)
      {
         if (items == null)
         {
            return;
         }

         MergeInItemsCache(items);

         // Loads by id need no query cache, because later lookups read _itemsCache by id directly.
         if (loadingFilter.IdsToLoad == null)
         {
            if (loadingFilter.BotanicalSpeciesIds != null)
            {
               foreach (var pair in items.GroupBy(item => item.BotanicalSpeciesId))
               {
                  // Species with no returned harvest get no entry, so a later query for them calls
                  // the service again.
                  _botSpeciesQueryCache[pair.Key] = new HashSet<Guid>(pair.Select(item => item.Id));
               }
            }
            else if (loadingFilter.UsedActionOnly)
            {
               // The result holds only ids, not their farm group, so it can be attributed to a
               // farm group only when exactly one was requested. With several, nothing is recorded
               // here, and GetEntities loads the usage per farm group.
               if (loadingFilter.FarmGroupIds.Count == 1)
               {
                  _usedHarvestPerFarmGroup.Add(new HarvestYearIdFarmGroupId(loadingFilter.HarvestYearId, loadingFilter.FarmGroupIds[0]), new HashSet<Guid>(items.Select(item => item.Id)));
               }
            }
            else if (loadingFilter.FilterValue != null)
            {
               _filterValueQueryCache.Add(loadingFilter.FilterValue, items.Select(item => item.Id).ToList());
            }
            else
            {
               // Only a load with none of the narrowing criteria reaches this branch and marks the
               // cache as holding every harvest.
               _complete = true;
            }
         }
      }

      /// <summary>
      /// Only the branch's ids are selected here; ConvertToPublicResult applies the remaining
      /// criteria afterwards.
      /// </summary>
      private List<LookupHarvest> GetCandidatesFromCache(LookupHarvestFilter query)
      {
         List<LookupHarvest> cachedResult;
         if (query.IdsToLoad != null)
         {
            cachedResult = GetFromItemsCache(query.IdsToLoad);
         }
         else if (query.BotanicalSpeciesIds != null)
         {
            var idsByBotanicalSpecies = GetIdsFromBotanicalSpecies(query.BotanicalSpeciesIds);
            cachedResult = GetFromItemsCache(idsByBotanicalSpecies);
         }
         else if (query.UsedActionOnly)
         {
            var usedActionIds = GetIdsFromUsedHarvests(query.HarvestYearId, query.FarmGroupIds);
            cachedResult = GetFromItemsCache(usedActionIds);
         }
         else if (query.FilterValue != null)
         {
            if (query.FilterValue != String.Empty)
            {
               var filterValue = query.FilterValue.RemoveDiacritics().ToUpper(CultureInfo.CurrentCulture);
               _filterValueQueryCache.TryGet(filterValue, out var ids);
               cachedResult = ids != null ? GetFromItemsCache(ids) : null;
            }
            else
            {
               cachedResult = new List<LookupHarvest>();
            }
         }
         else
         {
            // Returns every cached item, including items loaded by narrower queries; this is the
            // full list only after a complete load has succeeded.
            cachedResult = GetFromItemsCache(_itemsCache.Keys);
         }

         return cachedResult;
      }

      private void MergeInItemsCache(IEnumerable<LookupHarvest> items)
      {
         foreach (var item in items)
         {
            // The indexer replaces an existing entry, so the most recently loaded instance wins,
            // whatever loading level it came with.
            _itemsCache[item.Id] = item;
         }
      }

      /// <summary>
      /// Each criterion hides items in turn. SelectedKeys is applied last, through Show, after all
      /// Hide rules have run.
      /// </summary>
      private List<LookupHarvest> ConvertToPublicResult(LookupHarvestFilter filter, IEnumerable<LookupHarvest> cachedResult)
      {
         var visibility = new ItemsVisibility<LookupHarvest>(cachedResult);

         // If IdsToLoad is specified, only items with these ids could be visible
         if (filter.IdsToLoad != null)
         {
            visibility.Hide(item => filter.IdsToLoad.Contains(item.Id) == false);
         }

         if (filter.HarvestKinds != 0)
         {
            // HarvestKinds is a bit set: an item stays if it shares at least one bit with the
            // filter, and 0 means no restriction.
            visibility.Hide(item => (item.HarvestKind & filter.HarvestKinds) == 0);
         }

         if (filter.ShowVisible == false)
         {
            // IsVisible is compared with 1 and 0. With both ShowVisible and ShowHidden false,
            // every item holding either value is hidden.
            visibility.Hide(item => item.IsVisible == 1);
         }

         if (filter.ShowHidden == false)
         {
            visibility.Hide(item => item.IsVisible == 0);
         }

         if (filter.BotanicalSpeciesIds != null)
         {
            var ids = new HashSet<int>(filter.BotanicalSpeciesIds);
            visibility.Hide(item => ids.Contains(item.BotanicalSpeciesId) == false);
         }

         if (filter.ToHide != null)
         {
            visibility.Hide(item => filter.ToHide.Contains(item.Id));
         }

         if (filter.FilterValue != null)
         {
            var search = new StringWithoutDiacriticsSearch
            {
               Search = filter.FilterValue,
               IgnoreCase = true
            };
            visibility.Hide(item => search.ContainsSearch(item.Name) == false);
         }

         if (filter.UsedActionOnly)
         {
            // Uses only cached usage for the filter's year; a farm group whose usage is not cached
            // adds no ids, so its harvests are hidden.
            var ids = GetIdsFromUsedHarvests(filter.HarvestYearId, filter.FarmGroupIds);
            visibility.Hide(item => ids.Contains(item.Id) == false);
         }

         if (filter.SelectedKeys != null)
         {
            visibility.Show(item => filter.SelectedKeys.Contains(item.Id));
         }

         return visibility.GetVisible();
      }

      /// <summary>
      /// Sets IsUsed on every returned harvest, then sorts them with LookupHarvestComparer. When
      /// the right is off or ShowUsageFarmGroupId is null, IsUsed is reset to 0.
      /// </summary>
      private void Sort(List<LookupHarvest> harvests, LookupHarvestFilter publicQuery, BusinessResult br)
      {
         if (_sortUsedHarvestFirst == true && publicQuery.ShowUsageFarmGroupId is { } usedHarvestFarmGroupId)
         {
            var farmGroupIds = new[] { usedHarvestFarmGroupId };
            // This usage covers all harvest years: an empty year id is sent as null, and the
            // result is cached under the empty year id, apart from per-year entries.
            LoadMissingUsedHarvestPerFarmGroup(Guid.Empty, farmGroupIds, br);
            var used = GetIdsFromUsedHarvests(Guid.Empty, farmGroupIds);
            foreach (var harvest in harvests)
            {
               harvest.IsUsed = used.Contains(harvest.Id) ? (short)1 : (short)0;
            }
         }
         else
         {
            foreach (var harvest in harvests)
            {
               harvest.IsUsed = 0;
            }
         }

         var comparer = new LookupHarvestComparer();
         if (string.IsNullOrEmpty(publicQuery.FilterValue) == false)
         {
            // The search text is handed to the comparer only when it is non-empty.
            comparer.FilterValue = publicQuery.FilterValue;
         }
         harvests.Sort(comparer);
      }

      /// <summary>
      /// Requests only the farm groups with no cached usage for this year id, and merges service
      /// messages into br. A farm group the service does not return stays missing and is requested
      /// again on a later call.
      /// </summary>
      private void LoadMissingUsedHarvestPerFarmGroup(Guid harvestYearId, IList<Guid> farmGroupIds, BusinessResult br)
      {
         var missingFarmGroupIds = farmGroupIds.Where(id => _usedHarvestPerFarmGroup.ContainsKey(new HarvestYearIdFarmGroupId(harvestYearId, id)) == false).ToList();
         if (missingFarmGroupIds.Count > 0)
         {
            Guid? harvestYearIdOrNull = null;
            if (harvestYearId != Guid.Empty)
            {
               harvestYearIdOrNull = harvestYearId;
            }
            var usedHarvests = ServiceProviderHelper<ILoadHarvestService>.Instance.GetUsedHarvests(harvestYearIdOrNull, missingFarmGroupIds);
            br.Merge(usedHarvests);

            foreach (var pair in usedHarvests.Value)
            {
               _usedHarvestPerFarmGroup.Add(new HarvestYearIdFarmGroupId(harvestYearId, pair.Key), new HashSet<Guid>(pair.Value));
            }
         }
      }

      /// <summary>
      /// Unions the cached usage sets of the given farm groups. Groups not cached add nothing, so
      /// the result can be empty.
      /// </summary>
      private HashSet<Guid> GetIdsFromUsedHarvests(Guid harvestYearId, IEnumerable<Guid> farmGroupIds)
      {
         var result = new HashSet<Guid>();
         foreach (var farmGroupId in farmGroupIds)
         {
            if (_usedHarvestPerFarmGroup.TryGetValue(new HarvestYearIdFarmGroupId(harvestYearId, farmGroupId), out var ids))
            {
               result.UnionWith(ids);
            }
         }

         return result;
      }

      /// <summary>
      /// Unions the harvest ids recorded for the given species. A species that was never loaded, or
      /// that returned nothing, adds no ids.
      /// </summary>
      private HashSet<Guid> GetIdsFromBotanicalSpecies(IEnumerable<int> botSpeciesIds)
      {
         var result = new HashSet<Guid>();
         foreach (var botSpeciesId in botSpeciesIds)
         {
            if (_botSpeciesQueryCache.TryGetValue(botSpeciesId, out var ids))
            {
               result.UnionWith(ids);
            }
         }

         return result;
      }

      /// <summary>
      /// Ids missing from _itemsCache are skipped without error, and the result keeps the order in
      /// which the ids are enumerated.
      /// </summary>
      private List<LookupHarvest> GetFromItemsCache(IEnumerable<Guid> ids)
      {
         var result = new List<LookupHarvest>();
         foreach (var id in ids)
         {
            if (_itemsCache.TryGetValue(id, out var harvest))
            {
               result.Add(harvest);
            }
         }

         return result;
      }

      private static BusinessResult<List<LookupHarvest>> LoadEntities(LookupHarvestFilter filter)
      {
         return ServiceProviderHelper<ILoadHarvestService>.Instance.LoadHarvests(filter);
      }
      #endregion
   }
}
