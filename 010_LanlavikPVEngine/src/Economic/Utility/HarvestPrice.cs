/*
 * Pairs a harvest with a farm and a harvest year, with an average price that may be null.
 */
namespace Lanlavik.PV.Engine.Economic.Utility
{
    using System;

    public class HarvestPrice
    {
        public Decimal? AveragePrice { get; set; }

        public Harvest Harvest { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; internal set; }
    }
}
