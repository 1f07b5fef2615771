using System;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>A stock movement of a harvest its stock price is computed from.</summary>
    public class ItemStockPriceHarvest
    {
        public Guid ItemId { get; set; }

        public ItemKind ItemKind { get; set; }

        public DateTime? DateItem { get; set; }

        public decimal Quantity { get; set; }

        public decimal? Price { get; set; }

        public string Code { get; set; }

        public decimal Stock { get; set; }

        public decimal? WorkedSurface { get; set; }
    }
}
