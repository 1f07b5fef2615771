using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>
    /// The items a lookup's data provider keeps for a query: every item starts visible; each Hide or Show, in the order
    /// they are made, hides or shows again the items it matches (a later call overrides an earlier one); GetVisible gives
    /// the items left visible, in their first order.
    /// </summary>
    public class ItemsVisibility<T>
    {
        private readonly List<T> _items;
        private readonly bool[] _visible;

        public ItemsVisibility(IEnumerable<T> items)
        {
            _items = items == null ? new List<T>() : items.ToList();
            _visible = Enumerable.Repeat(true, _items.Count).ToArray();
        }

        public void Hide(Func<T, bool> predicate)
        {
            Set(predicate, false);
        }

        public void Show(Func<T, bool> predicate)
        {
            Set(predicate, true);
        }

        public List<T> GetVisible()
        {
            return _items.Where((item, index) => _visible[index]).ToList();
        }

        private void Set(Func<T, bool> predicate, bool visible)
        {
            for (int index = 0; index < _items.Count; index++)
            {
                if (predicate(_items[index]))
                {
                    _visible[index] = visible;
                }
            }
        }
    }
}
