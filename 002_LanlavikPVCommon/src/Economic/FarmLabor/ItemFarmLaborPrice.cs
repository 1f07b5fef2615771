using System;

namespace Lanlavik.PV.Common.Economic.FarmLabor
{
    /// <summary>A price of a farm labor over a period.</summary>
    public class ItemFarmLaborPrice
    {
        public Guid Id { get; set; }

        public decimal? Price { get; set; }

        public DateTime? StartingDate { get; set; }

        public DateTime? EndingDate { get; set; }

        /// <summary>True when the other price stores the same values (price and period).</summary>
        public bool IsEqual(ItemFarmLaborPrice other, Lanlavik.Data.ComparisonType comparisonType)
        {
            return other != null && Price == other.Price && StartingDate == other.StartingDate && EndingDate == other.EndingDate;
        }
    }
}
