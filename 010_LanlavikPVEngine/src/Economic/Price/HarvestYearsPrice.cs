/*
 * Indexes supply prices by their harvest year and gathers, across all years, the supplies whose
 * price is not up to date.
 */
namespace Lanlavik.PV.Engine.Economic.Price
{
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.PV.Engine.Economic.Utility;

    public class HarvestYearsPrice
    {
        private Dictionary<HarvestYear, SuppliesPrice> _pricesByHarvestYearId;

        public HarvestYearsPrice()
        {
            _pricesByHarvestYearId = new Dictionary<HarvestYear, SuppliesPrice>();
        }

        public void Add(SuppliesPrice suppliesPrice)
        {
            // Dictionary.Add throws on a second price for the same harvest year, so each year can
            // be added only once.
            _pricesByHarvestYearId.Add(suppliesPrice.HarvestYear, suppliesPrice);
        }

        public SuppliesPrice Get(HarvestYear harvestYear)
        {
            SuppliesPrice price;
            // Returns null when the year has no price.
            _pricesByHarvestYearId.TryGetValue(harvestYear, out price);
            return price;
        }

        /// <summary>
        /// Retourne la liste de prix par campagne
        /// </summary>
        public IEnumerable<SuppliesPrice> HarvestYearsPrices
        {
            get
            {
                return _pricesByHarvestYearId.Values;
            }
        }

        public List<Supply> SuppliesNotUpdated
        {
            // Distinct relies on Supply's equality to drop a supply reported by several years, and
            // a new list is built on each read.
            get { return HarvestYearsPrices.SelectMany(item => item.SuppliesNotUpdated).Distinct().ToList(); }
        }
    }
}
