/*
 * Groups spreadable areas by SPEKind in a dictionary of lists.
 */
using Lanlavik.PV.Common.Parcels.Plot;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class SpreadableAreas
    {
        private Dictionary<SPEKind, List<SpreadableArea>> _items;

        public SpreadableAreas()
        {
            _items = new Dictionary<SPEKind, List<SpreadableArea>>();
        }

        public void Clear()
        {
            _items.Clear();
        }
        /// <summary>
        /// Looks up the list for the item's kind and creates and registers it on first use. Items
        /// of one kind keep their insertion order.
        /// </summary>
        public void Add(SpreadableArea item)
        {
            List<SpreadableArea> list;
            if (!_items.TryGetValue(item.SpeKind, out list))
            {
                list = new List<SpreadableArea>();
                _items.Add(item.SpeKind, list);
            }
            list.Add(item);
        }
        public void AddRange(IEnumerable<SpreadableArea> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public IEnumerable<SPEKind> SPEKinds
        {
            get { return _items.Keys; }
        }

        /// <summary>
        /// Indexes the dictionary directly, so a kind never added throws KeyNotFoundException.
        /// Callers should check Contains first.
        /// </summary>
        public IEnumerable<SpreadableArea> Values(SPEKind kind)
        {
            return _items[kind];
        }

        /// <summary>
        /// Flattens every kind's list into one sequence, following the dictionary's key order.
        /// </summary>
        public IEnumerable<SpreadableArea> Values()
        {
            return _items.Values.SelectMany(item => (item));
        }

        public bool Contains(SPEKind speKind)
        {
            return _items.ContainsKey(speKind);
        }
    }
}
