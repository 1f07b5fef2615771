/*
 * Loads sheet business kinds from the load map service once and keeps them in a dictionary keyed
 * by id. Every query is answered by filtering and sorting that in-memory copy. A notifier event
 * for sheet business kinds clears the cache, so the next query reloads from the service. GetEntity
 * and the out-parameter overload both end in the filtering GetEntities, which is the only place
 * that fills the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core.Map;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
    /// <summary>
    /// Charge et garde en cache les natures de planche que l'utilisateur peut voir (le service les filtre sur ses droits),
    /// vidé à chaque modification d'une nature.
    /// </summary>
    public class LookupSheetBusinessKindDataProvider : BusinessDataProviderBase
    {
        /// <summary>Une seule instance pour l'application : tous les lookups partagent le cache.</summary>
        public static readonly ObjectDescription<LookupSheetBusinessKindDataProvider> Description = new ObjectDescription<LookupSheetBusinessKindDataProvider>(ObjectScope.Singleton);

        /// <summary>
        /// Null means not loaded. Clear sets it back to null, and it stays null after a failed
        /// load.
        /// </summary>
        private Dictionary<Guid, LookupSheetBusinessKind> _itemsCache;

        public LookupSheetBusinessKindDataProvider()
        {
            // Subscribed in the constructor, so every change notice on sheet business kinds
            // empties the cache shared by all lookups.
            InstanceFor<UINotifier<SheetBusinessKindNotifierEventArgs>>(MapDataChangedNotifierDescriptions.SheetBusinessKindNotifierDescription).Notified += SheetBusinessKindNotifier_Notified;
        }

        private void SheetBusinessKindNotifier_Notified(object sender, SheetBusinessKindNotifierEventArgs e)
        {
            Clear();
        }

        /// <summary>Vide le cache : la prochaine demande recharge les natures.</summary>
        public void Clear()
        {
            _itemsCache = null;
        }

        /// <summary>La nature de cet identifiant (null si inconnue).</summary>
        public LookupSheetBusinessKind GetEntity(Guid id)
        {
            // Asks for a one-id filter. With no match the list is empty and FirstOrDefault gives
            // null.
            BusinessResult<List<LookupSheetBusinessKind>> result = GetEntities(new LookupSheetBusinessKindFilter { IdsToLoad = new HashSet<Guid> { id } });
            return result.Value == null ? null : result.Value.FirstOrDefault();
        }

        public IEnumerable<LookupSheetBusinessKind> GetEntities(LookupSheetBusinessKindFilter query, out BusinessResult br)
        {
            BusinessResult<List<LookupSheetBusinessKind>> result = GetEntities(query);
            // br is the very result object, so its violations and the returned list come from the
            // same call.
            br = result;
            return result.Value;
        }

        /// <summary>Les natures répondant au filtre, triées par nom.</summary>
        public BusinessResult<List<LookupSheetBusinessKind>> GetEntities(LookupSheetBusinessKindFilter query)
        {
            BusinessResult<List<LookupSheetBusinessKind>> result = new BusinessResult<List<LookupSheetBusinessKind>>();
            if (_itemsCache == null)
            {
                LookupSheetBusinessKindCollection loaded = ServiceProviderHelper<ILoadMapService>.Instance.LoadSheetBusinessKinds(out BusinessResult loadResult);
                result.Merge(loadResult);
                // On violations the cache is left null and an empty list is returned, so the next
                // call tries the service again.
                if (loadResult != null && loadResult.HasViolations())
                {
                    result.Value = new List<LookupSheetBusinessKind>();
                    return result;
                }
                _itemsCache = new Dictionary<Guid, LookupSheetBusinessKind>();
                // A null collection from the service still gives an empty, non-null cache, which
                // is then kept until Clear. A repeated id keeps the last item.
                foreach (LookupSheetBusinessKind item in loaded ?? new LookupSheetBusinessKindCollection())
                {
                    _itemsCache[item.Id] = item;
                }
            }

            IEnumerable<LookupSheetBusinessKind> items = _itemsCache.Values;
            // The filters below add up, so an item must pass each one that is set. Example:
            // IdsToLoad {a, b} with FilterValue "sud" keeps only a or b whose name contains "sud"
            // in any case.
            if (query.IdsToLoad != null)
            {
                items = items.Where(item => query.IdsToLoad.Contains(item.Id));
            }
            if (query.SheetBusinessKindKind.HasValue)
            {
                items = items.Where(item => item.SheetBusinessKindKind == query.SheetBusinessKindKind.Value);
            }
            // When IsMultiple is false, no filtering on it is done and both kinds of item are
            // kept.
            if (query.IsMultiple)
            {
                items = items.Where(item => item.IsMultiple != 0);
            }
            if (!string.IsNullOrEmpty(query.FilterValue))
            {
                // Items with a null name are dropped whenever a filter text is given.
                items = items.Where(item => item.Name != null && item.Name.IndexOf(query.FilterValue, StringComparison.CurrentCultureIgnoreCase) >= 0);
            }
            // Sorted by name under the current culture and copied into a new list, so callers
            // never get the cache's own collection.
            result.Value = items.OrderBy(item => item.Name, StringComparer.CurrentCulture).ToList();
            return result;
        }
    }
}
