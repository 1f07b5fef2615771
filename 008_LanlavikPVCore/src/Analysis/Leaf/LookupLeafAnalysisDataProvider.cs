/*
 * Serves lookup leaf analyses from local caches and asks the service only for what the caches
 * cannot answer yet. Each query first goes through GetLoadingFilter. It picks one criterion in the
 * order ids, farm groups, filter value, then everything, and keeps only the part that is still
 * missing. Add merges the loaded items into the caches. The answer is always read back from the
 * cache, then filtered and sorted for the caller. Change notifications keep the cached items in
 * step with added, updated and deleted analyses.
 */
namespace Lanlavik.PV.Core.Analysis.Leaf {
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Analysis.Leaf;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Core.Analysis;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    
    public class LookupLeafAnalysisDataProvider : BusinessDataProviderBase {
        
        public static readonly ObjectDescription<LookupLeafAnalysisDataProvider> Description = new ObjectDescription<LookupLeafAnalysisDataProvider>(ObjectScope.Unique);
        
        /// <summary>
        /// Loader used for every service round trip. The parameterless constructor supplies
        /// DefaultLoad, and the other constructor lets a different loader be passed in.
        /// </summary>
        private readonly Func<LookupLeafAnalysisFilter, BusinessResult<List<LookupLeafAnalysis>>> _load;
        
        /// <summary>
        /// Every item ever loaded or notified, by id. Query answers are read from this dictionary.
        /// </summary>
        private readonly Dictionary<Guid, LookupLeafAnalysis> _itemsCache;
        
        /// <summary>
        /// Ids per farm group. A key exists only for groups whose items were loaded by a farm group
        /// query, so a missing key means that group still has to be loaded.
        /// </summary>
        private readonly Dictionary<Guid, HashSet<Guid>> _farmGroupsQueryCache;
        
        /// <summary>
        /// Ids returned per loaded filter value, keyed by the value with diacritics removed and
        /// upper-cased in the current culture.
        /// </summary>
        private readonly IncrementalFilterCache<Guid> _filterValueQueryCache;
        
        /// <summary>
        /// Set once a load with no criterion has been cached. After that, a query with no ids, farm
        /// groups or filter value needs no load. Clear resets it.
        /// </summary>
        private bool _complete;
        
        public LookupLeafAnalysisDataProvider() : 
                this(LookupLeafAnalysisDataProvider.DefaultLoad) {
        }
        
        public LookupLeafAnalysisDataProvider(Func<LookupLeafAnalysisFilter, BusinessResult<List<LookupLeafAnalysis>>> load) {
            this._load = load;
            this._itemsCache = new Dictionary<Guid, LookupLeafAnalysis>();
            this._farmGroupsQueryCache = new Dictionary<Guid, HashSet<Guid>>();
            this._filterValueQueryCache = new IncrementalFilterCache<Guid>();
            this.InstanceFor<UINotifier<LeafAnalysisDataChangedNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.LeafAnalysisDataChangedNotifierDescription).Notified += this.LeafAnalysisDataChanged_Notified;
        }
        
        /// <summary>
        /// Applies updates first, then additions, then deletions, so an analysis listed as both
        /// updated and deleted in one notification ends up removed.
        /// </summary>
        private void LeafAnalysisDataChanged_Notified(object sender, LeafAnalysisDataChangedNotifierEventArgs e) {
            if ((e.Updated != null)) {
                foreach (LeafAnalysis item in e.Updated) {
                    // Only analyses already cached are refreshed, and an update for an uncached id
                    // is ignored. Removing the old entry first also drops the id from its previous
                    // farm group set when the farm group changed.
                    if (this._itemsCache.ContainsKey(item.Id)) {
                        this.Remove(this._itemsCache[item.Id]);
                        this.Add(new LookupLeafAnalysis(item));
                    }
                }
            }
            if ((e.Added != null)) {
                foreach (LeafAnalysis item in e.Added) {
                    // An id already cached, for example when it was loaded before its add
                    // notification arrived, is replaced.
                    this.Add(new LookupLeafAnalysis(item));
                }
            }
            if ((e.Deleted != null)) {
                foreach (LeafAnalysis item in e.Deleted) {
                    // The lookup built from the deleted analysis is used only for its id and farm
                    // group id.
                    this.Remove(new LookupLeafAnalysis(item));
                }
            }
        }
        
