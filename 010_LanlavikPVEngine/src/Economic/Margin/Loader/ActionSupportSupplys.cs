/*
 * Keeps action supply records in memory under two indexes, so callers can look them up by support
 * and economic item together or by support alone. Add files each record into both indexes. Remove
 * drops one action's records from the combined index and prunes the keys it leaves empty. Content
 * flattens the combined index. Lookups return the stored list itself, or null when nothing was
 * added under that key.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ActionSupportSupplys
    {
        /// <summary>
        /// Groups records by the pair of support id and economic item id; Content and Remove work
        /// only through this index.
        /// </summary>
        private readonly Dictionary<ActionSupportSupplyKey, List<ActionSupportSupply>> _indexSupportEconomicItemId;
        private readonly Dictionary<Support, List<ActionSupportSupply>> _idxSupport;

        public ActionSupportSupplys()
        {
            this._indexSupportEconomicItemId = new Dictionary<ActionSupportSupplyKey, List<ActionSupportSupply>>();
            this._idxSupport = new Dictionary<Support, List<ActionSupportSupply>>();
        }

        /// <summary>
        /// Both toAdd.Support and toAdd.EconomicItem are dereferenced, so either being null throws
        /// before anything is stored; adding the same instance twice lists it twice in each index.
        /// </summary>
        public void Add(ActionSupportSupply toAdd)
        {
            ActionSupportSupplyKey key = new ActionSupportSupplyKey(toAdd.Support.Id, toAdd.EconomicItem.Id);

            if (!_indexSupportEconomicItemId.ContainsKey(key))
            {
                this._indexSupportEconomicItemId[key] = new List<ActionSupportSupply>();
            }

            _indexSupportEconomicItemId[key].Add(toAdd);

            if (!this._idxSupport.ContainsKey(toAdd.Support))
            {
                this._idxSupport[toAdd.Support] = new List<ActionSupportSupply>();
            }
            this._idxSupport[toAdd.Support].Add(toAdd);
        }

        public void Remove(Guid actionId)
        {
            foreach (var indexKey in this._indexSupportEconomicItemId.Keys)
            {
                this._indexSupportEconomicItemId[indexKey].RemoveAll(item => item.ActionId == actionId);
            }

            // Empty keys are collected with ToList first, because removing entries from the
            // dictionary while enumerating it would throw.
            foreach (var key in this._indexSupportEconomicItemId.Where(item => item.Value.Count == 0).Select(item => item.Key).ToList())
            {
                this._indexSupportEconomicItemId.Remove(key);
            }
        }

        /// <summary>
        /// Arguments come economic item first, but the key is built support first to match Add; an
        /// unknown pair leaves result null, and null is returned.
        /// </summary>
        public List<ActionSupportSupply> Get(Guid economicItemId, Guid supportId)
        {
            var key = new ActionSupportSupplyKey(supportId, economicItemId);
            List<ActionSupportSupply> result;
            this._indexSupportEconomicItemId.TryGetValue(key, out result);
            return result;
        }

        public List<ActionSupportSupply> Get(Support support)
        {
            List<ActionSupportSupply> result;
            this._idxSupport.TryGetValue(support, out result);
            return result;
        }

        public IEnumerable<ActionSupportSupply> Content => this._indexSupportEconomicItemId.Values.SelectMany(item => item);

        /// <summary>
        /// Equals compares both ids and the hash comes from a tuple of them, so keys built from the
        /// same ids find the same dictionary entry.
        /// </summary>
        private struct ActionSupportSupplyKey
        {
            private readonly Guid _supportId;
            private readonly Guid _economicItemId;

            public ActionSupportSupplyKey(Guid supportId, Guid economicItemId)
            {
                this._supportId = supportId;
                this._economicItemId = economicItemId;
            }

            public override int GetHashCode()
            {
                return Tuple.Create(this._supportId, _economicItemId).GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is ActionSupportSupplyKey &&
                    this._supportId.Equals(((ActionSupportSupplyKey)obj)._supportId) &&
                    this._economicItemId.Equals(((ActionSupportSupplyKey)obj)._economicItemId);
            }
        }
    }

    internal class ActionSupportSupply
    {
        public EconomicItem EconomicItem { get; set; }
        public Guid SupplyId { get; set; }
        public decimal Quantity { get; set; }
        public Support Support { get; set; }
        public Guid ActionId { get; set; }
    }
}
