/*
 * Keeps equipment rows in two indexes, one by support id and economic item id and one by Support
 * instance, and each Add puts the row in both. Get lookups return the stored list itself, or null
 * when nothing matches. Remove strips an action's rows from both indexes and drops any key left
 * empty. Content walks the id-pair index only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ActionSupportEquipments
    {
        private readonly Dictionary<Support, List<ActionSupportEquipment>> _idxSupport;
        private readonly Dictionary<ActionSupportEquipmentKey, List<ActionSupportEquipment>> _indexSupportEconomicItem;

        public IEnumerable<ActionSupportEquipment> Content => _indexSupportEconomicItem.Values.SelectMany(item => item);

        public ActionSupportEquipments()
        {
            _idxSupport = new Dictionary<Support, List<ActionSupportEquipment>>();
            _indexSupportEconomicItem = new Dictionary<ActionSupportEquipmentKey, List<ActionSupportEquipment>>();
        }
        public void Add(ActionSupportEquipment toAdd)
        {
            // Reads Support.Id and EconomicItem.Id, so a row with either left null throws here
            // before any index changes.
            var key = new ActionSupportEquipmentKey(toAdd.Support.Id, toAdd.EconomicItem.Id);

            if (!_indexSupportEconomicItem.ContainsKey(key))
            {
                _indexSupportEconomicItem[key] = new List<ActionSupportEquipment>();
            }

            _indexSupportEconomicItem[key].Add(toAdd);

            // This index is keyed by the Support object, so its lookups follow Support's own
            // equality rather than the id.
            if (!_idxSupport.ContainsKey(toAdd.Support))
            {
                _idxSupport[toAdd.Support] = new List<ActionSupportEquipment>();
            }

            _idxSupport[toAdd.Support].Add(toAdd);
        }

        /// <summary>
        /// Drops every row of the given action from the plot and cost item index and from the
        /// plot index.
        /// </summary>
        public void Remove(Guid actionId)
        {
            Remove(_indexSupportEconomicItem, actionId);
            Remove(_idxSupport, actionId);
        }

        private static void Remove<TKey>(Dictionary<TKey, List<ActionSupportEquipment>> index, Guid actionId)
        {
            // Only list contents change inside this loop and the dictionary's keys do not, so
            // enumerating Keys stays valid.
            foreach (var item in index.Keys)
            {
                index[item].RemoveAll(item => item.ActionId == actionId);
            }

            // Empty keys are collected into a list first because removing entries while
            // enumerating the dictionary would throw.
            var toRemove = index.Where(item => item.Value.Count == 0).Select(item => item.Key).ToList();
            foreach (var item in toRemove)
            {
                index.Remove(item);
            }
        }

        /// <summary>
        /// Takes the economic item id first, while the key is built with the support id first.
        /// </summary>
        public List<ActionSupportEquipment> Get(Guid economicItemId, Guid supportId)
        {
            var key = new ActionSupportEquipmentKey(supportId, economicItemId);
            _indexSupportEconomicItem.TryGetValue(key, out var result);
            return result;
        }

        public List<ActionSupportEquipment> Get(Support support)
        {
            _idxSupport.TryGetValue(support, out var result);
            return result;
        }

        /// <summary>
        /// Two keys are equal when both Guids match; the hash comes from a Tuple of the same pair.
        /// </summary>
        private struct ActionSupportEquipmentKey(Guid supportId, Guid economicItemId)
        {
            private readonly Guid _supportId = supportId;
            private readonly Guid _economicItemId = economicItemId;

            public override int GetHashCode()
            {
                return Tuple.Create(_supportId, _economicItemId).GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is ActionSupportEquipmentKey key && _supportId.Equals(key._supportId) && _economicItemId.Equals(key._economicItemId);
            }
        }
    }
}
