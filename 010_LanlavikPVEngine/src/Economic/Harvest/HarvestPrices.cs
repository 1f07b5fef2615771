/*
 * Collects computed harvest prices, one per harvest id.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Harvest
{
    public class HarvestPrices
    {
        private readonly Dictionary<Guid, Utility.HarvestPrice> _idxHarvestId;

        public HarvestPrices()
        {
            _idxHarvestId = new System.Collections.Generic.Dictionary<Guid, Utility.HarvestPrice>();
        }

        public IEnumerable<Utility.HarvestPrice> Content
        {
            get
            {
                return _idxHarvestId.Values;
            }
        }

        public void Add(Utility.HarvestPrice price)
        {
            // A second price for the same harvest id replaces the first instead of throwing.
            _idxHarvestId[price.Harvest.Id] = price;
        }

        /// <summary>
        /// Returns null when no price was added for this harvest id.
        /// </summary>
        public Utility.HarvestPrice Get(Guid harvestId)
        {
            Utility.HarvestPrice res;
            _idxHarvestId.TryGetValue(harvestId, out res);
            return res;
        }
    }
}
