using System;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>A line of a supply entry.</summary>
    public class ItemSupplyEntry
    {
        public Guid Id { get; set; }

        public Guid SupplyId { get; set; }

        public Guid UnitId { get; set; }

        public Guid SupplyEntryId { get; set; }

        public decimal Quantity { get; set; }

        public decimal? Price { get; set; }

        public decimal? DiscountAmount { get; set; }

        public int SupplyOrder { get; set; }

        public bool PurchaseUnit { get; set; }

        public decimal? StockBeforeEntry { get; set; }

        public List<Guid> SupplyBatchNumberIds { get; set; }

        public bool IsUpdatedStock { get; set; }

        /// <summary>True when the other line is the same on the blocks asked for (the common block: the supply, unit, quantity,
        /// price, discount, purchase unit, order and batch numbers).</summary>
        public bool IsEqual(ItemSupplyEntry other, ItemSupplyEntryInfoLevel infoLevel)
        {
            if (other == null)
                return false;
            if ((infoLevel & ItemSupplyEntryInfoLevel.Common) == ItemSupplyEntryInfoLevel.Common)
            {
                return SupplyId == other.SupplyId && UnitId == other.UnitId && Quantity == other.Quantity && Price == other.Price
                    && DiscountAmount == other.DiscountAmount && PurchaseUnit == other.PurchaseUnit && SupplyOrder == other.SupplyOrder
                    && (SupplyBatchNumberIds ?? new List<Guid>()).OrderBy(id => id).SequenceEqual((other.SupplyBatchNumberIds ?? new List<Guid>()).OrderBy(id => id));
            }
            return true;
        }
    }
}
