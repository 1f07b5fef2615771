using System;

namespace Lanlavik.PV.Engine.Economic.Margin
{
    /// <summary>
    /// The price of a harvest for a farm and a harvest year as the margin values the harvested quantities: the price
    /// recorded (PV.HarvestPrice) and the weighted average of the invoiced movements.
    /// </summary>
    public class HarvestPrice
    {
        public Guid HarvestId { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        /// <summary>The price recorded for the farm and year; zero when none is.</summary>
        public decimal Price { get; set; }

        /// <summary>The average price of the year's invoiced movements weighted by their quantities; zero when not computed.</summary>
        public decimal WeightedAveragePrice { get; set; }
    }
}
