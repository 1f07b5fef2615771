// Stand-in for the maker's framework Lanlavik.IC.Common.Collections.IntervalTree<TKey, TValue>.
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Common.Collections
{
    /// <summary>Items over half-open intervals, found by overlap with a given interval.
    /// Kept sorted by start; a search stops at the first item starting at or after the searched end.</summary>
    public class IntervalTree<TKey, TValue>
    {
        readonly Comparer<TKey> _comparer = Comparer<TKey>.Default;
        List<IntervalTreeItem<TKey, TValue>> _items = new List<IntervalTreeItem<TKey, TValue>>();

        /// <summary>Replaces every item by <paramref name="items"/>.</summary>
        public void Reset(IEnumerable<IntervalTreeItem<TKey, TValue>> items)
        {
            _items = items.OrderBy(item => item.Interval.Start, _comparer).ToList();
        }

        /// <summary>The items whose interval overlaps <paramref name="interval"/>.</summary>
        public IEnumerable<IntervalTreeItem<TKey, TValue>> Find(Interval<TKey> interval)
        {
            foreach (IntervalTreeItem<TKey, TValue> item in _items)
            {
                if (_comparer.Compare(item.Interval.Start, interval.End) >= 0)
                {
                    yield break;
                }
                if (item.Interval.Overlaps(interval))
                {
                    yield return item;
                }
            }
        }
    }
}
