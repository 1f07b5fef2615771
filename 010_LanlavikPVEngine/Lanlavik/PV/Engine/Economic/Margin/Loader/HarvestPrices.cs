using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    /// <summary>Harvest prices of the margin, by farm, harvest year and harvest.</summary>
    public class HarvestPrices
    {
        private readonly Dictionary<(Guid FarmId, Guid HarvestYearId, Guid HarvestId), HarvestPrice> _items = new Dictionary<(Guid, Guid, Guid), HarvestPrice>();

        /// <summary>Replaces an earlier price of the same farm, year and harvest.</summary>
        public void Add(HarvestPrice price)
        {
            _items[(price.FarmId, price.HarvestYearId, price.HarvestId)] = price;
        }

        /// <summary>The price, or null when the harvest has none for the farm and year.</summary>
        public HarvestPrice Get(Guid farmId, Guid harvestYearId, Guid harvestId)
        {
            _items.TryGetValue((farmId, harvestYearId, harvestId), out var price);
            return price;
        }

        public IEnumerable<HarvestPrice> Content => _items.Values;
    }
}
