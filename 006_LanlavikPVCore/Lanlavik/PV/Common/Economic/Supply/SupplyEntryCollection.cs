/*
 * A List of SupplyEntry, built empty or by copying the entries of another sequence in their order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Supply
{
    public class SupplyEntryCollection : List<SupplyEntry>
    {
        public SupplyEntryCollection()
        {
        }

        public SupplyEntryCollection(IEnumerable<SupplyEntry> supplyEntries)
        : base(supplyEntries)
        {
        }
    }
}