        /// <summary>
        /// Drops all cached data, so later queries go to the loader again.
        /// </summary>
        public void Clear() {
            _itemsCache.Clear();
            _farmGroupsQueryCache.Clear();
            _filterValueQueryCache.Clear();
            _complete = false;
        }
        
        /// <summary>
        /// Records one item. It joins a farm group set only when that group was already loaded, so
        /// an unloaded group still triggers its own load later. The filter value cache is not
        /// touched, so a new item is missing from earlier filter value answers.
        /// </summary>
        private void Add(LookupLeafAnalysis item) {
            HashSet<Guid> idsCache;
            if (_farmGroupsQueryCache.TryGetValue(item.FarmGroupId, out idsCache)) {
                idsCache.Add(item.Id);
            }
            _itemsCache[item.Id] = item;
        }
        
        /// <summary>
        /// Mirror of the item Add: removes the id from its farm group set, if that group is loaded,
        /// and from the item cache. Ids still listed in the filter value cache are skipped later by
        /// GetFromItemsCache because the item is gone.
        /// </summary>
        private void Remove(LookupLeafAnalysis item) {
            HashSet<Guid> idsCache;
            if (_farmGroupsQueryCache.TryGetValue(item.FarmGroupId, out idsCache)) {
                idsCache.Remove(item.Id);
            }
            _itemsCache.Remove(item.Id);
        }
        
        /// <summary>
        /// Returns only the value and drops the business result, so violations do not reach the
        /// caller.
        /// </summary>
        public LookupLeafAnalysis GetEntity(Guid id) {
            return this.GetEntityBr(id).Value;
        }
        
        /// <summary>
        /// Runs a one-id query through GetEntities and merges in any violations. The value is the
        /// first match and stays unset when nothing matched, for example for Guid.Empty, which
        /// GetLoadingFilter never loads.
        /// </summary>
        public BusinessResult<LookupLeafAnalysis> GetEntityBr(Guid id) {
            LookupLeafAnalysisFilter query = new LookupLeafAnalysisFilter();
            query.Ids = new HashSet<Guid>(id.Yield());
            BusinessResult<List<LookupLeafAnalysis>> br = this.GetEntities(query);
            BusinessResult<LookupLeafAnalysis> result = new BusinessResult<LookupLeafAnalysis>();
            result.Merge(br);
            if (EnumerableHelper.IsNotNullOrEmpty(br.Value)) {
                result.Value = br.Value[0];
            }
            return result;
        }
        
        /// <summary>
        /// Out-parameter form of GetEntities that hands back the items and the business result
        /// separately.
        /// </summary>
        public IEnumerable<LookupLeafAnalysis> GetEntities(LookupLeafAnalysisFilter query, out BusinessResult br) {
            BusinessResult<List<LookupLeafAnalysis>> result = this.GetEntities(query);
            br = result;
            return result.Value;
        }
        
