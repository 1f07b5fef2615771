/*
 * Caches lookup plots in memory and loads only what a query still lacks. Each query goes first
 * through GetLoadingFilter, which picks one mode by priority (explicit ids, then farm and
 * harvest-year pairs, then a search text) and trims the query to the missing part. The trimmed
 * filter is passed to the loader, and Add records the results in the cache for that mode.
 * GetCandidatesFromCache then reads back with the same priority, and ConvertToPublicResult and
 * Sort turn the candidates into the answer. Every cache is emptied when the plot-data notifier
 * fires.
 */
namespace Lanlavik.PV.Core.Parcels.Plot
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.ServiceModel;

    /// <summary>
    /// Provides access to a <see cref="LookupPlot"/> cache.
    /// </summary>
    public class LookupPlotDataProvider : BusinessDataProviderBase
    {
        /// <summary>
        /// Describes the provider with singleton scope, so its caches are kept for as long as that
        /// single instance lives.
        /// </summary>
        public static readonly ObjectDescription<LookupPlotDataProvider> Description = new ObjectDescription<LookupPlotDataProvider>(ObjectScope.Singleton);

        /// <summary>
        /// Every cached plot keyed by PlotId; the other two caches hold only ids and resolve them
        /// through this one.
        /// </summary>
        private readonly Dictionary<Guid, LookupPlot> _itemsCache;
        /// <summary>
        /// For each harvest-year and farm pair that has been loaded, the ids of its plots. A
        /// present key means the pair is complete, even with an empty set.
        /// </summary>
        private readonly Dictionary<HarvestYearIdFarmId, HashSet<Guid>> _harvestYearFarmCache;
        /// <summary>
        /// Maps a search text, without diacritics and in upper case, to the ids that the search
        /// returned.
        /// </summary>
        private readonly IncrementalFilterCache<Guid> _filterValueQueryCache;

        /// <summary>
        /// Loader called with the trimmed filter; tests or callers can replace the default paged
        /// loader through the second constructor.
        /// </summary>
        private readonly Func<LookupPlotFilter, BusinessResult<List<LookupPlot>>> _load;

        /// <summary>
        /// Loads the first batch, then loads the remaining batches one at a time, each starting
        /// after the last plot loaded so far. For example, a count of 3 makes two more calls. A
        /// count of 0 or 1 makes none.
        /// </summary>
        private static BusinessResult<List<LookupPlot>> DefaultLoadPlot(LookupPlotFilter filter)
        {
            var br = new BusinessResult<List<LookupPlot>>();
            // The first call must start from the beginning, so any leftover paging position is
            // reset.
            filter.LastLoadedId = Guid.Empty;

            var items = ParcelsHelper.GetPlots(filter, out var count, out var businessResult);

            br.Merge(businessResult);
            // When the service reports too many items, the partial first batch is returned without
            // paging further.
            if (br.HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems))
            {
                br.Value = items;
                return br;
            }

            for (int lastElementToLoad = 2; lastElementToLoad <= count && !br.HasViolations(); lastElementToLoad++)
            {
                // Paging continues after the last id loaded so far. The id is reset after each
                // call, so the caller's filter ends without a paging position.
                filter.LastLoadedId = items.Last().PlotId;

                var tempResult = ParcelsHelper.GetPlots(filter);

                br.Merge(tempResult.BusinessResult);
                filter.LastLoadedId = Guid.Empty;
                if (tempResult.Value != null)
                {
                    items.AddRange(tempResult.Value);
                }
            }

            br.Value = items;
            return br;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupPlotDataProvider"/> class.
        /// </summary>
        public LookupPlotDataProvider()
            : this(DefaultLoadPlot)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupPlotDataProvider"/> class.
        /// </summary>
        public LookupPlotDataProvider(Func<LookupPlotFilter, BusinessResult<List<LookupPlot>>> load)
        {
            _load = load;
            _itemsCache = new Dictionary<Guid, LookupPlot>();
            _harvestYearFarmCache = new Dictionary<HarvestYearIdFarmId, HashSet<Guid>>(new HarvestYearIdFarmIdComparer());
            _filterValueQueryCache = new IncrementalFilterCache<Guid>();

            // Any change to plot data clears every cache, so the next query reloads from the
            // service.
            InstanceFor<UINotifier<PlotDataChangedNotifierEventArgs>>(ParcelsDataChangedNotifierDescriptions.PlotDataNotifierChangedDescription).Notified += LookupPlotDataProvider_Notified;
        }

        private void LookupPlotDataProvider_Notified(object sender, PlotDataChangedNotifierEventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void Clear()
        {
            _itemsCache.Clear();
            _harvestYearFarmCache.Clear();
            _filterValueQueryCache.Clear();
        }

        /// <summary>
        /// Adds the specified plot in the cache.
        /// </summary>
        public void Add(LookupPlot plot)
        {
            // The id is added only to a harvest-year/farm entry that already exists. Creating a
            // new entry here would mark that pair as fully loaded and stop its other plots from
            // being fetched.
            if (_harvestYearFarmCache.TryGetValue(new HarvestYearIdFarmId(plot.HarvestYearId, plot.FarmId), out var plotIds))
            {
                plotIds.Add(plot.PlotId);
            }

            _itemsCache[plot.PlotId] = plot;
        }

        /// <summary>
        /// Gets a lookup plot.
        /// </summary>
        public LookupPlot GetEntity(Guid id)
        {
            return GetEntityBr(id).Value;
        }

        /// <summary>
        /// Gets a lookup plot.
        /// </summary>
        public BusinessResult<LookupPlot> GetEntityBr(Guid id)
        {
            // Asks for a single id and includes the ferti-readiness information, which also passes
            // through the shared cache path.
            var lookupPlotFilter = new LookupPlotFilter() { IdsToLoad = new HashSet<Guid>(id.Yield()) };

            lookupPlotFilter.PlotInfoLevels = lookupPlotFilter.PlotInfoLevels | PlotInfoLevels.IsFertiPlotReady;

            var entities = GetEntities(lookupPlotFilter);
            var br = new BusinessResult<LookupPlot>();

            br.Merge(entities);
            // An unknown id or a failed load leaves Value at its default while keeping any merged
            // violations.
            if (EnumerableHelper.IsNotNullOrEmpty(entities.Value))
            {
                br.Value = entities.Value[0];
            }

            return br;
        }

        /// <summary>
        /// Gets plots from a filter.
        /// </summary>
        public IEnumerable<LookupPlot> GetEntities(LookupPlotFilter query, out BusinessResult br)
        {
            var list = GetEntities(query);
            br = list;
            return list.Value;
        }

        /// <summary>
        /// Gets plots from a filter.
        /// </summary>
        public BusinessResult<List<LookupPlot>> GetEntities(LookupPlotFilter query)
        {
            var br = new BusinessResult<List<LookupPlot>>();

            var loadingFilter = GetLoadingFilter(query);
            if (loadingFilter != null)
            {
                // When the service reports too many items, the method returns early with no Value,
                // and nothing is cached.
                var result = LoadEntities(loadingFilter);
                br.Merge(result);
                if (result.HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems))
                {
                    return br;
                }

                Add(loadingFilter, !result.HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems) ? result.Value : null);
            }

            // Candidates may be broader than the query, for example every cached plot, so the full
            // filter is re-applied to them afterwards.
            br.Value = GetCandidatesFromCache(query);
            if (br.Value != null)
            {
                br.Value = ConvertToPublicResult(query, br.Value);
                Sort(br.Value, query);
            }

            return br;
        }

        /// <summary>
        /// Gets the filter for service use
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        public LookupPlotFilter GetLoadingFilter(LookupPlotFilter query)
        {
            // Ids take priority: only non-empty ids that are missing from the item cache are
            // requested, at minimum loading level. Null means every id is already cached.
            if (query.IdsToLoad != null)
            {
                var loadingFilter = new LookupPlotFilter()
                {
                    RespectThreshold = query.RespectThreshold
                };
                loadingFilter.PlotInfoLevels |= PlotInfoLevels.IsFertiPlotReady;
                loadingFilter.LoadingLevel = LoadingLevel.Minimum;
                loadingFilter.IdsToLoad = new HashSet<Guid>(query.IdsToLoad.Where(id => id != Guid.Empty).Where(id => !_itemsCache.ContainsKey(id)));
                if (loadingFilter.IdsToLoad.Count == 0)
                {
                    return null;
                }

                return loadingFilter;
            }

            // This mode applies only when at least one harvest year is non-empty. Otherwise the
            // query falls through to the search-text mode.
            if ((query.FarmIds != null) && (query.HarvestYearIds != null))
            {
                if (query.HarvestYearIds.Any(hy => !GuidHelper.IsNullOrEmpty(hy)))
                {
                    var loadingFilter = new LookupPlotFilter
                    {
                        HarvestYearIds = query.HarvestYearIds,
                        FarmIds = query.FarmIds
                        .Where(farmId => query.HarvestYearIds.Any(hyId => !_harvestYearFarmCache.ContainsKey(new HarvestYearIdFarmId(hyId, farmId))))
                        .ToList()
                    };
                    loadingFilter.PlotInfoLevels |= PlotInfoLevels.IsFertiPlotReady;
                    if (loadingFilter.FarmIds.Count == 0)
                    {
                        return null;
                    }

                    return loadingFilter;
                }
            }

            if (query.FilterValue != null)
            {
                // An empty search text never triggers a load; the read side answers it with an
                // empty list.
                if (query.FilterValue == string.Empty)
                {
                    return null;
                }

                // The search is normalized the same way in Add and GetCandidatesFromCache, so all
                // three use the same cache keys.
                var filter = FormatRule.RemoveDiacritics(query.FilterValue).ToUpper(CultureInfo.CurrentCulture);
                if (_filterValueQueryCache.TryGet(filter, out var ids))
                {
                    return null;
                }

                var loadingFilter = new LookupPlotFilter()
                {
                    RespectThreshold = query.RespectThreshold,
                    HarvestYearIds = query.HarvestYearIds,
                    FarmIds = query.FarmIds,
                    FilterValue = filter
                };
                loadingFilter.PlotInfoLevels = loadingFilter.PlotInfoLevels | PlotInfoLevels.IsFertiPlotReady;
                return loadingFilter;
            }

            // A query with none of these criteria gets an unrestricted filter, so every such call
            // loads again.
            return new LookupPlotFilter();
        }

        /// <summary>
        /// Stores the loaded plots, then records completeness for whichever mode the loading filter
        /// used. An id-based load only fills the item cache.
        /// </summary>
        public void Add(LookupPlotFilter loadingFilter, List<LookupPlot> items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    _itemsCache[item.PlotId] = item;
                }
            }

            if (loadingFilter.FarmIds != null && loadingFilter.HarvestYearIds != null)
            {
                if (loadingFilter.HarvestYearIds.Any(hy => !GuidHelper.IsNullOrEmpty(hy)))
                {
                    // Without items, no pair is marked as loaded, so the next query tries again.
                    if (items == null)
                    {
                        return;
                    }

                    var groups = items.GroupBy(item => new HarvestYearIdFarmId(item.HarvestYearId, item.FarmId), new HarvestYearIdFarmIdComparer()).ToDictionary(group => group.Key, group => group.ToList(), new HarvestYearIdFarmIdComparer());

                    foreach (var plotHarvestYearId in loadingFilter.HarvestYearIds)
                    {
                        // Each requested year is crossed with each distinct farm. A pair with no
                        // plots gets an empty set, which records that it was loaded and has
                        // nothing. An existing entry is replaced.
                        foreach (var hyrvestYearFarmId in loadingFilter.FarmIds.Select(farmId => new HarvestYearIdFarmId(plotHarvestYearId, farmId)).Distinct(new HarvestYearIdFarmIdComparer()))
                        {
                            if (!groups.TryGetValue(hyrvestYearFarmId, out var list))
                            {
                                list = new List<LookupPlot>();
                            }

                            _harvestYearFarmCache[hyrvestYearFarmId] = list.Select(item => item.PlotId).ToHashSet();
                        }
                    }

                    return;
                }
            }

            if (loadingFilter.FilterValue != null)
            {
                // The search text is normalized again before use as the key.
                _filterValueQueryCache.Add(FormatRule.RemoveDiacritics(loadingFilter.FilterValue).ToUpper(CultureInfo.CurrentCulture), items.Select(item => item.PlotId).ToList());
            }
        }

        /// <summary>
        /// Gets the candidate plots from the cache.
        /// </summary>
        private List<LookupPlot> GetCandidatesFromCache(LookupPlotFilter query)
        {
            // Uses the same priority as GetLoadingFilter, so it reads from the cache the mode that
            // was loaded.
            if (query.IdsToLoad != null)
            {
                return GetFromItemsCache(query.IdsToLoad);
            }
            else if ((query.FarmIds != null) && (query.HarvestYearIds != null))
            {
                if (query.HarvestYearIds.Any(hy => !GuidHelper.IsNullOrEmpty(hy)))
                {
                    var ids = GetIdsFromHarvestFarmCache(query.HarvestYearIds, query.FarmIds);
                    return GetFromItemsCache(ids);
                }
            }

            if (query.FilterValue != null)
            {
                if (query.FilterValue == string.Empty)
                {
                    return new List<LookupPlot>();
                }

                var filter = FormatRule.RemoveDiacritics(query.FilterValue).ToUpper(CultureInfo.CurrentCulture);
                _filterValueQueryCache.TryGet(filter, out var ids);
                // Null is returned when the search has no cache entry. GetEntities then skips
                // filtering and sorting and returns no Value.
                return ids != null ? GetFromItemsCache(ids) : null;
            }

            // With no criteria, every cached plot is a candidate.
            return GetFromItemsCache(_itemsCache.Keys);
        }

        /// <summary>
        /// Retains only the plots that match the given query.
        /// </summary>
        private static List<LookupPlot> ConvertToPublicResult(LookupPlotFilter filter, IEnumerable<LookupPlot> cachedResult)
        {
            // Each filter that is set hides the plots that fail it. Criteria that are unset leave
            // the plots visible.
            var itemsVisibility = new ItemsVisibility<LookupPlot>(cachedResult);
            if (filter.AffectedIds.IsNotNullOrEmpty())
            {
                var affectedIds = new HashSet<Guid>(filter.AffectedIds);
                itemsVisibility.Hide(item => affectedIds.Contains(item.PlotId));
            }

            // This runs after the AffectedIds exclusion, which lets the current plot back in even
            // when it is listed there.
            if (filter.CurrentPlotId != Guid.Empty)
            {
                itemsVisibility.Show(item => item.PlotId == filter.CurrentPlotId);
            }

            if (!filter.HarvestYearIds.IsNullOrEmpty())
            {
                var harvestYearIds = new HashSet<Guid>(filter.HarvestYearIds);
                itemsVisibility.Hide(item => !harvestYearIds.Contains(item.HarvestYearId));
            }

            if (filter.OnlyWithGeometry)
            {
                itemsVisibility.Hide(item => item.MapObjectId.IsNullOrEmpty());
            }

            if (!filter.BotanicalSpeciesIds.IsNullOrEmpty())
            {
                var botanicalSpeciesIds = new HashSet<int>(filter.BotanicalSpeciesIds);
                itemsVisibility.Hide(item => !botanicalSpeciesIds.Contains(item.BotanicalSpeciesId));
            }

            if (!filter.CropIds.IsNullOrEmpty())
            {
                var cropIds = new HashSet<Guid>(filter.CropIds);
                itemsVisibility.Hide(item => !cropIds.Contains(item.CropId));
            }

            if (!filter.VarietyIds.IsNullOrEmpty())
            {
                var varietyIds = new HashSet<Guid>(filter.VarietyIds);
                // A plot without a variety counts as Guid.Empty, so it matches only when that
                // value is in the filter.
                itemsVisibility.Hide(item => !varietyIds.Contains(item.VarietyId ?? Guid.Empty));
            }

            if (!filter.FertiVarietyIds.IsNullOrEmpty())
            {
                var fertiVarietyIds = new HashSet<Guid>(filter.FertiVarietyIds);
                // Plots with no ferti description are hidden whenever a ferti criterion is set.
                itemsVisibility.Hide(item => item.FertiDescription == null || !fertiVarietyIds.Contains(item.FertiDescription.FertiPlotVarietyId));
            }

            if (!filter.FertiPlotCropIds.IsNullOrEmpty())
            {
                var fertiPlotCropIds = new HashSet<Guid>(filter.FertiPlotCropIds);
                itemsVisibility.Hide(item => item.FertiDescription == null || !fertiPlotCropIds.Contains(item.FertiDescription.FertiPlotCropId));
            }

            if (!filter.SpecificationIds.IsNullOrEmpty())
            {
                var specificationIds = new HashSet<Guid>(filter.SpecificationIds);
                itemsVisibility.Hide(item => !(item.PlotSpecifications?.Any(spec => specificationIds.Contains(spec.SpecificationId)) ?? false));
            }

            if (!string.IsNullOrEmpty(filter.PlotName))
            {
                // The plot-name match is case-sensitive. Islet and block codes below are compared
                // in upper case.
                itemsVisibility.Hide(item => !item.Name.Contains(filter.PlotName));
            }

            if (filter.IsletCode.HasValue)
            {
                itemsVisibility.Hide(item => item.IsletCode != filter.IsletCode.Value);
            }

            if (!string.IsNullOrEmpty(filter.IsletANCode))
            {
                itemsVisibility.Hide(item => !item.IsletANCode.ToUpper(CultureInfo.CurrentCulture).Contains(filter.IsletANCode.ToUpper(CultureInfo.CurrentCulture)));
            }

            if (!string.IsNullOrEmpty(filter.BlockNumber))
            {
                // Plots with no block number are kept; only a non-empty block number that does not
                // contain the text is hidden.
                itemsVisibility.Hide(item => !item.BlockNumber.IsNullOrEmpty() && !item.BlockNumber.ToUpper(CultureInfo.CurrentCulture).Contains(filter.BlockNumber?.ToUpper(CultureInfo.CurrentCulture)));
            }

            if (filter.PVPlotKinds != PVPlotKinds.None)
            {
                // PVPlotKinds is matched as bit flags. For example, filter 0b0101 against a plot
                // kind of 0b0100 gives a non-zero result, so the plot stays. A plot kind of 0b0010
                // gives 0 and is hidden.
                itemsVisibility.Hide(item => ((int)filter.PVPlotKinds & item.PVPlotKindId) == 0);
            }

            if (filter.IdsToLoad != null)
            {
                var idsToLoad = new HashSet<Guid>(filter.IdsToLoad);
                itemsVisibility.Hide(item => !idsToLoad.Contains(item.PlotId));
            }

            if (filter.FarmIds.IsNotNullOrEmpty())
            {
                var farmIds = new HashSet<Guid>(filter.FarmIds);
                itemsVisibility.Hide(item => !farmIds.Contains(item.FarmId));
            }

            if (filter.Groups.IsNotNullOrEmpty())
            {
                // Each group entry supplies a "Group" name and a "FarmGroupId", and the two are
                // tested separately. A plot whose name comes from one entry and whose farm group
                // comes from another entry still passes.
                var groups = filter.Groups.Select(key => key["Group"].ToString()).ToHashSet();
                itemsVisibility.Hide(item => !groups.Contains(item.Group));

                var farmGroupIds = filter.Groups.Select(key => (Guid)key["FarmGroupId"]).ToHashSet();
                itemsVisibility.Hide(item => !farmGroupIds.Contains(item.FarmGroupId));
            }

            if (filter.FarmGroupIds.IsNotNullOrEmpty())
            {
                var farmGroupIds = new HashSet<Guid>(filter.FarmGroupIds);
                itemsVisibility.Hide(item => !farmGroupIds.Contains(item.FarmGroupId));
            }

            if (filter.IsFertiPlotRequired)
            {
                // A plot must have a ferti plot with a nitrogen main formula code.
                itemsVisibility.Hide(item => item.FertiDescription == null || item.FertiDescription.FertiPlotId == Guid.Empty || item.FertiDescription.FertiPlotResults[FertiElements.Nitrogen].MainFormulaCode.IsNullOrEmpty());
            }

            if (filter.FilterValue != null)
            {
                var search = new StringWithoutDiacriticsSearch()
                {
                    Search = filter.FilterValue,
                    IgnoreCase = true
                };

                // The search is re-checked on the plot name without regard to diacritics or case,
                // because candidates can come from broader sets such as the all-items fallback.
                itemsVisibility.Hide(item => !search.ContainsSearch(item.Name));
            }

            return itemsVisibility.GetVisible();
        }

        /// <summary>
        /// Sorts items depending on the given query.
        /// </summary>
        private static void Sort(List<LookupPlot> items, LookupPlotFilter publicQuery)
        {
            // When a search text is set, it is handed to the comparer; an empty text leaves the
            // comparer's default ordering.
            var comparer = new LookupPlotComparer();
            if (!string.IsNullOrEmpty(publicQuery.FilterValue))
            {
                comparer.FilterValue = publicQuery.FilterValue;
            }

            items.Sort(comparer);
        }

        /// <summary>
        /// Takes the union of the plot ids over every combination of the given years and farms.
        /// Combinations that are not cached are skipped.
        /// </summary>
        private HashSet<Guid> GetIdsFromHarvestFarmCache(IEnumerable<Guid> harvestYearIds, IEnumerable<Guid> farmIds)
        {
            var ids = new HashSet<Guid>();

            foreach (var hyId in harvestYearIds)
            {
                foreach (var excId in farmIds)
                {
                    if (_harvestYearFarmCache.TryGetValue(new HarvestYearIdFarmId(hyId, excId), out var idsIncache))
                    {
                        ids.UnionWith(idsIncache);
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Keeps the order of the given ids and skips ids that are not cached, so the result can be
        /// shorter than the input.
        /// </summary>
        private List<LookupPlot> GetFromItemsCache(IEnumerable<Guid> ids)
        {
            var result = new List<LookupPlot>();

            foreach (var id in ids)
            {
                if (_itemsCache.TryGetValue(id, out var lookup))
                {
                    result.Add(lookup);
                }
            }

            return result;
        }

        private BusinessResult<List<LookupPlot>> LoadEntities(LookupPlotFilter filter)
        {
            return _load(filter);
        }
    }
}
