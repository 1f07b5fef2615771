// Stand-in for the maker's framework class Lanlavik.IC.Core.SelectionRef: the geometries selected on a map, each once, in
// the order they were selected.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Core
{
    public class SelectionRef : IEnumerable<GeometryRef>
    {
        private readonly List<GeometryRef> _items = new List<GeometryRef>();

        public int Count => _items.Count;

        /// <summary>Whether the selected geometries are drawn over the others.</summary>
        public bool AlwaysOnTop { get; set; }

        public bool Contains(Guid id) => _items.Any(item => item.Id == id);

        /// <summary>
        /// Selects <paramref name="select"/> and unselects <paramref name="unselect"/> (null geometries are passed over);
        /// gives the ids whose state changed, selected then unselected.
        /// </summary>
        public (List<Guid> Selected, List<Guid> Unselected) Update(IEnumerable<GeometryRef> select, IEnumerable<GeometryRef> unselect)
        {
            var unselected = new List<Guid>();
            foreach (GeometryRef item in unselect.Where(item => item != null))
            {
                if (_items.RemoveAll(selected => selected.Id == item.Id) > 0)
                    unselected.Add(item.Id);
            }
            var selected = new List<Guid>();
            foreach (GeometryRef item in select.Where(item => item != null))
            {
                if (!Contains(item.Id))
                {
                    _items.Add(item);
                    selected.Add(item.Id);
                }
            }
            return (selected, unselected);
        }

        public IEnumerator<GeometryRef> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
