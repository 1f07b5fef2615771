/*
 * Serves the lookup list of wind directions, caching the full set inside the provider instance.
 * The first read fetches every direction from ILoadWeatherService, sorts it by Id and stores it in
 * a dictionary keyed by Id; later reads copy from that dictionary until Clear resets it.
 * GetEntities chooses between the id path and the full list, then narrows the result by the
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
    public class LookupWindDirectionDataProvider : BusinessDataProviderBase
    {
        /// <summary>
        /// Handle the lookup module passes to InstanceFor to get this provider.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupWindDirectionDataProvider> Description = new BusinessDataProviderDescription<LookupWindDirectionDataProvider>(scope: ComponentModel.ObjectScope.Public);

        /// <summary>
        /// Null until the first successful load; afterwards every direction keyed by Id.
        /// </summary>
        private Dictionary<int, LookupWindDirection> _itemsCache;

        public void Clear()
        {
            // Forces the next read to fetch from the service again.
            _itemsCache = null;
        }
        public LookupWindDirection GetEntity(int id)
        {
            // The result's messages are discarded, and Value stays unset for an id that is not
            // found.
            return GetEntityBr(id).Value;
        }
        public BusinessResult<LookupWindDirection> GetEntityBr(int id)
        {
            LookupWindDirectionFilter query = new LookupWindDirectionFilter();
            // Example: id 2 gives IdsToLoad {2}; if Id 2 is cached the one-item list supplies
            // Value, otherwise Value stays unset. Id 0 never matches, because LoadWithIds skips
            // it.
            query.IdsToLoad = new HashSet<int>(id.Yield());
            var result = GetEntities(query);
            var ret = new BusinessResult<LookupWindDirection>();
            ret.Merge(result);
            if (result.Value.IsNotNullOrEmpty()) ret.Value = result.Value[0];
            return ret;
        }
        public IEnumerable<LookupWindDirection> GetEntities(LookupWindDirectionFilter query, out BusinessResult br)
        {
            var result = GetEntities(query);
            br = result;
            return result.Value;
        }
        public BusinessResult<List<LookupWindDirection>> GetEntities(LookupWindDirectionFilter query)
        {
            BusinessResult<List<LookupWindDirection>> result;

            // Any non-null set takes the id path; an empty set returns an empty list.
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
        private static List<LookupWindDirection> ConvertToPublicResult(LookupWindDirectionFilter publicQuery, IEnumerable<LookupWindDirection> cachedResult)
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

                // Without a FilterValue every item passes; with one, a Name must contain the
                // search text, with IgnoreCase set.
                items = items.Where(item => search.ContainsSearch(item.Name));
            }

            // Materialises the deferred filters into a new list holding the cached objects.
            return items.ToList();
        }
        private static void Sort(List<LookupWindDirection> items)
        {
            // The Id difference is reduced to its sign; Ids 9 and 4 give 5, so 4 comes first.
            items.Sort((a, b) => Math.Sign(a.Id - b.Id));
        }
        private BusinessResult<List<LookupWindDirection>> LoadWithIds(HashSet<int> ids)
        {
            var result = new BusinessResult<List<LookupWindDirection>>();
            if (_itemsCache == null)
            {
                // The load's messages are kept in this result even though its list is replaced
                // below.
                result.Merge(LoadEntities());
            }

            // return items without null id and not in cache !
            result.Value = new List<LookupWindDirection>();
            if (_itemsCache == null)
                return result;
            foreach (var id in ids.Where(id => id != 0))
            {
                // Output follows the order of ids rather than Id order, and ids not in the cache
                // are left out without a message.
                if (_itemsCache.TryGetValue(id, out LookupWindDirection item))
                {
                    result.Value.Add(item);
                }
            }
            return result;
        }
        private BusinessResult<List<LookupWindDirection>> LoadEntities()
        {
            if (_itemsCache == null)
            {
                var result = LoadData();

                // Building the dictionary needs a non-null Value, so a failed load with no list
                // leaves the cache unset and the next call reloads.
                if (result.Value != null)
                    _itemsCache = result.Value.ToDictionary(item => item.Id);
                // The fresh load's own result, with its messages, is returned whether or not the
                // cache was set.
                return result;
            }
            // Later calls get a new copy of all cached values and carry no messages.
            return new BusinessResult<List<LookupWindDirection>>
            {
                Value = _itemsCache.Values.ToList()
            };
        }
        private static BusinessResult<List<LookupWindDirection>> LoadData()
        {
            var items = new BusinessResult<List<LookupWindDirection>>();
            // Requests with an empty filter so the full set is loaded and filtered locally
            // afterwards.
            var loaded = ServiceProviderHelper<ILoadWeatherService>.Instance.LoadLookupWindDirections(new LookupWindDirectionFilter());

            items.Merge(loaded);

            if (loaded.Value != null)
            {
                // Sorts in place before the list is cached and returned.
                Sort(loaded.Value);
            }
            items.Value = loaded.Value;
            return items;
        }
    }
}
