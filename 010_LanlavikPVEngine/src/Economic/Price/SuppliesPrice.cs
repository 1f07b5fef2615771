/*
 * Holds at most one price per supply for a single harvest year, keyed by each Price's Supply.
 */
using System.Collections.Generic;
using Lanlavik.PV.Engine.Economic.Utility;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Price
{
    public class SuppliesPrice
    {
        private Dictionary<Supply, Price> _suppliesPrices;

        public SuppliesPrice(HarvestYear harvestYear)
        {
            _suppliesPrices = new Dictionary<Supply, Price>();
            HarvestYear = harvestYear;
        }

        public void Add(Price price)
        {
            // Throws ArgumentException if a price for the same supply was already added.
            _suppliesPrices.Add(price.Supply, price);
        }

        /// <summary>
        /// Returns null when no price was added for this supply.
        /// </summary>
        public Price Get(Supply supply)
        {
            Price res;
            _suppliesPrices.TryGetValue(supply, out res);
            return res;
        }

        public IEnumerable<Price> Prices
        {
            get
            {
                return _suppliesPrices.Values;
            }
        }

        public HashSet<Supply> SuppliesNotUpdated
        {
            get
            {
                // Builds a new set on each read from the prices whose IsUpdated is false, so
                // changing the set does not affect the stored prices.
                return new HashSet<Supply>(Prices.Where(item => !item.IsUpdated).Select(item => item.Supply));
            }
        }

        /// <summary>
        /// Set at construction and changeable only from within this assembly.
        /// </summary>
        public HarvestYear HarvestYear
        {
            get;
            internal set;
        }
    }
}
