/*
 * Keeps lookup harvest movements in memory, indexed by movement id and by (harvest year, farm)
 * pair, and serves filtered, sorted lists from that cache. GetEntities builds a loading filter
 * that leaves out ids or pairs already cached and loads the rest through the input harvest
 * movement service. It adds the loaded items to both indexes, then reads candidates back from the
 * cache, refreshes stale remaining quantities, applies the filter's visibility rules and sorts.
 * Remaining quantities are marked stale by InvalidateRemainingQty, which invoiced-movement
 * notifications also call, and are recomputed on the next read. Action stock notifications that
 * carry harvest ids empty the whole cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Action
{
    public class LookupHarvestMovementDataProvider : BusinessDataProviderBase
    {
        /// <summary>
        /// Callers such as the lookup module pass this to InstanceFor to obtain the provider
        /// instance.
        /// </summary>
        public static readonly ObjectDescription<LookupHarvestMovementDataProvider> Description = new ObjectDescription<LookupHarvestMovementDataProvider>(ObjectScope.Local);

        /// <summary>
        /// Holds one entry per movement id; when an id is loaded again, Add overwrites the entry
        /// with the newer item.
        /// </summary>
        private readonly Dictionary<Guid, LookupHarvestMovement> _itemsCache = new Dictionary<Guid, LookupHarvestMovement>();
        /// <summary>
        /// A key present here means that (harvest year, farm) pair counts as loaded, so
        /// GetLoadingFilter will not request it again.
        /// </summary>
        private readonly Dictionary<HarvestYearIdFarmId, List<LookupHarvestMovement>> _queriesCache = new Dictionary<HarvestYearIdFarmId, List<LookupHarvestMovement>>(new HarvestYearIdFarmIdComparer());
        /// <summary>
        /// Holds ids whose RemainingQuantity is stale; only ids present in _itemsCache are added,
        /// and UpdateRemainingQuantities removes them once recomputed.
        /// </summary>
        private readonly HashSet<Guid> _remainingQtyInvalidated = new HashSet<Guid>();

        public LookupHarvestMovementDataProvider()
        {
            InstanceFor<UINotifier<InvalidateActionStockEventArgs>>(StockDataChangedNotifierDescriptions.ActionDataNotifierChangedDescription).Notified += ActionDataNotifierChanged_Notified;
            InstanceFor<UINotifier<HarvestMovementEventArgs>>(StockDataChangedNotifierDescriptions.InvoicedMovementDescription).Notified += InvoicedMovementsChange_Notified;
        }

        private void InvoicedMovementsChange_Notified(object? sender, HarvestMovementEventArgs e)
        {
            InvalidateRemainingQty(e.HarvestMovementIds);
        }

        private void ActionDataNotifierChanged_Notified(object? sender, InvalidateActionStockEventArgs e)
        {
            // A notification with an empty HarvestIds set leaves the cache intact; any harvest id
            // empties it entirely rather than selectively.
            if (e.HarvestIds.Count > 0)
            {
                Clear();
            }
        }

        /// <summary>
        /// Invalide les quantités restantes à traiter pour les mouvements.
        /// </summary>
        /// <param name="movementIds">Les ids des mouvements pour invalider les quantités.</param>
        public void InvalidateRemainingQty(HashSet<Guid> movementIds)
        {
            foreach (var harvestMovementId in movementIds)
            {
                // Uncached ids are skipped: no item exists yet whose quantity could be stale.
                if (!_itemsCache.ContainsKey(harvestMovementId))
                {
                    continue;
                }

                _remainingQtyInvalidated.Add(harvestMovementId);
            }

            // The notification carries the full input set, uncached ids included, and is sent even
            // when nothing was marked.
            InstanceFor<UINotifier<HarvestMovementEventArgs>>(StockDataChangedNotifierDescriptions.RemainingMovementQuantitiesChangedDescription).Notify(new HarvestMovementEventArgs(movementIds));
        }

        /// <summary>
        /// Writes the given quantities straight into cached items; ids are not removed from
        /// _remainingQtyInvalidated, so a stale id is still recomputed on the next read.
        /// </summary>
        public void SetRemainingQty(IEnumerable<Tuple<Guid, decimal>> remainingQties)
        {
            var modifiedMovements = new HashSet<Guid>();
            foreach (var remainingQty in remainingQties)
            {
                var movementId = remainingQty.Item1;
                var remQty = remainingQty.Item2;
                // Only cached items whose value actually changes count; e.g. a cached quantity of
                // 10 set to 10 again triggers no notification.
                if (_itemsCache.TryGetValue(movementId, out var lookupHarvestMovement) && lookupHarvestMovement.RemainingQuantity != remQty)
                {
                    lookupHarvestMovement.RemainingQuantity = remQty;
                    modifiedMovements.Add(movementId);
                }
            }

            // No notification is sent when every quantity was unchanged or uncached.
            if (modifiedMovements.Count > 0)
            {
                InstanceFor<UINotifier<HarvestMovementEventArgs>>(StockDataChangedNotifierDescriptions.RemainingMovementQuantitiesChangedDescription).Notify(new HarvestMovementEventArgs(modifiedMovements));
            }
        }

        /// <summary>
        /// Efface le cache de données
        /// </summary>
        public void Clear()
        {
            // All three are emptied together so no query list or stale id outlives the items it
            // refers to.
            _itemsCache.Clear();
            _queriesCache.Clear();
            _remainingQtyInvalidated.Clear();
        }

        /// <summary>
        /// Charge les elements défini avec le filtre spécifié, et les sauvegarde dans le cache.
        /// Puis, retourne les éléments du cache correspondant au filtre spécifié.
        /// </summary>
        /// <param name="query">Filtre spécifiant quels éléments doivent être chargés et inclus dans le résultat.</param>
        /// <returns>Une liste d'objets LookupHarvestMovement</returns>
        public IEnumerable<LookupHarvestMovement> GetEntities(LookupHarvestMovementFilter query, out BusinessResult br)
        {
            // The caller receives the whole business result through br, and the list separately.
            var lookupHarvestMovements = GetEntities(query);
            br = lookupHarvestMovements;
            return lookupHarvestMovements.Value;
        }

        public BusinessResult<LookupHarvestMovement> GetEntityBr(Guid id)
        {
            var query = new LookupHarvestMovementFilter()
            {
                IdsToLoad = new HashSet<Guid>(id.Yield())
            };
            var entities = GetEntities(query);
            var br = new BusinessResult<LookupHarvestMovement>();
            br.Merge(entities);
            // For Guid.Empty or an id the service did not return, Value stays unset, which
            // GetEntity passes on.
            if (entities.Value.IsNotNullOrEmpty())
            {
                br.Value = entities.Value[0];
            }

            return br;
        }

        public LookupHarvestMovement GetEntity(Guid id)
        {
            return GetEntityBr(id).Value;
        }

        public BusinessResult<List<LookupHarvestMovement>> GetEntities(LookupHarvestMovementFilter query)
        {
            var result = new BusinessResult<List<LookupHarvestMovement>>();
            // A null loading filter means the cache already covers the query, so the service is
            // not called.
            var loadingFilter = GetLoadingFilter(query);
            if (loadingFilter != null)
            {
                var loadingResult = LoadEntities(loadingFilter);
                result.Merge(loadingResult);
                Add(loadingResult.Value);
            }

            // Quantities are refreshed before filtering because the HaveRemainingQuantity rule
            // reads RemainingQuantity.
            result.Value = GetCandidatesFromCache(query);
            UpdateRemainingQuantities(result.Value, result);
            result.Value = ConvertToPublicResult(query, result.Value);
            result.Value.Sort(new Comparer());
            return result;
        }

        /// <summary>
        /// Returns null when nothing needs loading. A filter without ids, farms or harvest year
        /// yields an empty loading filter on every call. Example: year Y, farms A and B, with (Y,
        /// A) cached, yields FarmIds [B].
        /// </summary>
        public LookupHarvestMovementFilter? GetLoadingFilter(LookupHarvestMovementFilter filter)
        {
            var loadingFilter = new LookupHarvestMovementFilter();
            if (filter.IdsToLoad != null)
            {
                loadingFilter.ExtendToAllSameFarms = true;
                loadingFilter.IdsToLoad = new HashSet<Guid>(filter.IdsToLoad.Where(id => id != Guid.Empty).Where(id => !_itemsCache.ContainsKey(id)));
                if (loadingFilter.IdsToLoad.Count == 0)
                {
                    return null;
                }
            }
            else
            {
                if (filter.FarmIds == null || filter.HarvestYearId == Guid.Empty)
                {
                    // Other criteria of the query are not copied into this loading filter.
                    return loadingFilter;
                }

                loadingFilter.HarvestYearId = filter.HarvestYearId;
                var farmIds = filter.FarmIds.Where(farmId => !_queriesCache.ContainsKey(new HarvestYearIdFarmId(filter.HarvestYearId, farmId))).ToList();
                if (farmIds.Count == 0)
                {
                    return null;
                }

                loadingFilter.FarmIds = farmIds;
            }

            return loadingFilter;
        }

        private List<LookupHarvestMovement> GetCandidatesFromCache(LookupHarvestMovementFilter query)
        {
            var candidates = new List<LookupHarvestMovement>();
            if (query.IdsToLoad != null)
            {
                // Guid.Empty is skipped, and ids the service did not return are simply absent from
                // the candidates.
                foreach (var filterItem in query.IdsToLoad.Where(id => id != Guid.Empty))
                {
                    if (_itemsCache.TryGetValue(filterItem, out var cacheItem))
                    {
                        candidates.Add(cacheItem);
                    }
                }
            }
            else if (query.FarmIds == null || query.HarvestYearId == Guid.Empty)
            {
                // Such filters load every movement, so every cached item is a candidate.
                candidates.AddRange(_itemsCache.Values);
            }
            else
            {
                // This branch is reached for filters without IdsToLoad that have farms and a
                // harvest year.
                foreach (var farmId in query.FarmIds)
                {
                    var queryKey = new HarvestYearIdFarmId(query.HarvestYearId, farmId);
                    // Pairs that are not cached contribute nothing.
                    if (_queriesCache.TryGetValue(queryKey, out var cacheResult))
                    {
                        candidates.AddRange(cacheResult);
                    }
                }
            }

            return candidates;
        }

        /// <summary>
        /// Each set criterion hides non-matching candidates in turn; SelectedKeys is applied as a
        /// Show after the text, quantity and ToHide rules but before the botanical species rule.
        /// </summary>
        private static List<LookupHarvestMovement> ConvertToPublicResult(LookupHarvestMovementFilter filter, IEnumerable<LookupHarvestMovement> cachedResult)
        {
            var visibility = new ItemsVisibility<LookupHarvestMovement>(cachedResult);
            if (filter.IdsToLoad != null)
            {
                visibility.Hide(item => !filter.IdsToLoad.Contains(item.Id));
            }

            if (filter.HarvestYearId != Guid.Empty)
            {
                visibility.Hide(item => item.HarvestYearId != filter.HarvestYearId);
            }

            if (filter.HarvestId != Guid.Empty)
            {
                visibility.Hide(item => item.HarvestId != filter.HarvestId);
            }

            if (filter.FarmIds != null)
            {
                var farmIds = new HashSet<Guid>(filter.FarmIds);
                visibility.Hide(item => !farmIds.Contains(item.FarmId));
            }

            if (filter.HarvestDestinationKind != HarvestDestinationKind.Undefined)
            {
                // Unoriented keeps only items with an empty ThirdId; any other defined kind keeps
                // only items that have one.
                var thirdIdNull = filter.HarvestDestinationKind == HarvestDestinationKind.Unoriented;
                visibility.Hide(item => item.ThirdId.IsNullOrEmpty() != thirdIdNull);
            }

            if (filter.ThirdId != null)
            {
                visibility.Hide(item => item.ThirdId != filter.ThirdId);
            }

            if (filter.HaveRemainingQuantity)
            {
                // Zero and negative remaining quantities are hidden alike.
                visibility.Hide(item => item.RemainingQuantity <= 0);
            }

            if (filter.ToHide != null)
            {
                visibility.Hide(item => filter.ToHide.Contains(item.Id));
            }

            if (filter.FilterValue != null)
            {
                var search = new StringWithoutDiacriticsSearch()
                {
                    Search = filter.FilterValue,
                    IgnoreCase = true,
                };
                // An item stays visible if any of HarvestName, PlotName or Code matches the
                // case-insensitive search.
                visibility.Hide(
                    item =>
                        !search.ContainsSearch(item.HarvestName)
                        && !search.ContainsSearch(item.PlotName)
                        && !search.ContainsSearch(item.Code));
            }

            if (filter.SelectedKeys != null)
            {
                visibility.Show(item => filter.SelectedKeys.Contains(item.Id));
            }

            // A species id of 0 means no species filter.
            if (filter.BotanicalSpeciesId != 0)
            {
                visibility.Hide(item => item.BotanicalSpeciesId != filter.BotanicalSpeciesId);
            }

            return visibility.GetVisible();
        }

        /// <summary>
        /// Each (harvest year, farm) pair in the batch has its list replaced by this batch's items
        /// of that pair.
        /// </summary>
        public void Add(IList<LookupHarvestMovement> items)
        {
            foreach (var item in items)
            {
                _itemsCache[item.Id] = item;
            }

            foreach (var group in items.GroupBy(item => new HarvestYearIdFarmId(item.HarvestYearId, item.FarmId), new HarvestYearIdFarmIdComparer()))
            {
                _queriesCache[group.Key] = group.ToList();
            }
        }

        /// <summary>
        /// Acts only if a returned item is stale, then widens to every stale cached item sharing a
        /// (harvest year, farm) pair with those, so one service call covers them. Example: initial
        /// 100 with 35 invoiced gives 65. Ids are cleared even when the service returns no value,
        /// keeping their old quantity.
        /// </summary>
        private void UpdateRemainingQuantities(IList<LookupHarvestMovement> items, BusinessResult br)
        {
            var toUpdate = items.Where(item => _remainingQtyInvalidated.Contains(item.Id)).ToList();
            if (toUpdate.Count == 0)
            {
                return;
            }

            // Tuple equality compares components, so equal pairs collapse in the set.
            var hyFarmIds = new HashSet<Tuple<Guid, Guid>>(toUpdate.Select(item => Tuple.Create(item.HarvestYearId, item.FarmId)));
            var candidates = _remainingQtyInvalidated.Where(id => _itemsCache.ContainsKey(id)).Select(id => _itemsCache[id]).Where(item => hyFarmIds.Contains(Tuple.Create(item.HarvestYearId, item.FarmId))).ToList();
            var result = ServiceProviderHelper<IInputHarvestMovementService>.Instance.GetInvoicedQuantities(candidates.Select(item => item.Id).ToList());
            br.Merge(result);

            // ToDictionary throws if the service returns the same movement id twice.
            var resultDict = result.Value.ToDictionary(item => item.Item1, item => item.Item2);
            foreach (var item in candidates)
            {
                if (resultDict.TryGetValue(item.Id, out var usedQty))
                {
                    item.RemainingQuantity = item.InitialQuantity - usedQty;
                }

                _remainingQtyInvalidated.Remove(item.Id);
            }
        }

        private static BusinessResult<List<LookupHarvestMovement>> LoadEntities(LookupHarvestMovementFilter filter)
        {
            var result = new BusinessResult<List<LookupHarvestMovement>>();
            var loaded = ServiceProviderHelper<IInputHarvestMovementService>.Instance.LoadLookupHarvestMovements(filter);
            result.Merge(loaded);
            result.Value = loaded.Value.ToList();
            return result;
        }

        /// <summary>
        /// Orders by harvest name, then plot name (both case-insensitive, current culture), then
        /// delivery date, then code.
        /// </summary>
        private class Comparer : IComparer<LookupHarvestMovement>
        {
            public int Compare(LookupHarvestMovement x, LookupHarvestMovement y)
            {
                var grc = string.Compare(x.HarvestName, y.HarvestName, true, System.Globalization.CultureInfo.CurrentCulture);
                if (grc != 0)
                {
                    return grc;
                }

                grc = string.Compare(x.PlotName, y.PlotName, true, System.Globalization.CultureInfo.CurrentCulture);
                if (grc != 0)
                {
                    return grc;
                }

                grc = x.DeliveryDate.ComparesDates(y.DeliveryDate);
                if (grc != 0)
                {
                    return grc;
                }

                grc = string.Compare(x.Code, y.Code, true, System.Globalization.CultureInfo.CurrentCulture);
                return grc;
            }
        }
    }
}
