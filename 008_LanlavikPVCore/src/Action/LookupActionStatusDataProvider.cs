using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Provides access to <see cref="LookupActionStatus"/>
    /// </summary>
    public class LookupActionStatusDataProvider : BusinessDataProviderBase
    {
        #region Public (override) Methods

        /// <summary>
        /// Clear the cache (local and service) data related to <see cref="LookupActionStatus"/>
        /// </summary>
        public void Clear()
        {
            // Dropping the cache makes the next read of any kind call the service again and
            // rebuild the dictionary.
            _itemsCache = null;
        }

        #endregion Public (override) Methods

        #region Public Methods

        /// <summary>
        /// Returns a <see cref="LookupActionStatus"/> for the specified identifier.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public LookupActionStatus GetEntity(int id)
        {
            // Returns null when the id is zero or no status has it, because GetEntityBr then
            // leaves Value unset.
            return GetEntityBr(id).Value;
        }

        /// <summary>
        /// Returns a <see cref="LookupActionStatus"/> for the specified identifier AND a <see cref="BusinessResult"/>.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <returns></returns>
        public BusinessResult<LookupActionStatus> GetEntityBr(int id)
        {
            // The lookup goes through the shared filter path, so it is served from the cache once
            // that is filled.
            LookupActionStatusFilter filter = new LookupActionStatusFilter();
            filter.IdsToLoad = new HashSet<int>(id.Yield());
            BusinessResult<List<LookupActionStatus>> result = GetEntities(filter);
            BusinessResult<LookupActionStatus> entityResult = new BusinessResult<LookupActionStatus>();
            // Violations from loading are carried over even when no entity is found.
            entityResult.Merge(result);
            // With no match the result keeps a null Value instead of failing.
            if (result.Value.IsNotNullOrEmpty())
            {
                entityResult.Value = result.Value[0];
            }
            return entityResult;
        }

        /// <summary>
        /// Get all <see cref="LookupActionStatus"/>. A <see cref="BusinessResult"/> is also returned.
        /// </summary>
        /// <param name="query">Filter query</param>
        /// <param name="br">A <see cref="BusinessResult"/>.</param>
        /// <returns></returns>
        public IEnumerable<LookupActionStatus> GetEntities(LookupActionStatusFilter query, out BusinessResult br)
        {
            var result = GetEntities(query);
            // The same result object is handed out, so br carries the violations of the returned
            // list.
            br = result;
            return result.Value;
        }

        /// <summary>
        /// Get all <see cref="LookupActionStatus"/>.
        /// </summary>
        /// <param name="query">Filter query</param>
        /// <returns></returns>
        public BusinessResult<List<LookupActionStatus>> GetEntities(LookupActionStatusFilter query)
        {
            BusinessResult<List<LookupActionStatus>> result;

            // A non-null but empty IdsToLoad set gives an empty list, not every status. Only a
            // null set loads all of them.
            if (query.IdsToLoad != null)
            {
                result = LoadWithIds(query.IdsToLoad);
            }
            else
            {
                result = LoadEntities();
            }
            // Filtering runs only when loading produced a list, so a failed load passes its
            // violations through with a null Value.
            if (result.Value != null)
            {
                result.Value = ConvertToPublicResult(query, result.Value);
            }
            return result;
        }

        #endregion Public Methods

        #region Private methods

        /// <summary>
        /// Convert the internal cached result to the public result
        /// </summary>
        /// <param name="publicQuery">The public query</param>
        /// <param name="cachedResult">The cached result</param>
        /// <returns>A filtered list of action statuses</returns>
        private static List<LookupActionStatus> ConvertToPublicResult(LookupActionStatusFilter publicQuery, IEnumerable<LookupActionStatus> cachedResult)
        {
            IEnumerable<LookupActionStatus> result = cachedResult;
            // An empty id set does not filter here. The id restriction itself is applied earlier
            // in LoadWithIds.
            if (publicQuery.IdsToLoad.IsNotNullOrEmpty())
            {
                result = result.Where(item => publicQuery.IdsToLoad.Contains(item.Id));
            }
            if (publicQuery.FilterValue != null)
            {
                // Matching ignores case and diacritics, so a search for "recolte" also matches
                // "Récolte".
                var search = new StringWithoutDiacriticsSearch();
                search.Search = publicQuery.FilterValue;
                search.IgnoreCase = true;
                result = result.Where(item => search.ContainsSearch(item.Name));
            }
            // When HideAdvised is set, only the status with Id 4 is removed. All other statuses
            // still pass.
            if (publicQuery.HideAdvised)
            {
                result = result.Where(item => item.Id != 4);
            }

            // The result is materialised so the returned list does not depend on the search object
            // or the cache.
            return result.ToList();
        }

        #endregion Private methods

        #region Private Methods

        /// <summary>
        /// Sorts the collection
        /// </summary>
        /// <param name="items">Items to sort</param>
        private static void Sort(List<LookupActionStatus> items)
        {
            // Orders the list by ascending Id, so the pick list shows statuses in identifier
            // order.
            items.Sort((a, b) => Math.Sign(a.Id - b.Id));
        }

        /// <summary>
        /// Get data for the specified list of ids
        /// </summary>
        /// <param name="ids">List of identifiers.</param>
        /// <returns></returns>
        private BusinessResult<List<LookupActionStatus>> LoadWithIds(HashSet<int> ids)
        {
            BusinessResult<List<LookupActionStatus>> entities = new BusinessResult<List<LookupActionStatus>>();
            // A first call with ids fills the cache and keeps the load violations in the result.
            if (_itemsCache == null)
            {
                entities.Merge(LoadEntities());
                if (_itemsCache == null)
                {
                    return entities;
                }
            }
            // The list follows the order of the id set, not the sorted cache order.
            entities.Value = new List<LookupActionStatus>();
            // Id zero is never looked up, and ids missing from the cache are skipped without a
            // violation.
            foreach (var id in ids.Where(id => id != default(int)))
            {
                LookupActionStatus entity;
                if (_itemsCache.TryGetValue(id, out entity))
                {
                    entities.Value.Add(entity);
                }
            }
            return entities;
        }

        /// <summary>
        /// Returns all the entities
        /// </summary>
        /// <returns>The <see cref="BusinessResult"/> and list of entities</returns>
        private BusinessResult<List<LookupActionStatus>> LoadEntities()
        {
            // Only the first call reaches the service. Later calls build a new list from the cache
            // and report no violations.
            if (_itemsCache == null)
            {
                var data = LoadData();
                // The service must return unique ids, because ToDictionary throws on a duplicate
                // key.
                if (data.Value != null)
                {
                    _itemsCache = data.Value.ToDictionary(item => item.Id);
                }
                return data;
            }
            else
            {
                return new BusinessResult<List<LookupActionStatus>>()
                {
                    Value = _itemsCache.Values.ToList(),
                };
            }
        }

        /// <summary>
        /// Loads all items
        /// </summary>
        /// <returns>The collection of item</returns>
        private static BusinessResult<List<LookupActionStatus>> LoadData()
        {
            var result = new BusinessResult<List<LookupActionStatus>>();
            BusinessResult br;
            // The service result is merged first, so its violations are kept even when no items
            // come back.
            var items = ServiceProviderHelper<ILoadActionService>.Instance.LoadActionStatuses(out br);
            result.Merge(br);
            if (items != null)
            {
                result.Value = items.ToList();
                // Sorting happens once here, before the items are cached.
                Sort(result.Value);
            }
            return result;
        }

        #endregion

        #region Data

        /// <summary>
        /// Description of <see cref="LookupActionStatusDataProvider"/> for application instances
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupActionStatusDataProvider> ContextDescription
            = new BusinessDataProviderDescription<LookupActionStatusDataProvider>(ObjectScope.Context);

        /// <summary>
        /// Keyed by Id. It is null until the first load, and Clear sets it back to null.
        /// </summary>
        private Dictionary<int, LookupActionStatus> _itemsCache;

        #endregion Data
    }
}
