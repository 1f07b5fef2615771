/*
 * Serves plot surface kinds from a per-plot in-memory cache, loading only the plots it has not
 * cached yet through ILoadActionService. GetEntities picks a path by filter: LoadWithIds when
 * IdsToLoad is set, otherwise LoadWithPlotIds, and it throws when neither is set. Both paths
 * collect the uncached plot ids, load them with one Medium-level filter, store the results per
 * plot and then read the answer from the cache. ConvertToPublicResult then filters that answer in
 * memory. The cache lasts across calls until Clear is called, and Add or a later load replaces the
 * entries of the plots it covers.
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
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.List.Operation {
	/// <summary>
	/// Data Object to access to PlotSurfaceKind Entities.
	/// </summary>
	public class LookupPlotSurfaceKindDataProvider : BusinessDataProviderBase {
		/// <summary>The context description.</summary>
		public static readonly ObjectDescription<LookupPlotSurfaceKindDataProvider> ContextDescription = new ObjectDescription<LookupPlotSurfaceKindDataProvider>(ObjectScope.Context);

        /// <summary>
        /// Maps each plot id to the whole list of its surface kinds. A plot whose load returned no
        /// items gets no entry, because GroupBy yields no group for it, so it is requested again on
        /// every call.
        /// </summary>
        private readonly Dictionary<Guid, List<LookupPlotSurfaceKind>> _itemsCache;
        /// <summary>
        /// Set once in the constructor and never refreshed. It is false when the function is
        /// missing or its right type is NotConcerned.
        /// </summary>
        private readonly bool _isZntManaged;

        public LookupPlotSurfaceKindDataProvider() {
            _itemsCache = new Dictionary<Guid, List<LookupPlotSurfaceKind>>();
            Function znt = FunctionManager.Instance.GetFunction("95");
            _isZntManaged = znt != null && znt.RightType != RightType.NotConcerned;
        }

        /// <summary>
        /// Empties the cache, so the next request reloads every plot it touches.
        /// </summary>
        public void Clear() {
            _itemsCache.Clear();
        }

        /// <summary>
        /// Replaces the cached list of each plot that appears in items. Plots absent from items
        /// keep their entries.
        /// </summary>
        public void Add(IEnumerable<LookupPlotSurfaceKind> items) {
            MergeInItemsCache(items);
        }

        /// <summary>
        /// Returns false for a plot that was loaded but had no items, since such a plot never gets
        /// a cache entry.
        /// </summary>
        public bool ContainsPlotId(Guid plotId) {
            return _itemsCache.ContainsKey(plotId);
        }
		
		/// <summary>Get the PlotSurfaceKind with the specified id.</summary>
		/// <param name="id">PlotSurfaceKind identifier.</param>
		/// <returns>The PlotSurfaceKind.</returns>
		public LookupPlotSurfaceKind GetEntity(EntityKey id) {
			// Any violations in the business result are dropped here, and only the value is
			// returned.
			return GetEntityBr(id).Value;
		}
		
		/// <summary>Get the PlotSurfaceKind with the specified id.</summary>
		/// <param name="id">PlotSurfaceKind identifier.</param>
		/// <returns>The PlotSurfaceKind.</returns>
		public BusinessResult<LookupPlotSurfaceKind> GetEntityBr(EntityKey id) {
            LookupPlotSurfaceKindFilter filter = new LookupPlotSurfaceKindFilter();
            filter.LoadingLevel = LoadingLevel.Light;
            // Loads a one-key set. The key must carry "PlotId" and "Id" Guid parts, because
            // LoadWithIds casts both.
            filter.IdsToLoad = new HashSet<EntityKey>(id.Yield());
            filter.DataKinds = DataKinds.NotDeleted | DataKinds.Referential;
            BusinessResult<List<LookupPlotSurfaceKind>> br = GetEntities(filter);
            BusinessResult<LookupPlotSurfaceKind> returnValue = new BusinessResult<LookupPlotSurfaceKind>();
            returnValue.Merge(br);
            // If several items match, only the first one is returned. If none match, the value is
            // left unset.
            if (br.Value.IsNotNullOrEmpty()) {
                returnValue.Value = br.Value[0];
            }
            return returnValue;
		}
		
		/// <summary>
		/// Get the PlotSurfaceKinds corresponding to the filter.
		/// </summary>
		/// <param name="query">The filter.</param>
        /// <param name="br">The BusinessResult.</param>
		/// <returns>The PlotSurfaceKinds collection.</returns>
		public IEnumerable<LookupPlotSurfaceKind> GetEntities(LookupPlotSurfaceKindFilter query, out BusinessResult br) {
			BusinessResult<List<LookupPlotSurfaceKind>> returnValue = GetEntities(query);
            br = returnValue; 
			return returnValue.Value;
		}
		
		/// <summary>
		/// Get the PlotSurfaceKinds corresponding to the filter.
		/// </summary>
		/// <param name="query">The filter.</param>
		/// <returns>The PlotSurfaceKinds collection.</returns>
		public BusinessResult<List<LookupPlotSurfaceKind>> GetEntities(LookupPlotSurfaceKindFilter query) {
			BusinessResult<List<LookupPlotSurfaceKind>> returnValue;
            // IdsToLoad is tested first, so a filter that sets both IdsToLoad and PlotIds takes
            // the id path. PlotIds is still applied afterwards as a visibility rule in
            // ConvertToPublicResult.
            if (query.IdsToLoad != null) {
                returnValue = LoadWithIds(query);
            }
            else if (query.PlotIds != null) {
                returnValue = LoadWithPlotIds(query);
            }
            else {
                throw new NotSupportedException();
            }
            if (returnValue.Value != null) {
                returnValue.Value = ConvertToPublicResult(query, returnValue.Value);
            }
			return returnValue;
		}

        private void MergeInItemsCache(IEnumerable<LookupPlotSurfaceKind> items) {
            foreach (var grouping in items.GroupBy(item => item.PlotId)) {
                _itemsCache[grouping.Key] = grouping.ToList();
            }
        }

        private BusinessResult<List<LookupPlotSurfaceKind>> LoadWithIds(LookupPlotSurfaceKindFilter filter) {
            BusinessResult<List<LookupPlotSurfaceKind>> br = new BusinessResult<List<LookupPlotSurfaceKind>>();
            br.Value = new List<LookupPlotSurfaceKind>();

            // Duplicate plot ids collapse in the HashSet, so each plot is loaded at most once per
            // call.
            HashSet<Guid> missingPlotIds = new HashSet<Guid>(filter.IdsToLoad.Select(id => (Guid)id["PlotId"]).Where(id => !_itemsCache.ContainsKey(id)));
            if (missingPlotIds.Count != 0) {
                LookupPlotSurfaceKindFilter filterToLoad = InitFilterToLoad(missingPlotIds, filter);
                BusinessResult<List<LookupPlotSurfaceKind>> newBr = LoadEntities(filterToLoad);
                br.Merge(newBr);
                // On violations the cache is left unchanged. The items read back below then come
                // only from plots cached earlier, and the failed plots are retried on the next
                // call.
                if (!newBr.HasViolations()) {
                    MergeInItemsCache(newBr.Value);
                }
            }

            br.Value = new List<LookupPlotSurfaceKind>();
            foreach (EntityKey id in filter.IdsToLoad) {
                Guid plotId = (Guid)id["PlotId"];
                List<LookupPlotSurfaceKind> itemsForPlot;
                if (_itemsCache.TryGetValue(plotId, out itemsForPlot)) {
                    // Keeps only the cached items of the plot whose Id matches this key, so one
                    // load per plot serves every key on that plot.
                    Guid surfaceKindId = (Guid)id["Id"];
                    br.Value.AddRange(itemsForPlot.Where(item => item.Id == surfaceKindId));
                }
            }
            return br;
        }

        private BusinessResult<List<LookupPlotSurfaceKind>> LoadWithPlotIds(LookupPlotSurfaceKindFilter filter) {
            BusinessResult<List<LookupPlotSurfaceKind>> br = new BusinessResult<List<LookupPlotSurfaceKind>>();
            br.Value = new List<LookupPlotSurfaceKind>();

            // Plots already cached are not reloaded, even if the caller's SPE flags differ from
            // those used when they were cached.
            HashSet<Guid> missingPlotIds = new HashSet<Guid>(filter.PlotIds.Where(id => !_itemsCache.ContainsKey(id)));
            if (missingPlotIds.Count != 0) {
                LookupPlotSurfaceKindFilter filterToLoad = InitFilterToLoad(missingPlotIds, filter);
                BusinessResult<List<LookupPlotSurfaceKind>> newBr = LoadEntities(filterToLoad);
                br.Merge(newBr);
                if (!newBr.HasViolations()) {
                    MergeInItemsCache(newBr.Value);
                }
            }
            br.Value = new List<LookupPlotSurfaceKind>();
            foreach (Guid id in filter.PlotIds) {
                List<LookupPlotSurfaceKind> itemsForPlot;
                if (_itemsCache.TryGetValue(id, out itemsForPlot)) {
                    br.Value.AddRange(itemsForPlot);
                }
            }
            return br;
        }

        private static LookupPlotSurfaceKindFilter InitFilterToLoad(HashSet<Guid> missingPlotIds, LookupPlotSurfaceKindFilter filter) {
            LookupPlotSurfaceKindFilter filterToLoad = new LookupPlotSurfaceKindFilter();
            // Only the plot ids and the three SPE flags are copied. The cached lists therefore
            // hold everything loaded for those plots, and the id, surface-kind and selection
            // criteria are applied later in memory.
            filterToLoad.LoadingLevel = LoadingLevel.Medium;
            filterToLoad.PlotIds = missingPlotIds;
            filterToLoad.IsSPELiquidManureManaged = filter.IsSPELiquidManureManaged;
            filterToLoad.IsSPEManureManaged = filter.IsSPEManureManaged;
            filterToLoad.IsSPEOtherManaged = filter.IsSPEOtherManaged;
            return filterToLoad;
        }

        private List<LookupPlotSurfaceKind> ConvertToPublicResult(LookupPlotSurfaceKindFilter filter, IEnumerable<LookupPlotSurfaceKind> cachedResult) {
            ItemsVisibility<LookupPlotSurfaceKind> listResult = new ItemsVisibility<LookupPlotSurfaceKind>(cachedResult);
            // Only items contained in the IdsToLoad collection is visible.
            if (filter.IdsToLoad.IsNotNullOrEmpty()) {
                // EntityKey.Create(item) must produce keys equal to those the caller put in
                // IdsToLoad, or the matching items are hidden.
                listResult.Hide(item => !filter.IdsToLoad.Contains(EntityKey.Create(item)));
            }

            // Only items of the plots contained in the PlotIds collection is visible.
            if (filter.PlotIds != null) {
                // On the plot path this repeats the selection already made when reading the cache.
                // On the id path it narrows the result to the given plots.
                listResult.Hide(item => !filter.PlotIds.Contains(item.PlotId));
            }

            // Only SurfaceKinds contained in the SurfaceKinds collection is visible.
            if (filter.SurfaceKinds != SurfaceKinds.None) {
                // SurfaceKinds is tested bitwise. For example, a filter of
                // PrimaryProductionSurface | ZNT keeps a ZNT item at this step. The next rule then
                // hides that ZNT item unless both filter.IsZNTManaged and the constructor-time
                // _isZntManaged are true. An SPESolidMineral item stays visible when any one of
                // the three SPE flags is set.
                listResult.Hide(item => (filter.SurfaceKinds & item.SurfaceKind) == SurfaceKinds.None);

                // Only primary production surfaces and managed ZNT and SPE surfaces are visible.
                listResult.Hide(item => !(item.SurfaceKind == SurfaceKinds.PrimaryProductionSurface
                    || (item.SurfaceKind == SurfaceKinds.ZNT && filter.IsZNTManaged && _isZntManaged)
                    || (item.SurfaceKindCode == Lanlavik.PV.Common.EnumHelperPV.StringValuesOf(SPEKinds.SPELiquidManure) && filter.IsSPELiquidManureManaged)
                    || (item.SurfaceKindCode == Lanlavik.PV.Common.EnumHelperPV.StringValuesOf(SPEKinds.SPEManure) && filter.IsSPEManureManaged)
                    || (item.SurfaceKindCode == Lanlavik.PV.Common.EnumHelperPV.StringValuesOf(SPEKinds.SPEOther) && filter.IsSPEOtherManaged)
                    || (item.SurfaceKindCode == Lanlavik.PV.Common.EnumHelperPV.StringValuesOf(SPEKinds.SPESolidMineral) && (filter.IsSPELiquidManureManaged || filter.IsSPEManureManaged || filter.IsSPEOtherManaged))
                ));
            }

            // All items of SelectedKeys are visible.
            if (filter.SelectedKeys != null) {
                // Show runs after every Hide, so selected keys reappear even when an earlier rule
                // hid them. It works only on items already present in cachedResult.
                listResult.Show(item => filter.SelectedKeys.Contains(EntityKey.Create(item)));
            }

            return listResult.GetVisible();
        }

        private BusinessResult<List<LookupPlotSurfaceKind>> LoadEntities(LookupPlotSurfaceKindFilter filter) {
            ILoadActionService dataService = this.InstanceOf<ILoadActionService>();
            BusinessResult newBr;
            // The service result is cast to List<LookupPlotSurfaceKind>. Any other collection type
            // throws InvalidCastException here.
            BusinessResult<List<LookupPlotSurfaceKind>> returnValue = new BusinessResult<List<LookupPlotSurfaceKind>>() { Value = (List<LookupPlotSurfaceKind>)dataService.LoadPlotSurfaceKinds(filter, out newBr) };
            returnValue.Merge(newBr);
            return returnValue;
		}
	}
}
