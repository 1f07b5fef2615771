using System;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>An entry of supplies (purchase) of a farm: its description and lines.</summary>
    public class SupplyEntry
    {
        public Guid Id { get; set; }

        public SupplyEntryDescription SupplyEntryDescription { get; set; }

        public ItemSupplyEntryCollection ItemSupplyEntries { get; set; }
    }
}
