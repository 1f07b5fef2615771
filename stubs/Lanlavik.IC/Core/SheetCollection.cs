// Stand-in for the maker's framework class Lanlavik.IC.Core.SheetCollection: the sheets of a map, in drawing order, found
// by their ids.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanlavik.IC.Core
{
    public class SheetCollection : IEnumerable<SheetRef>
    {
        private readonly List<SheetRef> _sheets = new List<SheetRef>();

        public int Count => _sheets.Count;

        /// <summary>Adds an empty sheet of that id, or gives the one the map has already.</summary>
        public SheetRef Add(Guid id)
        {
            SheetRef sheet = Get(id);
            if (sheet == null)
            {
                sheet = new SheetRef(id);
                _sheets.Add(sheet);
            }
            return sheet;
        }

        /// <summary>The sheet of that id; null when the map has none.</summary>
        public SheetRef Get(Guid id) => _sheets.Find(sheet => sheet.Id == id);

        public bool Exists(Guid id) => Get(id) != null;

        /// <summary>Takes the sheet of that id out of the map; false when the map has none.</summary>
        public bool Delete(Guid id) => _sheets.RemoveAll(sheet => sheet.Id == id) > 0;

        /// <summary>Takes the sheet of that id out (as <see cref="Delete"/>); true when there was one.</summary>
        public bool Remove(Guid id) => Delete(id);

        /// <summary>Empties the map of its sheets.</summary>
        public void Clear() => _sheets.Clear();

        /// <summary>Moves the sheet of that id to that place in the drawing order (kept within the list).</summary>
        public void Move(Guid id, int index)
        {
            SheetRef sheet = Get(id);
            if (sheet == null)
                return;
            _sheets.Remove(sheet);
            _sheets.Insert(Math.Max(0, Math.Min(index, _sheets.Count)), sheet);
        }

        public IEnumerator<SheetRef> GetEnumerator() => _sheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
