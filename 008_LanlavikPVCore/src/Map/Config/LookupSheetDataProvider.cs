using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.Config
{
    /// <summary>
    /// Represents a LookupSheet data provider, which gets sheets in function of business adapter params.
    /// </summary>
    /// <remarks>
    /// Because of the sidecard, the data provider must filter on right when extracting ids from the attached parameters.
    /// This data provider represents a lookup cache that is referenced by UI to avoid the lag when querying sheet names.
    /// </remarks>
    public class LookupSheetDataProvider : BusinessDataProviderBase, ILookupSheetProvider, IReadOnlyDictionary<Guid, LookupSheet>
    {
        /// <summary>The business description property.</summary>
        public static readonly ObjectDescription<LookupSheetDataProvider> Description = new ObjectDescription<LookupSheetDataProvider>(Lanlavik.ComponentModel.ObjectScope.View);

        //Cache
        private readonly Dictionary<Guid, LookupSheet> _itemsCache;
        /// <summary>
        /// Tracks whether the full load has run; an empty cache alone cannot tell "not loaded"
        /// apart from "loaded, no sheets".
        /// </summary>
        private bool _loaded;

        /// <summary>Gets an enumerable collection that contains the keys in the read-only dictionary.</summary>
        /// <value>An enumerable collection that contains the keys in the read-only dictionary.</value>
        public IEnumerable<Guid> Keys
        {
            get
            {
                return _itemsCache.Keys;
            }
        }

        /// <summary>Gets an enumerable collection that contains the values in the read-only dictionary.</summary>
        /// <value>An enumerable collection that contains the values in the read-only dictionary.</value>
        public IEnumerable<LookupSheet> Values
        {
            get
            {
                return _itemsCache.Values;
            }
        }

        /// <summary>Gets the number of elements in the collection.</summary>
        /// <value>The number of elements in the collection.</value>
        public int Count
        {
            get
            {
                return _itemsCache.Count;
            }
        }

        /// <summary>Gets the <see cref="LookupSheet"/> with the specified key.</summary>
        /// <value>The <see cref="LookupSheet"/>.</value>
        public LookupSheet this[Guid key]
        {
            get
            {
                LookupSheet value;
                // A missing key gives null instead of throwing, unlike a plain dictionary indexer.
                this.TryGetValue(key, out value);
                return value;
            }
        }

        /// <summary>Determines whether the read-only dictionary contains an element that has the specified key.</summary>
        /// <param name="key">The key to locate.</param>
        /// <returns>true if the read-only dictionary contains an element that has the specified key; otherwise, false.</returns>
        public bool ContainsKey(Guid key)
        {
            return _itemsCache.ContainsKey(key);
        }

        /// <summary>Gets the value that is associated with the specified key.</summary>
        /// <param name="key">The key to locate.</param>
        /// <param name="value">When this method returns, the value associated with the specified key, if the key is found; otherwise, the default value for the type of the value parameter.</param>
        /// <returns>true if the object that implements <see cref="T:System.Collections.Generic.IReadOnlyDictionary`2" /> contains an element that has the specified key; otherwise, false.</returns>
        public bool TryGetValue(Guid key, out LookupSheet value)
        {
            return _itemsCache.TryGetValue(key, out value);
        }

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        /// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.</returns>
        public IEnumerator<KeyValuePair<Guid, LookupSheet>> GetEnumerator()
        {
            return _itemsCache.GetEnumerator();
        }

        /// <summary>Returns an enumerator that iterates through a collection.</summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Load(IEnumerable<Guid> ids, out BusinessResult br)
        {
            var filter = new LookupSheetFilter
            {
                ApplyRights = false,
                IdsToLoad = new HashSet<Guid>(ids)
            };

            // Ids are filtered from the cache without rights, because sheets referenced elsewhere
            // must resolve even when the user cannot add them.
            GetEntities(filter, out br);
        }


        /// <summary>Initializes a new instance of the <see cref="LookupSheetDataProvider"/> class.</summary>
        public LookupSheetDataProvider()
        {
            // Any sheet change empties the cache, so the next query reloads every sheet from the
            // service.
            InstanceFor<UINotifier<SheetDataChangedNotifierEventArgs>>(MapDataChangedNotifierDescriptions.SheetDataNotifierChangedDescription).Notified += SheetDataNotifier_Notified;

            _itemsCache = new Dictionary<Guid, LookupSheet>();
            this._loaded = false;
        }

        private void SheetDataNotifier_Notified(object sender, SheetDataChangedNotifierEventArgs e)
        {
            Clear();
        }

        /// <summary>Clears the cache of the sheet look up.</summary>
        public void Clear()
        {
            _itemsCache.Clear();
            // Resetting the flag is what forces the reload; clearing the dictionary alone would
            // leave later queries served from an empty cache.
            _loaded = false;
        }

        /// <summary>Gets a sheet.</summary>
        /// <param name="id">The sheet identifier.</param>
        /// <returns>The matching sheet.</returns>
        public LookupSheet GetEntity(Guid id)
        {
            var br = GetEntityBr(id);
            return br.Value;
        }

        /// <summary>Gets a sheet.</summary>
        /// <param name="id">The sheet identifier.</param>
        /// <returns>The matching sheet.</returns>
        public BusinessResult<LookupSheet> GetEntityBr(Guid id)
        {
            var query = new LookupSheetFilter
            {
                LoadingLevel = LoadingLevel.Public,
                ApplyRights = false,
                IdsToLoad = new HashSet<Guid>(id.Yield())
            };

            // LoadingLevel Public here does not change what is loaded, since the cache is always
            // filled at Basic level.
            var result = GetEntities(query);

            var singleResult = new BusinessResult<LookupSheet>();

            singleResult.Merge(result);
            if (result.Value.IsNotNullOrEmpty())
            {
                // Any extra matches beyond the first are ignored; an unknown id leaves Value null
                // while the merged result is still returned.
                singleResult.Value = result.Value[0];
            }

            return singleResult;
        }

        /// <summary>Gets the entities.</summary>
        /// <param name="query">The query.</param>
        /// <param name="br">The br.</param>
        /// <returns>
        /// List of sheet.
        /// </returns>
        public IEnumerable<LookupSheet> GetEntities(LookupSheetFilter query, out BusinessResult br)
        {
            var result = GetEntities(query);

            br = result;
            return result.Value;
        }

        /// <summary>Gets the <see cref="LookupSheet"/>s matching the <paramref name="query"/>.</summary>
        /// <param name="query">The query.</param>
        /// <returns>The matching sheets.</returns>
        public BusinessResult<List<LookupSheet>> GetEntities(LookupSheetFilter query)
        {
            BusinessResult<List<LookupSheet>> cachedResult;

            //Note: Only load if all sheets are not loaded yet
            if (!_loaded)
            {
                var loadQuery = new LookupSheetFilter
                {
                    LoadingLevel = LoadingLevel.Basic,
                    ApplyRights = false
                };

                cachedResult = LoadEntities(loadQuery);
                // Items are merged by id, so a duplicate id from the service keeps the last one.
                MergeInItemsCache(cachedResult.Value);

                // The flag is set even if the load reported violations, so a failed load is not
                // retried until Clear; those violations are also not passed on to this caller.
                this._loaded = true;
            }

            //Take items in the whole cache
            cachedResult = new BusinessResult<List<LookupSheet>>();
            if (query.IdsToLoad != null)
            {
                // Ids missing from the cache are dropped silently, so the result can be shorter
                // than IdsToLoad.
                cachedResult.Value = query.IdsToLoad.Select(item =>
                    {
                        _itemsCache.TryGetValue(item, out var sheet);
                        return sheet;
                    })
                    .Where(item => item != null)
                    .ToList();
            }
            else
            {
                // A null IdsToLoad means the whole cache; an empty set yields no sheets.
                cachedResult.Value = _itemsCache.Values.ToList();
            }

            if (cachedResult.Value != null)
            {
                //Apply filters to the whole cached result
                cachedResult.Value = ConvertToPublicResult(query, cachedResult.Value);
                Sort(cachedResult.Value);
            }
            return cachedResult;
        }

        #region helpers
        private static List<LookupSheet> ConvertToPublicResult(LookupSheetFilter publicQuery, IEnumerable<LookupSheet> cachedResult)
        {
            IEnumerable<LookupSheet> result = cachedResult;

            // The id filter is applied again here, which also lets this helper be used on a list
            // that came from the whole cache.
            if (publicQuery.IdsToLoad.IsNotNullOrEmpty())
            {
                result = result.Where(item => publicQuery.IdsToLoad.Contains(item.Id));
            }

            if (publicQuery.SheetsToHideIds != null)
            {
                result = result.Where(item => !publicQuery.SheetsToHideIds.Contains(item.Id));
            }

            if (publicQuery.MapId.HasValue)
            {
                // MapId is cast straight to MapKind, so it must hold a MapKind value.
                result = result.Where(item => IsVisibleOnMap(item.SheetBusinessKind.SheetBusinessKindKind, (MapKind)publicQuery.MapId.Value));
            }

            if (publicQuery.ApplyRights)
            {
                // Rights are checked only when asked for; the id-based loads above pass
                // ApplyRights false on purpose.
                result = result.Where(item => IsRightVisible(item));
            }

            if (publicQuery.FilterValue != null)
            {
                // Matching ignores case and accents, so a search for "ble" matches "Blé".
                var filter = new StringWithoutDiacriticsSearch
                {
                    Search = publicQuery.FilterValue,
                    IgnoreCase = true
                };

                result = result.Where(item => filter.ContainsSearch(item.Name));
            }

            return result.ToList();
        }

        private static bool IsRightVisible(LookupSheet sheet)
        {
            // Visibility here means the current user may add a sheet of this kind at its link
            // level.
            return SheetRule.CanAddSheet(
                sheet.SheetBusinessKind.FunctionnalRightId,
                sheet.SheetBusinessKind.DomainRightId,
                sheet.SheetBusinessKind.FarmGroupRightId,
                sheet.SheetBusinessKind.FarmRightId,
                sheet.RightLinkLevel,
                FunctionManager.Instance.GetFunction,
                sheet.SheetBusinessKind.SheetBusinessKindType);
        }

        private static bool IsVisibleOnMap(SheetBusinessKindKind sbkk, MapKind map)
        {
            // Kinds not listed below show on every map.
            switch (sbkk)
            {
                case SheetBusinessKindKind.PlanningRea:
                case SheetBusinessKindKind.PlanningWork:
                case SheetBusinessKindKind.PlanningHuman:
                    return map == MapKind.Planning;
                case SheetBusinessKindKind.SituationRea:
                    // Situation sheets belong to the geo situation and plant growth maps only.
                    return map == MapKind.GeoSituation || map == MapKind.PlantGrowth;
                case SheetBusinessKindKind.SitVisit:
                case SheetBusinessKindKind.SitVisitToReset:
                    // Visit sheets show everywhere except on the planning map.
                    return map != MapKind.Planning;
                case SheetBusinessKindKind.PlantSitOverView:
                    return map == MapKind.PlantGrowth;
                case SheetBusinessKindKind.CompanyPlanning:
                    return map != MapKind.PlantGrowth;
                default:
                    return true;
            }
        }

        private static void Sort(List<LookupSheet> sheets)
        {
            // Sorting works on the list in place, after filtering, so the cost depends only on
            // what survived the filters.
            sheets.Sort(new SheetNameComparer());
        }

        private void MergeInItemsCache(IEnumerable<LookupSheet> items)
        {
            foreach (LookupSheet item in items)
            {
                _itemsCache[item.Id] = item;
            }
        }

        /// <summary>Gets the lookup sheet.</summary>
        /// <param name="filter">The filter.</param>
        /// <returns>
        /// List of sheet.
        /// </returns>
        private static BusinessResult<List<LookupSheet>> LoadEntities(LookupSheetFilter filter)
        {
            var cachedResult = new BusinessResult<List<LookupSheet>>
            {
                Value = ServiceProviderHelper<ILoadMapService>.Instance.LoadSheets(filter, out var internalBr)
            };

            // Service violations travel in the result instead of being thrown, so callers must
            // check it.
            cachedResult.Merge(internalBr);

            return cachedResult;
        }
        #endregion
    }
}
