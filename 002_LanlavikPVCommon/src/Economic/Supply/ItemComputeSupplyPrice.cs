using System;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>A movement a supply price is computed from: its kind, date, harvest year, quantity and price.</summary>
    public class ItemComputeSupplyPrice
    {
        public Guid ItemId { get; set; }

        public Guid SupplyId { get; set; }

        public DateTime? ItemDate { get; set; }

        public decimal? Quantity { get; set; }

        public Guid HarvestYearId { get; set; }

        public ItemKind ItemKind { get; set; }

        public decimal? Price { get; set; }

        public int? YearId { get; set; }
    }
}
