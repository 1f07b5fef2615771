using System;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>A stock movement of a supply (a purchase line, an action, an inventory...) its stock price is computed from.</summary>
    public class ItemStockPriceSupply
    {
        public Guid ItemId { get; set; }

        public ItemKind ItemKind { get; set; }

        public DateTime? DateItem { get; set; }

        public decimal Quantity { get; set; }

        public decimal? Price { get; set; }

        public decimal? WorkedSurface { get; set; }
    }
}
