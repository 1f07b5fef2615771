/*
 * Serves the LookupDvpKind list from one load of the supply service, kept in a cache keyed by Id.
 * Every read, including the read-only dictionary members, goes through
 * GetEntities(LookupDvpKindFilter). That call picks an id-based or full load and then narrows the
 * result by the filter's ids and name text. The cache lasts until Clear is called, so later calls
 * reuse it. Each query gets a new list built by ToList, so callers never hold the cached
 * collection itself.
 */
#pragma warning disable 1591
namespace Lanlavik.PV.Core.Supply.Phyto
{
    using System;
    using Lanlavik.PV.Common.Supply.Phyto;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Core.Supply;
    using Lanlavik.ServiceModel;
    using System.Collections.Generic;
    using Lanlavik.IC.Common.Linq;
    using System.Linq;

    public class LookupDvpKindDataProvider : BusinessDataProviderBase,
      IReadOnlyDictionary<int, LookupDvpKind>
    {
        public static readonly BusinessDataProviderDescription<
          LookupDvpKindDataProvider>
          Description = new BusinessDataProviderDescription<LookupDvpKindDataProvider>(
            ObjectScope.BusinessObjectBusinessLayer);

        /// <summary>
        /// Holds null until the first load that returns data; once built it is reused by every
        /// later call until Clear runs.
        /// </summary>
        private Dictionary<int, LookupDvpKind> _itemsCache;
        /// <summary>
        /// Each of these members runs an unfiltered query, so it copies the cached list again on
        /// every access.
        /// </summary>
        public IEnumerable<int> Keys => this.GetEntities(new LookupDvpKindFilter()).Value.Select(item => item.Id);

        public IEnumerable<LookupDvpKind> Values => this.GetEntities(new LookupDvpKindFilter()).Value;

        public int Count => this.GetEntities(new LookupDvpKindFilter()).Value.Count;

        public LookupDvpKind this[int key] => this.GetEntity(key);

        public void Clear()
        {
            // Dropping the cache makes the next query call the service again.
            this._itemsCache = null;
        }

        public LookupDvpKind GetEntity(int id)
        {
            return this.GetEntityBr(id).Value;
        }

        public BusinessResult<LookupDvpKind> GetEntityBr(int id)
        {
            LookupDvpKindFilter filter = new LookupDvpKindFilter();
            // Asks for one id; if that id is unknown, the list comes back empty and Value keeps
            // its default.
            filter.IdsToLoad = new HashSet<int>(id.Yield());
            BusinessResult<List<LookupDvpKind>> businessResult =
              this.GetEntities(filter);
            BusinessResult<LookupDvpKind> result =
              new BusinessResult<LookupDvpKind>();
            // Merging copies the load's messages, so a failure is still reported even when no
            // entity is returned.
            result.Merge(businessResult);
            if (businessResult.Value.IsNotNullOrEmpty())
            {
                result.Value = businessResult.Value[index: 0];
            }

            return result;
        }


        public IEnumerable<LookupDvpKind> GetEntities(
          LookupDvpKindFilter query,
          out BusinessResult br)
        {
            BusinessResult<List<LookupDvpKind>> brCast = GetEntities(query);
            // The caller gets the same result object, so its messages match the returned list.
            br = brCast;
            return brCast.Value;
        }

        public BusinessResult<List<LookupDvpKind>> GetEntities(
          LookupDvpKindFilter query)
        {
            BusinessResult<List<LookupDvpKind>> result;
            // A non-null but empty IdsToLoad still takes this branch: the loop adds nothing and
            // the result is an empty list, not the full list.
            if (query.IdsToLoad != null)
            {
                result = this.LoadWithIds(query.IdsToLoad);
            }
            else
            {
                result = this.LoadEntities();
            }

            if (result.Value != null)
            {
                // Runs only when a list came back, so a failed load passes through with its
                // messages and a null Value.
                result.Value = ConvertToPublicResult(query, cachedResult: result.Value);
            }


            return result;
        }

        private static List<LookupDvpKind> ConvertToPublicResult(
          LookupDvpKindFilter publicQuery,
          IEnumerable<LookupDvpKind> cachedResult)
        {
            IEnumerable<LookupDvpKind> source = cachedResult;
            // The ids filter is applied again here because the full-load branch does not use the
            // ids.
            if (publicQuery.IdsToLoad.IsNotNullOrEmpty())
            {
                source = source.Where(item =>
                  publicQuery.IdsToLoad.Contains(item.Id));
            }

            if (publicQuery.FilterValue != null)
            {
                // Name matching ignores case and diacritics; a null FilterValue applies no text
                // filter.
                StringWithoutDiacriticsSearch search =
                  new StringWithoutDiacriticsSearch();
                search.Search = publicQuery.FilterValue;
                search.IgnoreCase = true;
                source = source.Where(item =>
                  search.ContainsSearch(item.Name));
            }


            return source.ToList();
        }

        private static void Sort(List<LookupDvpKind> items)
        {
            // Orders by ascending Id, for example Ids 5 and 2 give Math.Sign(3) = 1, so 2 comes
            // first.
            items.Sort((a, b) =>
              Math.Sign(a.Id - b.Id));
        }

        private BusinessResult<List<LookupDvpKind>> LoadWithIds(
          HashSet<int> ids)
        {
            BusinessResult<List<LookupDvpKind>> businessResult =
              new BusinessResult<List<LookupDvpKind>>();
            if (this._itemsCache == null)
            {
                // On a failed load the cache stays null, so the loop below finds nothing and only
                // the merged messages remain.
                businessResult.Merge(LoadEntities());
            }

            businessResult.Value =
              new List<LookupDvpKind>();
            // The output follows the order in which the HashSet returns the ids, not sorted order,
            // and ids missing from the cache are skipped.
            foreach (int num in ids)
            {
                if (this._itemsCache != null && this._itemsCache.TryGetValue(num, out var value))
                {
                    businessResult.Value.Add(value);
                }
            }


            return businessResult;
        }

        private BusinessResult<List<LookupDvpKind>> LoadEntities()
        {
            if (this._itemsCache == null)
            {
                BusinessResult<List<LookupDvpKind>> businessResult =
                  LoadData();
                if (businessResult.Value != null)
                {
                    // ToDictionary throws if the service returns two items with the same Id.
                    this._itemsCache =
                      businessResult.Value.ToDictionary(item => item.Id);
                }
                return businessResult;
            }

            // A cache hit returns a new result that has no messages, even if the first load
            // produced warnings.
            return new BusinessResult<List<LookupDvpKind>> { Value = this._itemsCache.Values.ToList() };
        }

        private static BusinessResult<List<LookupDvpKind>> LoadData()
        {
            BusinessResult<List<LookupDvpKind>> businessResult =
              new BusinessResult<List<LookupDvpKind>>();
            BusinessResult<List<LookupDvpKind>> businessResult2 =
              ServiceProviderHelper<ILoadSupplyService>.Instance
                .LoadDvpKinds();
            businessResult.Merge(businessResult2);
            List<LookupDvpKind> value = businessResult2.Value;
            if (value != null)
            {
                // Sorting happens before caching, so the first full load returns items in Id
                // order.
                Sort(value);
            }

            businessResult.Value = value;


            return businessResult;
        }

        public bool ContainsKey(int key)
        {
            // Both this check and TryGetValue use the single-id lookup, so a missing key reads as
            // a null entity.
            return this.GetEntity(key) != null;
        }

        public bool TryGetValue(int key, out LookupDvpKind value)
        {
            value = this.GetEntity(key);
            return value != null;
        }

        public IEnumerator<KeyValuePair<int, LookupDvpKind>> GetEnumerator()
        {
            return this.Values
              .Select(item => new KeyValuePair<int, LookupDvpKind>(item.Id, item))
              .GetEnumerator();
        }

        System.Collections.IEnumerator
          System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
