/*
 * Serves variety lookup lists from several in-memory caches placed in front of the list-loading
 * service, which is called only for data not cached yet. GetEntities picks one loading path from
 * the filter: plot usage, ids, botanical species, name text, or a full load. ConvertToPublicResult
 * then narrows the loaded set to what the filter asks for, and Sort orders it. Loaded items live
 * in an id cache, a per-species cache and a name-text cache, and used-variety sets per farm group
 * feed the sort. A variety data change notification, or Clear and its aliases, empties every
 * cache, while Add and VarietiesUsageChanged update only parts of them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Rules;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.List.Crop
{
    public class LookupVarietyDataProvider : BusinessDataProviderBase
    {
        #region Fields

        /// <summary>
        /// Registered with singleton scope, so the caches below are shared by every consumer that
        /// resolves this provider.
        /// </summary>
        public static readonly ObjectDescription<LookupVarietyDataProvider> Description = new ObjectDescription<LookupVarietyDataProvider>(ObjectScope.Singleton);

        /// <summary>
        /// Every loaded variety, keyed by id; LoadWithIds reads from it, and most load paths feed
        /// it.
        /// </summary>
        private readonly Dictionary<Guid, LookupVariety> _itemsCache;
        /// <summary>
        /// For each botanical species id, its loaded varieties keyed by id; keys are created only
        /// by a species load, and Add extends only species that already have a key.
        /// </summary>
        private readonly Dictionary<int, Dictionary<Guid, LookupVariety>> _botSpeciesQueryCache;
        /// <summary>
        /// Results of name-text loads keyed by the normalized text; a null entry records that the
        /// service reported too many items.
        /// </summary>
        private readonly IncrementalFilterCache<LookupVariety> _filterValueQueryCache;
        /// <summary>
        /// Ids of varieties used in plots for each farm group, loaded lazily when a sorted query
        /// needs them.
        /// </summary>
        private readonly Dictionary<Guid, HashSet<Guid>> _usedVarietiesPerFarmGroup;
        /// <summary>
        /// Read once at construction, so a change to the right only takes effect in a new instance.
        /// </summary>
        private readonly bool _sortUsedVarietiesFirst;

        #endregion

        #region Constructor

        public LookupVarietyDataProvider()
        {
            _itemsCache = new Dictionary<Guid, LookupVariety>();
            _filterValueQueryCache = new IncrementalFilterCache<LookupVariety>();
            _botSpeciesQueryCache = new Dictionary<int, Dictionary<Guid, LookupVariety>>();
            _usedVarietiesPerFarmGroup = new Dictionary<Guid, HashSet<Guid>>();

            // The right is looked up by its code and enables the used-first sort only when its
            // type is greater than zero.
            _sortUsedVarietiesFirst = FunctionManager.Instance.GetFunction("217").RightType > 0;

            // Any variety data change discards all caches through Clear.
            InstanceFor<UINotifier<VarietyDataChangedNotifierEventArgs>>(ListDataChangedNotifierDescriptions.VarietyDataNotifierChangedDescription).Notified += LookupVarietyDataProvider_Notified;
        }

        private void LookupVarietyDataProvider_Notified(object sender, VarietyDataChangedNotifierEventArgs e)
        {
            Clear();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Empties all four caches, so the next queries reload from the service.
        /// </summary>
        public void Clear()
        {
            _itemsCache.Clear();
            _filterValueQueryCache.Clear();
            _botSpeciesQueryCache.Clear();
            _usedVarietiesPerFarmGroup.Clear();
        }

        /// <summary>
        /// A null argument drops the used-variety sets of all farm groups; otherwise only the
        /// listed groups are dropped and then reloaded on the next sorted query.
        /// </summary>
        public void VarietiesUsageChanged(IEnumerable<Guid> farmGroupIds = null)
        {
            if (farmGroupIds == null)
            {
                _usedVarietiesPerFarmGroup.Clear();
            }
            else
            {
                foreach (var farmGroupId in farmGroupIds)
                {
                    _usedVarietiesPerFarmGroup.Remove(farmGroupId);
                }
            }
        }

        public void InvalidateAllQueries()
        {
            Clear();
        }

        public void Invalidate()
        {
            Clear();
        }

        /// <summary>
        /// Makes new or updated varieties visible without a reload.
        /// </summary>
        public void Add(IEnumerable<LookupVariety> varieties)
        {
            MergeInItemsCache(varieties);
            
            // Only species already cached receive the new items, so no species entry is created
            // holding just these items, which would later pass for a fully loaded species.
            var itemsWithCachedBotSpecies = varieties.Where(item => _botSpeciesQueryCache.ContainsKey(item.BotanicalSpecies.Id));
            MergeInBotSpeciesCache(itemsWithCachedBotSpecies);
            // Name-text results are dropped entirely because a cached result could now lack a
            // matching new item.
            _filterValueQueryCache.Clear();
        }

        /// <summary>
        /// Drops any violations; use GetEntityBr to see them.
        /// </summary>
        public LookupVariety GetEntity(Guid id)
        {
            return GetEntityBr(id).Value;
        }

        /// <summary>
        /// A single id with medium loading routes GetEntities to the id-based cached path when no
        /// plot-only flag is set, and ConvertToPublicResult then skips the duplicate national
        /// variety removal, which needs a level other than Medium.
        /// </summary>
        public BusinessResult<LookupVariety> GetEntityBr(Guid id)
        {
            var query = new LookupVarietyFilter();
            query.LoadingLevel = LoadingLevel.Medium;
            query.IdsToLoad = new HashSet<Guid>(id.Yield());
            query.DataKinds = DataKinds.All;

            var brSeq = GetEntities(query);

            var br = new BusinessResult<LookupVariety>();
            br.Merge(brSeq);

            // The first item is taken only when the list has one, so Value stays unset when
            // nothing is found.
            if (brSeq.Value.IsNotNullOrEmpty())
            {
                br.Value = brSeq.Value[0];
            }

            return br;
        }

        public IEnumerable<LookupVariety> GetEntities(LookupVarietyFilter query, out BusinessResult br)
        {
            var seq = GetEntities(query);
            br = seq;

            return seq.Value;
        }

        /// <summary>
        /// The first matching branch wins: plot-only flags, then ids, then a species list, then a
        /// single species, then name text, then a full load. Only plot-only and full-load results
        /// go into the id cache here; the other paths fill the caches themselves.
        /// </summary>
        public BusinessResult<List<LookupVariety>> GetEntities(LookupVarietyFilter query)
        {
            var mergeInCache = false;
            BusinessResult<List<LookupVariety>> br;
            // Plot usage results skip every cache lookup and always go to the service.
            if (query.IsUsedInPlotOnly || query.IsUsedInFertiPlotOnly)
            {
                br = LoadEntities(query);
                mergeInCache = true;
            }
            else if (query.IdsToLoad != null)
            {
                br = LoadWithIds(query.IdsToLoad);
            }
            else if (query.BotanicalSpeciesIds != null)
            {
                br = LoadWithBotanicalSpeciesIds(query.BotanicalSpeciesIds);
            }
            else if (query.BotanicalSpeciesId != 0)
            {
                br = LoadWithBotanicalSpeciesIds(query.BotanicalSpeciesId.Yield().ToList());
            }
            else if (query.FilterValue != null)
            {
                // Empty text gives an empty list with no service call, unlike null text, which
                // falls through to a full load.
                if (query.FilterValue == string.Empty)
                {
                    br = new BusinessResult<List<LookupVariety>> { Value = new List<LookupVariety>() };
                }
                else
                {
                    br = LoadWithFilterValue(query.FilterValue);
                }                
            }
            else
            {
                mergeInCache = true;
                br = LoadEntities(query);
            }

            // Value can be null when a load failed or the name-text load reported too many items;
            // in that case neither caching nor filtering and sorting runs.
            if (br.Value != null && mergeInCache)
            {
                MergeInItemsCache(br.Value);
            }

            if (br.Value != null)
            {
                // The caches hold broader sets than the query asks for, so the result is narrowed
                // to the query's own criteria before sorting; sorting may add service messages to
                // br.
                br.Value = ConvertToPublicResult(query, br.Value);
                Sort(br.Value, query, br);
            }

            return br;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A later item replaces an earlier one with the same id.
        /// </summary>
        private void MergeInItemsCache(IEnumerable<LookupVariety> items)
        {
            foreach (var item in items)
            {
                _itemsCache[item.Id] = item;
            }
        }

        /// <summary>
        /// Creates a species entry when a species is first seen, then keys the variety by id inside
        /// that entry.
        /// </summary>
        private void MergeInBotSpeciesCache(IEnumerable<LookupVariety> items)
        {
            foreach (var item in items)
            {
                Dictionary<Guid, LookupVariety> queryBotSpeciesCache;
                if (!_botSpeciesQueryCache.TryGetValue(item.BotanicalSpecies.Id, out queryBotSpeciesCache))
                {
                    queryBotSpeciesCache = new Dictionary<Guid, LookupVariety>();
                    _botSpeciesQueryCache.Add(item.BotanicalSpecies.Id, queryBotSpeciesCache);
                }

                queryBotSpeciesCache[item.Id] = item;
            }
        }

        /// <summary>
        /// Example: for ids {A, B, Empty} with A already cached, the service is asked for B only; A
        /// and B are then both returned from the cache, and Empty is ignored.
        /// </summary>
        private BusinessResult<List<LookupVariety>> LoadWithIds(HashSet<Guid> ids)
        {
            var result = new BusinessResult<List<LookupVariety>>();
            result.Value = new List<LookupVariety>();

            #region Load missing items

            var query = new LookupVarietyFilter();
            query.LoadingLevel = LoadingLevel.Medium;
            query.DataKinds = DataKinds.All;
            query.IsUsedSorted = true;
            // Empty guids are never requested, and ids already cached are skipped.
            query.IdsToLoad = new HashSet<Guid>(ids.Where(id => id != Guid.Empty).Where(id => !_itemsCache.ContainsKey(id)));

            if (query.IdsToLoad.Count != 0)
            {
                var missingItemsBr = LoadEntities(query);
                result.Merge(missingItemsBr);

                // On violations nothing is cached, so those ids are missing from the result and
                // are requested again on the next call.
                if (!missingItemsBr.HasViolations())
                {
                    MergeInItemsCache(missingItemsBr.Value);
                }
            }

            #endregion

            #region Load items from cache

            // The result is built entirely from the cache, in the enumeration order of the ids
            // set.
            result.Value = new List<LookupVariety>();

            foreach (var id in ids.Where(id => id != Guid.Empty))
            {
                LookupVariety item;
                if (_itemsCache.TryGetValue(id, out item))
                {
                    result.Value.Add(item);
                }
            }

            #endregion

            return result;
        }

        /// <summary>
        /// A species is requested only when it has no cache entry yet, and these loads use very
        /// high loading.
        /// </summary>
        private BusinessResult<List<LookupVariety>> LoadWithBotanicalSpeciesIds(IList<int> ids)
        {
            var result = new BusinessResult<List<LookupVariety>>();
            result.Value = new List<LookupVariety>();

            #region Load missing items

            var query = new LookupVarietyFilter();
            query.LoadingLevel = LoadingLevel.VeryHigh;
            query.DataKinds = DataKinds.All;
            query.IsUsedSorted = true;

            // A species whose load returns no variety gets no entry, so it is requested again on
            // every call.
            query.BotanicalSpeciesIds = ids.Where(id => !_botSpeciesQueryCache.ContainsKey(id)).ToList();

            if (query.BotanicalSpeciesIds.Count != 0)
            {
                var missingItemsBr = LoadEntities(query);
                result.Merge(missingItemsBr);

                if (!missingItemsBr.HasViolations())
                {
                    MergeInItemsCache(missingItemsBr.Value);
                    MergeInBotSpeciesCache(missingItemsBr.Value);
                }
            }

            #endregion

            #region Load items from cache

            // Collects each requested species' varieties from the cache; a species id listed twice
            // adds its varieties twice.
            result.Value = new List<LookupVariety>();

            foreach (var id in ids)
            {
                Dictionary<Guid, LookupVariety> queryBotSpeciesCache;
                if (_botSpeciesQueryCache.TryGetValue(id, out queryBotSpeciesCache))
                {
                    result.Value.AddRange(queryBotSpeciesCache.Values);
                }
            }

            #endregion

            return result;
        }

        /// <summary>
        /// The cache key and the service filter both use the text without diacritics and in upper
        /// case, so texts that differ only in case or accents share one entry.
        /// </summary>
        private BusinessResult<List<LookupVariety>> LoadWithFilterValue(string namePrefix)
        {
            namePrefix = FormatRule.RemoveDiacritics(namePrefix).ToUpper(CultureInfo.CurrentCulture);

            List<LookupVariety> cachedResult;

            BusinessResult<List<LookupVariety>> result;

            #region Attempt to load from cache

            if (_filterValueQueryCache.TryGet(namePrefix, out cachedResult))
            {
                result = new BusinessResult<List<LookupVariety>>();
                result.Value = cachedResult;

                // A cached null stands for an earlier too-many-items answer, so the same
                // information violation is raised again instead of calling the service.
                if (cachedResult == null)
                {
                    result.Violations.Add(BusinessErrorKinds.Lookup.HasTooManyItems, BusinessViolationLevel.Information, "Common.Message.HasTooManyItems");
                }

                return result;
            }

            #endregion

            #region Load filtered result

            var query = new LookupVarietyFilter();
            query.LoadingLevel = LoadingLevel.High;
            query.DataKinds = DataKinds.All;
            query.FilterValue = namePrefix;
            query.IsUsedSorted = true;

            result = LoadEntities(query);
            // A too-many-items answer is stored as null, so the next identical text returns the
            // violation without a load.
            _filterValueQueryCache.Add(namePrefix, result.HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems) ? null : result.Value);

            #endregion

            return result;
        }

        /// <summary>
        /// Builds a lazy chain of filters, each applied only when the query sets that criterion,
        /// and materializes it once at the end.
        /// </summary>
        private static List<LookupVariety> ConvertToPublicResult(LookupVarietyFilter publicQuery, IEnumerable<LookupVariety> cachedResult)
        {
            IEnumerable<LookupVariety> result = cachedResult;

            #region Filter items

            if (publicQuery.IdsToLoad.IsNotNullOrEmpty())
            {
                result = result.Where(item => publicQuery.IdsToLoad.Contains(item.Id));
            }

            // IsReferential 0 marks farm items and 1 community items. A missing flag in DataKinds
            // excludes the matching kind.
            if ((publicQuery.DataKinds & DataKinds.Farm) != DataKinds.Farm)
            {
                result = result.Where(item => item.IsReferential != 0);
            }

            if ((publicQuery.DataKinds & DataKinds.Community) != DataKinds.Community)
            {
                result = result.Where(item => item.IsReferential != 1);
            }

            // Matches against the query's text as given, not against the normalized cache key,
            // with case ignored.
            if (publicQuery.FilterValue != null)
            {
                var search = new StringWithoutDiacriticsSearch();
                search.Search = publicQuery.FilterValue;
                search.IgnoreCase = true;
                result = result.Where(item => search.ContainsSearch(item.Name));
            }

            if (publicQuery.BotanicalSpeciesId != 0)
            {
                result = result.Where(item => item.BotanicalSpecies.Id == publicQuery.BotanicalSpeciesId);
            }

            if (publicQuery.BotanicalSpeciesIds != null)
            {
                var ids = new HashSet<int>(publicQuery.BotanicalSpeciesIds);
                result = result.Where(item => ids.Contains(item.BotanicalSpecies.Id));
            }

            //Remove duplicate national variety
            if (publicQuery.LoadingLevel != LoadingLevel.Medium && publicQuery.DataKinds == DataKinds.All)
            {
                // Example: a farm variety (IsReferential 0) with NationalVarietyId N, and another,
                // non-farm variety whose Id is N; the non-farm one is dropped and the farm one
                // kept. Farm varieties are never removed here.
                var userVarietiesNationalIds =
                    new HashSet<Guid>(result
                        .Where(item => item.IsReferential == 0 && item.NationalVarietyId.HasValue)
                        .Select(item => item.NationalVarietyId.Value));

                result = result.Where(item => item.IsReferential == 0 || userVarietiesNationalIds.Contains(item.Id) == false);
            }
            #endregion

            return result.ToList();
        }

        /// <summary>
        /// Sets IsUsed on the variety objects themselves, which are the same instances the caches
        /// hold, then sorts the list in place.
        /// </summary>
        private void Sort(List<LookupVariety> varieties, LookupVarietyFilter publicQuery, BusinessResult br)
        {
            // Used-first ordering needs both the right and the caller's IsUsedSorted flag.
            if (_sortUsedVarietiesFirst && publicQuery.IsUsedSorted)
            {
                //Sort used varieties first by applying corrected value of IsUsed
                LoadMissingUsedVarietiesPerFarmGroup(publicQuery.FarmGroupIds, br);
                // The used sets of all the query's farm groups are merged, so a variety used in
                // any of these groups counts as used.
                var usedVarieties = GetUsedVarieties(publicQuery.FarmGroupIds);

                foreach (var item in varieties)
                {
                    item.IsUsed = usedVarieties.Contains(item.Id) ? (short)1 : (short)0;
                }
            }
            else
            {
                //Cached values maybe differs, set all values to false to keep sorting consistency
                foreach (var item in varieties)
                {
                    item.IsUsed = 0;
                }
            }
            var comparer = new LookupVarietyComparer();

            // With name text, the comparer receives that text; otherwise its referential-first
            // option is set instead.
            if (!string.IsNullOrEmpty(publicQuery.FilterValue))
            {
                comparer.FilterValue = publicQuery.FilterValue;
            }
            else
            {
                comparer.ReferentialFirst = true;
            }

            varieties.Sort(comparer);
        }

        /// <summary>
        /// Only farm groups without a cached set are sent to the service, in a single call. Each
        /// group the service returns is cached, and the service's messages are merged into the
        /// caller's result.
        /// </summary>
        private void LoadMissingUsedVarietiesPerFarmGroup(IList<Guid> farmGroupIds, BusinessResult br)
        {
            var farmGroupIdsToLoad = farmGroupIds.Where(id => !_usedVarietiesPerFarmGroup.ContainsKey(id)).ToList();
            if (farmGroupIdsToLoad.Count == 0)
            {
                return;
            }

            var result = ServiceProviderHelper<IVarietyService>.Instance.GetUsedVarietiesInPlots(farmGroupIdsToLoad);
            br.Merge(result);

            foreach (var usedValue in result.Value)
            {
                _usedVarietiesPerFarmGroup.Add(usedValue.Key, new HashSet<Guid>(usedValue.Value));
            }
        }

        /// <summary>
        /// Farm groups without a cached set contribute nothing.
        /// </summary>
        private HashSet<Guid> GetUsedVarieties(IEnumerable<Guid> farmGroupIds)
        {
            var result = new HashSet<Guid>();

            foreach (var farmGroupId in farmGroupIds)
            {
                HashSet<Guid> usedVarieties;
                if (_usedVarietiesPerFarmGroup.TryGetValue(farmGroupId, out usedVarieties))
                {
                    result.UnionWith(usedVarieties);
                }
            }

            return result;
        }

        /// <summary>
        /// Always calls the service; callers handle all caching.
        /// </summary>
        private static BusinessResult<List<LookupVariety>> LoadEntities(LookupVarietyFilter filter)
        {
            var result = new BusinessResult<List<LookupVariety>>();
            BusinessResult br;

            // For a None loading level, the call stack is recorded in a trace event; any exception
            // from tracing is swallowed so that the load still runs.
            try
            {
                if (filter.LoadingLevel == LoadingLevel.None)
                {
                    var trace = new TraceEventParameters();
                    trace.SetProperty("CallStack", Environment.StackTrace);
                    Trace.TrackEvent("SuiviBug774602_LoadingLevelNull_LoadVarieties", trace);
                }
            }
            catch { }

            result.Value = ServiceProviderHelper<ILoadListService>.Instance.LoadVarieties(filter, out br);
            // Copies the service's messages from br into the returned result.
            result.Merge(br);

            return result;
        }
        #endregion
    }
}
