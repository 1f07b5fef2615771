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

        public IEnumerator<SheetRef> GetEnumerator() => _sheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
