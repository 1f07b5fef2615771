/*
 * Serves SIE kind lookup entries from an in-memory dictionary keyed by Id. The dictionary is
 * filled once from the parcels service and reused by every later call until Clear drops it.
 * GetEntities is the central path: it fills the cache if needed and takes either the requested ids
 * or all cached items. It then hides items by ids, sheet and search text, keeps only two ids for
 * harvest years from 2023, and sorts by ShortName. GetEntityBr and GetEntity are single-id
 * wrappers over that path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.ServiceModel;
namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class LookupSIEKindDataProvider : BusinessDataProviderBase
    {
        public static readonly BusinessDataProviderDescription<LookupSIEKindDataProvider> Description = new BusinessDataProviderDescription<LookupSIEKindDataProvider>(ObjectScope.Singleton);

        /// <summary>
        /// Holds all SIE kinds by Id, or null when nothing is loaded yet; Add replaces it whole
        /// rather than merging.
        /// </summary>
        private Dictionary<int, LookupSIEKind> _itemsCache;

        /// <summary>
        /// Setting the cache to null makes the next GetEntities call reload everything from the
        /// service.
        /// </summary>
        public void Clear()
        {
            _itemsCache = null;
        }

        public LookupSIEKind GetEntity(int id)
        {
            return GetEntityBr(id).Value;
        }

        /// <summary>
        /// Returns the first entry of the filtered, ShortName-sorted list for this id; Value stays
        /// unset when the id is 0, unknown or hidden by the filters, and the service messages are
        /// merged either way.
        /// </summary>
        public BusinessResult<LookupSIEKind> GetEntityBr(int id)
        {
            var lookupSIEKindFilter = new LookupSIEKindFilter { IdsToLoad = new HashSet<int>(id.Yield()) };
            var lookupSIEKind =  GetEntities(lookupSIEKindFilter);

            var businessResult = new BusinessResult<LookupSIEKind>();
            businessResult.Merge(lookupSIEKind);


            if (lookupSIEKind.Value.IsNotNullOrEmpty())
            {
                businessResult.Value = lookupSIEKind.Value[0];
            }

            return businessResult;
        }

        public IEnumerable<LookupSIEKind> GetEntities(LookupSIEKindFilter query, out BusinessResult br)
        {
            var businessResult = GetEntities(query);
            br = businessResult;
            return businessResult.Value;
        }

        public BusinessResult<List<LookupSIEKind>> GetEntities(LookupSIEKindFilter query)
        {
            BusinessResult<List<LookupSIEKind>> businessResult;
            BusinessResult<List<LookupSIEKind>> loadResult = null;
            // First call fills the cache; a null or empty list from the service is returned as is
            // and not cached.
            if (_itemsCache == null)
            {
                loadResult = LoadData();
                if (!loadResult.Value.IsNotNullOrEmpty())
                {
                    return loadResult;
                }
                Add(new LookupSIEKindFilter(), loadResult.Value);
            }

            if (query.IdsToLoad != null)
            {
                // Ids are looked up directly in the cache; any load messages from the first
                // fill are merged into this fresh result below.
                businessResult = LoadWithIds(query.IdsToLoad);
            }
            else
            {
                businessResult = new BusinessResult<List<LookupSIEKind>> { Value = _itemsCache.Values.ToList() };
            }

            if (loadResult != null)
            {
                businessResult.Merge(loadResult);
            }

            if (businessResult.Value != null)
            {
                // Sorting runs last so it orders the final list; for example, IdsToLoad {3, 7}
                // with YearId 2024 leaves only item 7, if it is cached.
                businessResult.Value = ConvertToPublicResult(query, businessResult.Value);
                businessResult.Value = FilterByHarvestYear(query.YearId, businessResult.Value);
                Sort(businessResult.Value);
            }

            return businessResult;
        }

        private static List<LookupSIEKind> FilterByHarvestYear(int yearId, List<LookupSIEKind> value)
        {
            // From yearId 2023 on, only Ids 7 and 14 are kept; earlier years, including 0, leave
            // the list unchanged.
            if (yearId >= 2023)
            {
                return value.Where(item => item.Id == 7 || item.Id == 14).ToList();
            }
            return value;
        }

        /// <summary>
        /// Returns null when no load is needed, because the cache is already filled or the query
        /// asks for an empty id set; otherwise it returns an unrestricted filter, matching the full
        /// list that LoadData fetches.
        /// </summary>
        public LookupSIEKindFilter GetLoadingFilter(LookupSIEKindFilter query)
        {
            if (_itemsCache != null)
            {
                return null;
            }

            if (query.IdsToLoad != null && query.IdsToLoad.Count == 0)
            {
                return null;
            }

            return new LookupSIEKindFilter();
        }

        /// <summary>
        /// loadingFilter is not read; the list replaces the cache, and ToDictionary throws if two
        /// items share an Id.
        /// </summary>
        public void Add(LookupSIEKindFilter loadingFilter, List<LookupSIEKind> items)
        {
            _itemsCache = items.ToDictionary(item => item.Id);
        }

        private static List<LookupSIEKind> ConvertToPublicResult(LookupSIEKindFilter filter, IEnumerable<LookupSIEKind> cachedResult)
        {
            var itemsVisibility = new ItemsVisibility<LookupSIEKind>(cachedResult);

            // An empty IdsToLoad set hides every item.
            if (filter.IdsToLoad != null)
            {
                itemsVisibility.Hide(item => !filter.IdsToLoad.Contains(item.Id));
            }

            // The default SIEKindSheet value means no sheet filter is applied.
            if (filter.SIEKindSheet != default(SIEKindSheet))
            {
                itemsVisibility.Hide(item => !(item.SIEKindSheet == filter.SIEKindSheet));
            }

            // Matching is a case-insensitive test on Name that ignores diacritics.
            if (filter.FilterValue != null)
            {
                var stringSearch = new StringWithoutDiacriticsSearch();
                stringSearch.Search = filter.FilterValue;
                stringSearch.IgnoreCase = true;
                itemsVisibility.Hide(item => !stringSearch.ContainsSearch(item.Name));
            }

            return itemsVisibility.GetVisible();
        }

        private static void Sort(List<LookupSIEKind> items)
        {
            // Sorts in place with an ordinal comparison, so character codes rather than culture
            // rules decide the order.
            items.Sort((x, y) => string.CompareOrdinal(x.ShortName, y.ShortName));
        }

        private BusinessResult<List<LookupSIEKind>> LoadWithIds(HashSet<int> ids)
        {
            var businessResult = new BusinessResult<List<LookupSIEKind>>();
            businessResult.Value = new List<LookupSIEKind>();

            // Id 0 is skipped and ids absent from the cache are dropped without a message, so the
            // result can be shorter than the request.
            foreach (var id in ids.Where(id => id != 0))
            {
                LookupSIEKind lookupSIEKind;
                if (_itemsCache.TryGetValue(id, out lookupSIEKind))
                {
                    businessResult.Value.Add(lookupSIEKind);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Always asks for the unfiltered list; every filter is applied locally to the cached copy.
        /// </summary>
        private static BusinessResult<List<LookupSIEKind>> LoadData()
        {
            return ServiceProviderHelper<ILoadParcelsService>.Instance
                .LoadSIEKinds(new LookupSIEKindFilter());
        }
    }
}
