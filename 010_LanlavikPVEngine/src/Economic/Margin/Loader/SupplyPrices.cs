/*
 * Indexes supply prices by farm, harvest year and supply, keeping at most one SupplyPrice per
 * combination. Add overwrites any earlier price with the same three ids, and Get returns null when
 * none was added.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    public class SupplyPrices
    {
        private readonly Dictionary<FarmHarvestYearSupplyKey, SupplyPrice> _indexFarmHarvestYearSupply;

        public SupplyPrices()
        {
            _indexFarmHarvestYearSupply = new Dictionary<FarmHarvestYearSupplyKey, SupplyPrice>();
        }

        public void Add(SupplyPrice toAdd)
        {
            FarmHarvestYearSupplyKey key = new FarmHarvestYearSupplyKey(toAdd.FarmId, toAdd.HarvestYearId, toAdd.SupplyId);
            _indexFarmHarvestYearSupply[key] = toAdd;
        }

        /// <summary>
        /// Arguments come in the order supply, harvest year, farm, the reverse of the key
        /// constructor's order, so they are passed to the constructor in reverse.
        /// </summary>
        public SupplyPrice Get(Guid supplyId, Guid harvestYearId, Guid farmId)
        {
            SupplyPrice result;
            FarmHarvestYearSupplyKey key = new FarmHarvestYearSupplyKey(farmId, harvestYearId, supplyId);
            _indexFarmHarvestYearSupply.TryGetValue(key, out result);
            return result;
        }

        private struct FarmHarvestYearSupplyKey
        {
            private readonly Guid _farmId;
            private readonly Guid _harvestYearId;
            private readonly Guid _supplyId;

            public FarmHarvestYearSupplyKey(Guid farmId, Guid harvestYearId, Guid supplyId)
            {
                _farmId = farmId;
                _harvestYearId = harvestYearId;
                _supplyId = supplyId;
            }

            public override int GetHashCode()
            {
                // Hashes the fields in a different order from the constructor. This is harmless
                // because Equals compares the same three fields.
                return Tuple.Create(_supplyId, _harvestYearId, _farmId).GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is FarmHarvestYearSupplyKey && _supplyId.Equals(((FarmHarvestYearSupplyKey)obj)._supplyId)
                    && _harvestYearId.Equals(((FarmHarvestYearSupplyKey)obj)._harvestYearId)
                    && _farmId.Equals(((FarmHarvestYearSupplyKey)obj)._farmId);
            }
        }
    }
    /// <summary>
    /// The loaders fill ComputedPrice from WeightedAveragePrice; Price holds the stored Price
    /// column.
    /// </summary>
    public class SupplyPrice
    {
        public Guid FarmId { get; set; }
        public Guid HarvestYearId { get; set; }
        public Guid SupplyId { get; set; }
        public decimal Price { get; set; }
        public decimal ComputedPrice { get; set; }
    }
}
