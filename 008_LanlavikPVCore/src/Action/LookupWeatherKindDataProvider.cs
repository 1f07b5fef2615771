/*
 * Serves the lookup list of weather kinds from a cache held by the provider instance. The first
 * request loads every kind from ILoadWeatherService, sorts it by Id and keys it into a dictionary,
 * and later requests read from that dictionary until Clear drops it. Every public read goes
 * through GetEntities, which takes either the id path or the full list and then applies the
 * filter's ids and a case-insensitive Name search.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Weather;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
    public class LookupWeatherKindDataProvider : BusinessDataProviderBase
    {
        /// <summary>
        /// The lookup module passes this to InstanceFor to obtain the provider.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupWeatherKindDataProvider> Description = new BusinessDataProviderDescription<LookupWeatherKindDataProvider>(scope: ComponentModel.ObjectScope.Public);

        /// <summary>
        /// Null means not loaded yet; once set it holds every kind keyed by Id and is the only
        /// source for LoadWithIds and LoadEntities.
        /// </summary>
        private Dictionary<int, LookupWeatherKind> _itemsCache;

        public void Clear()
        {
            // The next read calls the service again.
            _itemsCache = null;
        }
        public LookupWeatherKind GetEntity(int id)
        {
            // Messages in the result are dropped here, and Value stays unset when the id is not
            // found.
            return GetEntityBr(id).Value;
        }
        public BusinessResult<LookupWeatherKind> GetEntityBr(int id)
        {
            LookupWeatherKindFilter query = new LookupWeatherKindFilter();
            // Example: id 5 gives IdsToLoad {5}; if the cache holds Id 5 the list has one item and
            // it becomes Value, otherwise the list is empty and Value is left unset. Id 0 never
            // matches, since LoadWithIds skips it.
            query.IdsToLoad = new HashSet<int>(id.Yield());
            var result = GetEntities(query);
            var ret = new BusinessResult<LookupWeatherKind>();
            ret.Merge(result);
            if (result.Value.IsNotNullOrEmpty()) ret.Value = result.Value[0];
            return ret;
        }
        public IEnumerable<LookupWeatherKind> GetEntities(LookupWeatherKindFilter query, out BusinessResult br)
        {
            var result = GetEntities(query);
            br = result;
            return result.Value;
        }
        public BusinessResult<List<LookupWeatherKind>> GetEntities(LookupWeatherKindFilter query)
        {
            BusinessResult<List<LookupWeatherKind>> result;

            // A non-null set, even an empty one, takes the id path, and an empty set then yields
            // an empty list.
            if (query.IdsToLoad != null)
            {
                result = LoadWithIds(query.IdsToLoad);
            }
            else
            {
                result = LoadEntities();
            }

            if (result.Value != null)
                result.Value = ConvertToPublicResult(query, result.Value);
            return result;
        }
        private static List<LookupWeatherKind> ConvertToPublicResult(LookupWeatherKindFilter publicQuery, IEnumerable<LookupWeatherKind> cachedResult)
        {
            var items = cachedResult;
            if (publicQuery.IdsToLoad.IsNotNullOrEmpty())
            {
                items = items.Where(item => publicQuery.IdsToLoad.Contains(item.Id));
            }
            if (publicQuery.FilterValue != null)
            {
                var search = new StringWithoutDiacriticsSearch();
                search.Search = publicQuery.FilterValue;
                search.IgnoreCase = true;

                // A null FilterValue skips the search; otherwise a Name matches when it contains
                // the search text, with IgnoreCase set.
                items = items.Where(item => search.ContainsSearch(item.Name));
            }

            // ToList runs the deferred Where chains and returns a new list, though its items are
            // the cached objects.
            return items.ToList();
        }
        private static void Sort(List<LookupWeatherKind> items)
        {
            // Math.Sign turns the Id difference into -1, 0 or 1; Ids 3 and 7 give -4, so 3 sorts
            // first.
            items.Sort((a, b) => Math.Sign(a.Id - b.Id));
        }
        private BusinessResult<List<LookupWeatherKind>> LoadWithIds(HashSet<int> ids)
        {
            var result = new BusinessResult<List<LookupWeatherKind>>();
            if (_itemsCache == null)
            {
                // Keeps the load's messages in this result; if the load failed the cache stays
                // null and the loop adds nothing.
                result.Merge(LoadEntities());
            }

            // return items without null id and not in cache !
            result.Value = new List<LookupWeatherKind>();
            foreach (var id in ids.Where(id => id != 0))
            {
                // Results follow the enumeration order of ids, not the Id sort, and ids that are
                // not cached are skipped without a message.
                if (_itemsCache != null && _itemsCache.TryGetValue(id, out LookupWeatherKind item))
                {
                    result.Value.Add(item);
                }
            }
            return result;
        }
        private BusinessResult<List<LookupWeatherKind>> LoadEntities()
        {
            if (_itemsCache == null)
            {
                var result = LoadData();

                // Building the dictionary needs a non-null Value, so a failed load with no list
                // is returned without being cached.
                if (result.Value == null) return result;
                // ToDictionary throws if the service returns two kinds with the same Id.
                _itemsCache = result.Value.ToDictionary(item => item.Id);
                return result;
            }
            // Cache hits return a fresh list of all values with no messages, because the first
            // load's messages are not stored.
            return new BusinessResult<List<LookupWeatherKind>>
            {
                Value = _itemsCache.Values.ToList()
            };
        }
        private static BusinessResult<List<LookupWeatherKind>> LoadData()
        {
            var items = new BusinessResult<List<LookupWeatherKind>>();
            // Always asks with an empty filter, so the whole set is fetched and all filtering
            // happens locally.
            var loaded = ServiceProviderHelper<ILoadWeatherService>.Instance.LoadLookupWeatherKinds(new LookupWeatherKindFilter());

            items.Merge(loaded);

            if (loaded.Value != null)
            {
                // Sorted in place before caching, so the list returned from the first load is in
                // Id order.
                Sort(loaded.Value);
            }
            items.Value = loaded.Value;
            return items;
        }
    }
}