        /// <summary>
        /// Loads only what GetLoadingFilter reports as missing, caches it, then answers from the
        /// cache. A HasTooManyItems violation keeps the loaded list out of the caches, because Add
        /// returns at once on null, but the violation is still merged into the result.
        /// </summary>
        public BusinessResult<List<LookupLeafAnalysis>> GetEntities(LookupLeafAnalysisFilter query) {
            BusinessResult<List<LookupLeafAnalysis>> result = new BusinessResult<List<LookupLeafAnalysis>>();
            LookupLeafAnalysisFilter loadingFilter = GetLoadingFilter(query);
            if ((loadingFilter != null)) {
                BusinessResult<List<LookupLeafAnalysis>> br = LoadEntities(loadingFilter);
                result.Merge(br);
                Add(loadingFilter, br.HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems) ? null : br.Value);
            }
            // The value is null when a non-empty filter value has no cached answer, for example
            // after a too-many-items load. In that case filtering and sorting are skipped.
            result.Value = GetCandidatesFromCache(query);
            if ((result.Value != null)) {
                result.Value = ConvertToPublicResult(query, result.Value);
                Sort(result.Value, query);
            }
            return result;
        }
        
        /// <summary>
        /// Takes the first criterion that is set among ids, farm group ids and filter value, or
        /// none, and reduces it to what is not cached yet. Null means no load is needed.
        /// </summary>
        public LookupLeafAnalysisFilter GetLoadingFilter(LookupLeafAnalysisFilter query) {
            if ((query.Ids != null)) {
                LookupLeafAnalysisFilter loadingFilter = new LookupLeafAnalysisFilter();
                // Example: for ids {A, B, Guid.Empty} with A cached, only B is loaded. If every id
                // is cached, the set is empty and null is returned.
                loadingFilter.Ids = new HashSet<Guid>(query.Ids.Where((id) => (id != Guid.Empty)).Where((id) => !_itemsCache.ContainsKey(id)));
                if ((loadingFilter.Ids.Count == 0)) {
                    return null;
                }
                return loadingFilter;
            }
            if ((query.FarmGroupIds != null)) {
                LookupLeafAnalysisFilter loadingFilter = new LookupLeafAnalysisFilter();
                // Only farm groups with no entry in the group cache are requested.
                loadingFilter.FarmGroupIds = query.FarmGroupIds.Where((id) => !_farmGroupsQueryCache.ContainsKey(id)).ToList();
                if ((loadingFilter.FarmGroupIds.Count == 0)) {
                    return null;
                }
                return loadingFilter;
            }
            if ((query.FilterValue != null)) {
                // An empty filter value loads nothing, and GetCandidatesFromCache then yields an
                // empty list.
                if ((query.FilterValue == string.Empty)) {
                    return null;
                }
                // GetCandidatesFromCache applies the same normalization when reading the filter
                // value cache, so both sides match on the diacritic-free upper-case form.
                string filterValue = FormatRule.RemoveDiacritics(query.FilterValue).ToUpper(CultureInfo.CurrentCulture);
                List<Guid> filterValueIds;
                if (_filterValueQueryCache.TryGet(filterValue, out filterValueIds)) {
                    return null;
                }
                LookupLeafAnalysisFilter loadingFilter = new LookupLeafAnalysisFilter();
                loadingFilter.FilterValue = filterValue;
                return loadingFilter;
            }
            // With no criterion, the full set is loaded once and then served from the cache.
            if (_complete) {
                return null;
            }
            return new LookupLeafAnalysisFilter();
        }
        
        /// <summary>
        /// Null items, as after a too-many-items load, leave every cache unchanged. Non-null items
        /// always go into the item cache, but a load by ids marks no query as answered.
        /// </summary>
        public void Add(LookupLeafAnalysisFilter loadingFilter, List<LookupLeafAnalysis> items) {
            if ((items == null)) {
                return;
            }
            MergeInItemsCache(items);
            if ((loadingFilter.Ids == null)) {
                if ((loadingFilter.FarmGroupIds != null)) {
                    // Each farm group set is built from the returned items. A requested group with
                    // no items gets no entry and is requested again next time, and an existing
                    // entry for a returned group is replaced.
                    foreach (var farmGroupItems in items.GroupBy((item) => (item.FarmGroupId))) {
                        _farmGroupsQueryCache[farmGroupItems.Key] = new HashSet<Guid>(farmGroupItems.Select((item) => (item.Id)));
                    }
                }
                else {
                    if ((loadingFilter.FilterValue != null)) {
                        // Stores the returned ids under the normalized filter value that
                        // GetLoadingFilter built.
                        _filterValueQueryCache.Add(loadingFilter.FilterValue, items.Select((item) => (item.Id)).ToList());
                    }
                    else {
                        // Only a load with no criterion sets _complete.
                        _complete = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Uses the same precedence as GetLoadingFilter. Every branch except the empty filter value
        /// reads items through GetFromItemsCache, so ids missing from the item cache are dropped.
        /// </summary>
        private List<LookupLeafAnalysis> GetCandidatesFromCache(LookupLeafAnalysisFilter query) {
            List<LookupLeafAnalysis> candidates;
            if ((query.Ids != null)) {
                candidates = GetFromItemsCache(query.Ids);
            }
            else {
                if ((query.FarmGroupIds != null)) {
                    var ids = GetIdsFromFarmGroupIds(query.FarmGroupIds);
                    candidates = GetFromItemsCache(ids);
                }
                else {
                    if ((query.FilterValue != null)) {
                        if ((query.FilterValue == string.Empty)) {
                            candidates = new List<LookupLeafAnalysis>();
                        }
                        else {
                            string filterValue = FormatRule.RemoveDiacritics(query.FilterValue).ToUpper(CultureInfo.CurrentCulture);
                            List<Guid> filterValueIds;
                            _filterValueQueryCache.TryGet(filterValue, out filterValueIds);
                            // Null here, not an empty list, signals that this filter value has no
                            // cached answer.
                            candidates = ((filterValueIds != null) ? GetFromItemsCache(filterValueIds) : null);
                        }
                    }
                    else {
                        // With no criterion, all cached items are candidates even when _complete
                        // is false, for example after only id loads.
                        candidates = GetFromItemsCache(_itemsCache.Keys);
                    }
                }
            }
            return candidates;
        }
        
        private void MergeInItemsCache(IEnumerable<LookupLeafAnalysis> items) {
            foreach (var item in items) {
                _itemsCache[item.Id] = item;
            }
        }
        
        /// <summary>
        /// Applies the query's criteria, the visibility flags and ToHide as hide rules on the
        /// cached candidates, and applies ToShow last, after all hide rules. If ShowVisible and
        /// ShowHidden are both false, these two rules together hide every item.
        /// </summary>
        private static List<LookupLeafAnalysis> ConvertToPublicResult(LookupLeafAnalysisFilter filter, IEnumerable<LookupLeafAnalysis> cachedResult) {
            var visibility = new ItemsVisibility<LookupLeafAnalysis>(cachedResult);
            if ((filter.Ids != null)) {
                visibility.Hide((item) => (!filter.Ids.Contains(item.Id)));
            }
            if (!filter.ShowVisible) {
                visibility.Hide((item) => (item.IsVisible));
            }
            if (!filter.ShowHidden) {
                visibility.Hide((item) => (!item.IsVisible));
            }
            if ((filter.FarmGroupIds != null)) {
                var farmIds = new HashSet<Guid>(filter.FarmGroupIds);
                visibility.Hide((item) => (!farmIds.Contains(item.FarmGroupId)));
            }
            if ((filter.ToHide != null)) {
                visibility.Hide((item) => (filter.ToHide.Contains(item.Id)));
            }
            if ((filter.FilterValue != null)) {
                var search = new StringWithoutDiacriticsSearch();
                search.Search = filter.FilterValue;
                search.IgnoreCase = true;
                // Matches on the filter value as given, not on the upper-case cache key, using a
                // contains test that ignores diacritics and case.
                visibility.Hide((item) => (!search.ContainsSearch(item.Name)));
            }
            if ((filter.ToShow != null)) {
                visibility.Show((item) => (filter.ToShow.Contains(item.Id)));
            }
            return visibility.GetVisible();
        }
        
        /// <summary>
        /// A null or empty filter value leaves the comparer in plain ordinal name order.
        /// </summary>
        private static void Sort(List<LookupLeafAnalysis> items, LookupLeafAnalysisFilter publicQuery) {
            var comparer = new LookupLeafAnalysisComparer();
            if (!string.IsNullOrEmpty(publicQuery.FilterValue)) {
                comparer.FilterValue = publicQuery.FilterValue;
            }
            items.Sort(comparer);
        }
        
        /// <summary>
        /// Unions the id sets of loaded groups; a group with no entry adds nothing.
        /// </summary>
        private HashSet<Guid> GetIdsFromFarmGroupIds(IEnumerable<Guid> farmGroupIds) {
            var result = new HashSet<Guid>();
            foreach (var farmGroupId in farmGroupIds) {
                HashSet<Guid> items;
                if (_farmGroupsQueryCache.TryGetValue(farmGroupId, out items)) {
                    result.UnionWith(items);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Keeps the order of the given ids and skips ids that are not cached.
        /// </summary>
        private List<LookupLeafAnalysis> GetFromItemsCache(IEnumerable<Guid> ids) {
            var result = new List<LookupLeafAnalysis>();
            foreach (var id in ids) {
                LookupLeafAnalysis item;
                if (_itemsCache.TryGetValue(id, out item)) {
                    result.Add(item);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Every load goes through the loader given to the constructor.
        /// </summary>
        private BusinessResult<List<LookupLeafAnalysis>> LoadEntities(LookupLeafAnalysisFilter filter) {
            return _load(filter);
        }
        
        private static BusinessResult<List<LookupLeafAnalysis>> DefaultLoad(LookupLeafAnalysisFilter filter) {
            return ServiceProviderHelper<IInputLeafAnalysisService>.Instance.Load(filter);
        }
    }
}
