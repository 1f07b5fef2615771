/*
 * Caches a characteristic's value-list items at application scope in two caches. One maps a
 * characteristic id to its item list, and the other maps an item id to the single item.
 * LoadByCharacteristicId and GetEntity check the cache first and otherwise ask the input
 * characteristic service through LoadInternal. Successful results go through AddToCache, which
 * fills both caches. Failed results are never cached, so the next call asks the service again.
 * Clear empties both caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Characteristic
{
    /// <summary>
    /// Provider pour la gestion des items à liste de valeurs
    /// </summary>
    public class LookupCharacteristicValueItemsDataProvider: BusinessDataProviderBase
    {
        /// <summary>
        /// Description du data provider
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupCharacteristicValueItemsDataProvider> Description = new BusinessDataProviderDescription<LookupCharacteristicValueItemsDataProvider>(ObjectScope.Application);

        // Cache pour stocker les items sur une liste de valeur pour chaque caractéristique
        private static CacheDescription<Guid, List<LookupItemListVariable>> _cacheDescription = new CacheDescription<Guid, List<LookupItemListVariable>>(ObjectScope.Application);
        // Cache pour stocker les valeurs de l'item à liste de valeur
        private static CacheDescription<Guid, LookupItemListVariable> _cacheDescriptionItems = new CacheDescription<Guid, LookupItemListVariable>(ObjectScope.Application);
        /// <summary>
        /// Each access resolves the shared cache instance from its static description.
        /// </summary>
        private Cache<Guid, List<LookupItemListVariable>> Cache => InstanceFor(_cacheDescription);
        private Cache<Guid, LookupItemListVariable> CacheItems => InstanceFor(_cacheDescriptionItems);

        /// <summary>
        /// video le cache
        /// </summary>
        public void Clear()
        {
            Cache.Clear();
            CacheItems.Clear();
        }

        /// <summary>
        /// Charge l'item de liste de valeurs d'une caractéristique
        /// </summary>
        /// <param name="id">Caractéristique sélectionnée</param>
        /// <returns></returns>
        public BusinessResult<List<LookupItemListVariable>> LoadByCharacteristicId(Guid id)
        {
            BusinessResult<List<LookupItemListVariable>> result;
            // A hit returns the stored list without calling the service.
            if(!Cache.TryGetByTechnicalKey(id, out var items))
            {
                result = LoadInternal(
                    new LookupCharacteristicValueFilter
                    {
                        CharacteristicId = id,
                    });
                if(result.IsSuccess)
                {
                    // Only successful loads are stored, so a failure leaves no entry and the next
                    // call retries.
                    AddToCache(id, result.Value);
                }
            }
            else
            {
                // A hit builds a new result that carries only the cached list as its value.
                result = new BusinessResult<List<LookupItemListVariable>> { Value = items };
            }
            return result;
        }

        /// <summary>
        /// Recupérer l'item de liste de valeurs d'une valeur de caractéristique
        /// </summary>
        /// <param name="id">Id de la valeur de la caractéristique</param>
        /// <returns></returns>
        private BusinessResult<LookupItemListVariable> LoadByItemKey(Guid id)
        {
            var result = new BusinessResult<LookupItemListVariable>();
            if(!CacheItems.TryGetByTechnicalKey(id, out var item))
            {
                // Requests just this one item by id, at the full loading level, instead of a whole
                // characteristic's list.
                var itemFilter = new LookupCharacteristicValueFilter
                {
                    IdsToLoad = new List<Guid> { id },
                    LoadingLevel = LoadingLevel.Full,
                };
                var res = LoadInternal(itemFilter);
                if(res.IsSuccess)
                {
                    AddToCache(id, res.Value);
                    // The service result is merged in, and the first returned item becomes the
                    // entity for this key.
                    result.Merge(res);
                    result.Value = res.Value.First();
                }
            }
            else
            {
                result.Value = item;
            }
            return result;
        }

        internal BusinessResult<LookupItemListVariable> GetEntity(Guid key)
        {
            BusinessResult<LookupItemListVariable> result;
            // Checks the per-item cache, which loads by characteristic also fill, before
            // delegating to LoadByItemKey.
            if(!CacheItems.TryGetByTechnicalKey(key, out var item))
            {
                result = LoadByItemKey(key);
            }
            else
            {
                result = new BusinessResult<LookupItemListVariable> { Value = item };
            }
            return result;
        }

        private static BusinessResult<List<LookupItemListVariable>> LoadInternal(
            LookupCharacteristicValueFilter filter)
        {
            // The filter decides the query: by CharacteristicId for a whole list, or by IdsToLoad
            // for single items.
            return ServiceProviderHelper<IInputCharacteristicService>.Instance.LoadItemListVariables(filter);
        }

        private void AddToCache(Guid id, List<LookupItemListVariable> items)
        {
            // Example: loading characteristic A with items x and y stores A→[x,y], x→x and y→y. A
            // later GetEntity(x) is then served from CacheItems with no service call.
            Cache.Add(id, items);
            foreach(var value in items)
            {
                CacheItems.Add(value.Id, value);
            }
        }
    }
}
