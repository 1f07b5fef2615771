/*
 * Holds ItemSupplyEntry lines as a plain List, built empty or from an existing sequence. The list
 * holds the same entry objects, not copies.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>The lines of a supply entry.</summary>
    public class ItemSupplyEntryCollection : List<ItemSupplyEntry>
    {
        public ItemSupplyEntryCollection()
        {
        }

        public ItemSupplyEntryCollection(IEnumerable<ItemSupplyEntry> itemSupplyEntries) : base(itemSupplyEntries)
        {
        }
    }
}
