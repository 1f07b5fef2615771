using System;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>A line of a supply entry.</summary>
    public class ItemSupplyEntry
    {
        public Guid Id { get; set; }

        public Guid SupplyId { get; set; }

        public Guid UnitId { get; set; }
    }
}
