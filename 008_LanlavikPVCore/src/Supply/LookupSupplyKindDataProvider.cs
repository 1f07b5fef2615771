/*
 * Keeps the supply-kind lookup list in an in-memory cache and answers filtered queries from it.
 * When the cache is empty, the full list is loaded from the supply service. Each query picks its
 * candidates by explicit ids, by kind flags, or takes the whole cache. It then narrows them by
 * hidden ids, categories, kinds, a name prefix and, optionally, by whether a kind is used in
 * seeds, phyto, fertilizer or other supplies, and sorts by name. Usage sets are cached separately
 * and loaded lazily. Notifier events drop the matching usage caches, while Clear and Reset also
 * empty the item cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.IC.Common.Linq;

namespace Lanlavik.PV.Core.Supply
{
    public class LookupSupplyKindDataProvider : BusinessDataProviderBase
    {
        public static readonly ObjectDescription<LookupSupplyKindDataProvider> ContextDescription
            = new ObjectDescription<LookupSupplyKindDataProvider>(ObjectScope.Context);

        /// <summary>
        /// Keyed by item Id; an empty cache means not loaded, so GetEntities reloads the full list
        /// whenever Count is zero.
        /// </summary>
        private readonly Dictionary<int, LookupSupplyKind> _itemsCache;
        /// <summary>
        /// Each farm group maps to the kind ids used in seeds; a missing key means that group has
        /// not been loaded yet.
        /// </summary>
        private readonly Dictionary<Guid, HashSet<int>> _usedSupplyKindsInSeedsPerFarmGroup;
        private readonly Dictionary<Guid, HashSet<int>> _usedSupplyKindsInFertilizerPerFarmGroup;
        private readonly Dictionary<Guid, HashSet<int>> _usedSupplyKindsInOtherSupplyPerFarmGroup;
        /// <summary>
        /// Phyto usage is not split by farm group; null means not loaded, and it is filled on first
        /// need.
        /// </summary>
        private HashSet<int> _usedSupplyKindsInPhyto;

        public LookupSupplyKindDataProvider()
        {
            this._itemsCache = new Dictionary<int, LookupSupplyKind>();
            this._usedSupplyKindsInSeedsPerFarmGroup = new Dictionary<Guid, HashSet<int>>();
            this._usedSupplyKindsInFertilizerPerFarmGroup = new Dictionary<Guid, HashSet<int>>();
            this._usedSupplyKindsInOtherSupplyPerFarmGroup = new Dictionary<Guid, HashSet<int>>();
            this._usedSupplyKindsInPhyto = null;
            // Each subscription drops only the usage cache for its own area, so the next filtered
            // query reloads just that data; the item cache is kept.
            this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(SupplyDataChangedNotifierDescriptions.SeedDataChangedNotifierDescription).Notified += this.SeedChanged;
            this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(SupplyDataChangedNotifierDescriptions.FertilizerDataChangedNotifierDescription).Notified += this.FertilizerChanged;
            this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(SupplyDataChangedNotifierDescriptions.PhytoDataChangedNotifierDescription).Notified += this.PhytoChanged;
            this.InstanceFor<UINotifier<OtherSupplyBusinessFilterNotifierEventArgs>>(SupplyBusinessFilterNotifierDescriptions.OtherSupplyBusinessFilterNotifierDescription).Notified += OtherSupplyChanged;
            this.InstanceFor<UINotifier<ActionBusinessFilterNotifierEventArgs>>(ActionBusinessFilterNotifierDescriptions.ActionBusinessFilterNotifierDescription).Notified += ActionChanged;
        }

        /// <summary>
        /// Any action change invalidates all four usage caches at once, but leaves the item list
        /// alone.
        /// </summary>
        private void ActionChanged(object sender, ActionBusinessFilterNotifierEventArgs e)
        {
            this._usedSupplyKindsInPhyto = null;
            this._usedSupplyKindsInOtherSupplyPerFarmGroup.Clear();
            this._usedSupplyKindsInSeedsPerFarmGroup.Clear();
            this._usedSupplyKindsInFertilizerPerFarmGroup.Clear();
        }

        private void OtherSupplyChanged(object sender, OtherSupplyBusinessFilterNotifierEventArgs e)
        {
            this._usedSupplyKindsInOtherSupplyPerFarmGroup.Clear();
        }

        private void PhytoChanged(object sender, DataChangedNotifierEventArgs e)
        {
            this._usedSupplyKindsInPhyto = null;
        }

        private void FertilizerChanged(object sender, DataChangedNotifierEventArgs e)
        {
            this._usedSupplyKindsInFertilizerPerFarmGroup.Clear();
        }

        private void SeedChanged(object sender, DataChangedNotifierEventArgs e)
        {
            this._usedSupplyKindsInSeedsPerFarmGroup.Clear();
        }

        /// <summary>
        /// After this, the next GetEntities call loads the full list from the service again.
        /// </summary>
        public void Clear()
        {
            this._itemsCache.Clear();
            this._usedSupplyKindsInSeedsPerFarmGroup.Clear();
            this._usedSupplyKindsInFertilizerPerFarmGroup.Clear();
            this._usedSupplyKindsInOtherSupplyPerFarmGroup.Clear();
            this._usedSupplyKindsInPhyto = null;
        }

        /// <summary>
        /// Replaces the cache with the given items, so later queries use only these without calling
        /// the service; an empty list leaves the cache empty and triggers a load on the next query.
        /// </summary>
        public void Reset(IList<LookupSupplyKind> items)
        {
            this.Clear();
            MergeInItemsCache(items);
        }

        public LookupSupplyKind GetEntity(int id)
        {
            // Returns null when id is 0 or the initial load failed. A nonzero id absent from the
            // cache throws KeyNotFoundException from the cache indexer in GetEntities.
            return GetEntityBr(id).Value;
        }

        public BusinessResult<LookupSupplyKind> GetEntityBr(int id)
        {
            var filter = new LookupSupplyKindFilter{LoadingLevel = LoadingLevel.CustomLevel, IdsToLoad = new HashSet<int>(id.Yield())};
            var result = GetEntities(filter);
            var br = new BusinessResult<LookupSupplyKind>();
            br.Merge(result);
            if (result.Value.IsNotNullOrEmpty())
            {
                br.Value = result.Value[0];
            }
            return br;
        }

        public IEnumerable<LookupSupplyKind> GetEntities(LookupSupplyKindFilter query, out BusinessResult br)
        {
            var result = GetEntities(query);
            br = result;
            return result.Value;
        }

        public BusinessResult<List<LookupSupplyKind>> GetEntities(LookupSupplyKindFilter query)
        {
            BusinessResult<List<LookupSupplyKind>> br;
            BusinessResult<List<LookupSupplyKind>> loaded = null;

            // If the load returns no list, the service result is returned as is and the cache
            // stays empty, so the next call tries again.
            if (this._itemsCache.Count == 0)
            {
                var filter = new LookupSupplyKindFilter{LoadingLevel = LoadingLevel.Full};
                loaded = LoadEntities(filter);
                if (loaded.Value == null)
                {
                    return loaded;
                }
                MergeInItemsCache(loaded.Value);
            }

            br = new BusinessResult<List<LookupSupplyKind>>();
            // Load messages reach the caller only on the call that actually filled the cache.
            if (loaded != null)
            {
                br.Merge(loaded);
            }

            // Id 0 is skipped. Every other id must exist in the cache, or the dictionary indexer
            // throws.
            if (query.IdsToLoad != null)
            {
                br.Value = query.IdsToLoad.Where(id => id != 0).Select(item => this._itemsCache[item]).ToList();
            }
            else if (query.SupplyKinds != SupplyKinds.None)
            {
                // The flag values come back as strings and are parsed as invariant-culture
                // integers, each used as an item id.
                br.Value = query.SupplyKinds.GetFlagedDataValues().Select(item => int.Parse(item, CultureInfo.InvariantCulture)).Where(id => id != 0)
                                .Select(item => this._itemsCache[item]).ToList();
            }
            else
            {
                br.Value = this._itemsCache.Values.ToList();
            }

            if (br.Value != null)
            {
                // The usage filters may call the service, and their messages are merged into br
                // here.
                br.Value = this.ConvertToPublicResult(query, br.Value, br);

                Sort(br.Value);
            }

            return br;
        }

        private List<LookupSupplyKind> ConvertToPublicResult(LookupSupplyKindFilter publicQuery, IEnumerable<LookupSupplyKind> cachedResult, BusinessResult br)
        {
            var result = cachedResult;

            // Requested ids are hidden except the current one; with affected {3, 5} and current 5,
            // only item 3 is removed.
            if (publicQuery.AffectedSupplyKindIds.IsNotNullOrEmpty())
            {
                var toHide = new HashSet<int>(publicQuery.AffectedSupplyKindIds);
                toHide.Remove(publicQuery.CurrentSupplyKindId);
                result = result.Where(item => !toHide.Contains(item.Id));
            }

            if (publicQuery.IdsToLoad.IsNotNullOrEmpty())
            {
                result = result.Where(item => publicQuery.IdsToLoad.Contains(item.Id));
            }
            if (publicQuery.SupplyCategories != SupplyCategories.None)
            {
                // Keeps an item when its category id shares at least one bit with the requested
                // flags; id 4 passes mask 6 but not mask 3.
                result = result.Where(item => (publicQuery.SupplyCategories & (SupplyCategories)item.SupplyCategoryId) != 0);
            }
            if (publicQuery.SupplyKinds != SupplyKinds.None)
            {
                var ids = new HashSet<int>(publicQuery.SupplyKinds.GetFlagedDataValues().Select(item => int.Parse(item, CultureInfo.InvariantCulture)));
                result = result.Where(item => ids.Contains(item.Id));
            }
            if (publicQuery.FilterValue != null)
            {
                // Keeps items whose name starts with the filter text, with case ignored; an empty
                // filter string still runs the search, only null skips it.
                var search = new StringWithoutDiacriticsSearch();
                search.Search = publicQuery.FilterValue;
                search.IgnoreCase = true;
                result = result.Where(item => search.StartsWithSearch(item.Name));
            }

            if (publicQuery.OnlyUsedSupplyKindsInSeed || publicQuery.OnlyUsedSupplyKindsInPhyto || publicQuery.OnlyUsedSupplyKindsInFertilizer 
                || publicQuery.OnlyUsedSupplyKindsInOtherSupply)
            {
                // Guid.Empty is always queried first, so usage stored under the empty key is added
                // to that of the requested farm groups.
                var farmGroupIds = new List<Guid>();
                farmGroupIds.Add(Guid.Empty);
                if (publicQuery.FarmGroupIds != null)
                {
                    farmGroupIds.AddRange(publicQuery.FarmGroupIds);
                }
                // The predicates are combined with OR: with seed and phyto both requested, a kind
                // used only in phyto still passes.
                var predicates = new List<Predicate<LookupSupplyKind>>();

                if (publicQuery.OnlyUsedSupplyKindsInSeed)
                {
                    // Only farm groups not yet cached are sent to the service; the union is then
                    // taken over all requested groups.
                    LoadMissingUsedSupplyKindsPerFarmGroup(farmGroupIds, this._usedSupplyKindsInSeedsPerFarmGroup,
                                                           ids => ServiceProviderHelper<ILoadSupplyService>.Instance.GetUsedSupplyKindsInSeeds(ids), br);
                    var usedKinds = GetUsedSupplyKinds(farmGroupIds, this._usedSupplyKindsInSeedsPerFarmGroup);
                    predicates.Add(item => usedKinds.Contains(item.Id));
                }
                if (publicQuery.OnlyUsedSupplyKindsInPhyto)
                {
                    LoadMissingUsedSupplyKindsInPhyto(br);
                    // The lambda reads the field when the query runs at ToList below, after the
                    // load above has set it.
                    predicates.Add(item => this._usedSupplyKindsInPhyto.Contains(item.Id));
                }
                if (publicQuery.OnlyUsedSupplyKindsInFertilizer)
                {
                    LoadMissingUsedSupplyKindsPerFarmGroup(farmGroupIds, this._usedSupplyKindsInFertilizerPerFarmGroup,
                                                           ids => ServiceProviderHelper<ILoadSupplyService>.Instance.GetUsedSupplyKindsInFertilizer(ids), br);
                    var usedKinds = GetUsedSupplyKinds(farmGroupIds, this._usedSupplyKindsInFertilizerPerFarmGroup);
                    predicates.Add(item => usedKinds.Contains(item.Id));
                }
                if (publicQuery.OnlyUsedSupplyKindsInOtherSupply)
                {
                    LoadMissingUsedSupplyKindsPerFarmGroup(farmGroupIds, this._usedSupplyKindsInOtherSupplyPerFarmGroup,
                                                           ids => ServiceProviderHelper<ILoadSupplyService>.Instance.GetUsedSupplyKindsInOtherSupply(ids), br);
                    var usedKinds = GetUsedSupplyKinds(farmGroupIds, this._usedSupplyKindsInOtherSupplyPerFarmGroup);
                    predicates.Add(item => usedKinds.Contains(item.Id));
                }
                result = result.Where(item => predicates.Any(p => p(item)));
            }

            // Materializing here runs all deferred Where clauses, including the usage loads
            // already done above.
            return result.ToList();
        }

        private static void Sort(List<LookupSupplyKind> supplies)
        {
            // Ordinal comparison orders by character code, so "Zinc" sorts before "ammonium".
            supplies.Sort((x, y) => String.CompareOrdinal(x.Name, y.Name));
        }

        /// <summary>
        /// An item whose Id is already cached overwrites the earlier entry.
        /// </summary>
        private void MergeInItemsCache(IEnumerable<LookupSupplyKind> items)
        {
            foreach (var item in items)
            {
                this._itemsCache[item.Id] = item;
            }
        }

        private static void LoadMissingUsedSupplyKindsPerFarmGroup(IList<Guid> farmGroupIds, Dictionary<Guid, HashSet<int>> cache,
                                                                   Func<IList<Guid>, BusinessResult<Dictionary<Guid, List<int>>>> loader, BusinessResult br)
        {
            // Groups the loader does not return stay missing and are requested again on the next
            // query.
            var missingIds = farmGroupIds.Where(id => !cache.ContainsKey(id)).ToList();
            // With every group cached, no service call is made and br is left untouched.
            if (missingIds.Count == 0)
            {
                return;
            }

            var results = loader(missingIds);
            br.Merge(results);
            foreach (var kvp in results.Value)
            {
                cache.Add(kvp.Key, new HashSet<int>(kvp.Value));
            }
        }

        /// <summary>
        /// Groups absent from the cache add nothing; with group A {1, 2} and the empty key {2, 7},
        /// the result is {1, 2, 7}.
        /// </summary>
        private static HashSet<int> GetUsedSupplyKinds(IEnumerable<Guid> farmGroupIds, Dictionary<Guid, HashSet<int>> cache)
        {
            var result = new HashSet<int>();
            foreach (var id in farmGroupIds)
            {
                HashSet<int> usedKinds;
                if (cache.TryGetValue(id, out usedKinds))
                {
                    result.UnionWith(usedKinds);
                }
            }
            return result;
        }

        private void LoadMissingUsedSupplyKindsInPhyto(BusinessResult br)
        {
            // Loaded once, until PhytoChanged, ActionChanged or Clear sets the field back to null.
            if (this._usedSupplyKindsInPhyto != null)
            {
                return;
            }

            var results = ServiceProviderHelper<ILoadSupplyService>.Instance.GetUsedSupplyKindsInPhyto();
            br.Merge(results);
            this._usedSupplyKindsInPhyto = new HashSet<int>(results.Value);
        }

        static private BusinessResult<List<LookupSupplyKind>> LoadEntities(LookupSupplyKindFilter filter)
        {
            BusinessResult resultForGettingSupplyKinds;
            // The out result from the service is merged so that its messages travel with the
            // returned list.
            var br = new BusinessResult<List<LookupSupplyKind>> { Value = (List<LookupSupplyKind>)ServiceProviderHelper<ILoadSupplyService>.Instance.LoadSupplyKinds(filter, out resultForGettingSupplyKinds) };
            br.Merge(resultForGettingSupplyKinds);
            return br;
        }
    }
}
