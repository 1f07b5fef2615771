/*
 * Holds loaded other credit costs in one dictionary by id, plus two indexes: one by farm and
 * harvest year, one by farm, harvest year and economic item. Add is the only writer and fills all
 * three together, so the indexes hold the same objects as the main dictionary. The composite
 * lookups return the shared list, or null when no cost matches, while the lookup by id throws
 * instead.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class OtherCreditCosts
    {
        private readonly Dictionary<Guid, OtherCreditCost> _content;
        /// <summary>
        /// Each list keeps costs in insertion order, and several costs can share one farm and year.
        /// </summary>
        private readonly Dictionary<FarmHarvestYearKey, List<OtherCreditCost>> _indexFarmHarvestYear;
        private readonly Dictionary<FarmHarvestYearEconomicItemKey, List<OtherCreditCost>> _indexFarmHarvestYearEconomicItem;

        public OtherCreditCosts()
        {
            _content = new Dictionary<Guid, OtherCreditCost>();
            _indexFarmHarvestYear = new Dictionary<FarmHarvestYearKey, List<OtherCreditCost>>();
            _indexFarmHarvestYearEconomicItem = new Dictionary<FarmHarvestYearEconomicItemKey, List<OtherCreditCost>>();
        }

        public void Add(OtherCreditCost toAdd)
        {
            // Dictionary.Add throws on a duplicate Id before either index is touched, so a
            // rejected cost never appears in an index.
            _content.Add(toAdd.Id, toAdd);
            FarmHarvestYearKey key = new FarmHarvestYearKey(toAdd.FarmId, toAdd.HarvestYearId);
            if (!_indexFarmHarvestYear.ContainsKey(key))
            {
                _indexFarmHarvestYear[key] = new List<OtherCreditCost>();
            }
            _indexFarmHarvestYear[key].Add(toAdd);

            // EconomicItem must be set before Add, since its Id is part of the second key.
            FarmHarvestYearEconomicItemKey key2 = new FarmHarvestYearEconomicItemKey(toAdd.FarmId, toAdd.HarvestYearId, toAdd.EconomicItem.Id);
            if (!_indexFarmHarvestYearEconomicItem.ContainsKey(key2))
            {
                _indexFarmHarvestYearEconomicItem[key2] = new List<OtherCreditCost>();
            }
            _indexFarmHarvestYearEconomicItem[key2].Add(toAdd);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id, unlike the composite lookups.
        /// </summary>
        public OtherCreditCost Get(Guid id)
        {
            return _content[id];
        }

        public IEnumerable<OtherCreditCost> Content
        {
            get
            {
                return _content.Values;
            }
        }

        /// <summary>
        /// Returns the index's own list, so changes made to it by a caller show up in the
        /// container.
        /// </summary>
        public List<OtherCreditCost> Get(Guid farmId, Guid harvestYearId)
        {
            List<OtherCreditCost> result = null;
            FarmHarvestYearKey key = new FarmHarvestYearKey(farmId, harvestYearId);
            _indexFarmHarvestYear.TryGetValue(key, out result);
            return result;
        }

        public List<OtherCreditCost> Get(Guid farmId, Guid harvestYearId, Guid economicItemId)
        {
            FarmHarvestYearEconomicItemKey key = new FarmHarvestYearEconomicItemKey(farmId, harvestYearId, economicItemId);
            List<OtherCreditCost> result;
            _indexFarmHarvestYearEconomicItem.TryGetValue(key, out result);
            return result;
        }

        /// <summary>
        /// Value key for the first index. Equality compares every Guid field, and the hash comes
        /// from a Tuple of the same fields, so equal keys hash alike.
        /// </summary>
        private struct FarmHarvestYearKey
        {
            private readonly Guid _farmId;
            private readonly Guid _harvestYearId;

            public FarmHarvestYearKey(Guid farmId, Guid harvestYearId)
            {
                _farmId = farmId;
                _harvestYearId = harvestYearId;
            }

            public override int GetHashCode()
            {
                return Tuple.Create(_farmId, _harvestYearId).GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is FarmHarvestYearKey
                    && _farmId.Equals(((FarmHarvestYearKey)obj)._farmId)
                    && _harvestYearId.Equals(((FarmHarvestYearKey)obj)._harvestYearId);
            }
        }

        /// <summary>
        /// Same pattern with the economic item id as a third field. Each cost sits under exactly
        /// one key in each index.
        /// </summary>
        private struct FarmHarvestYearEconomicItemKey
        {
            private readonly Guid _farmId;
            private readonly Guid _harvestYearId;
            private readonly Guid _economicItemId;

            public FarmHarvestYearEconomicItemKey(Guid farmId, Guid harvestYearId, Guid economicItemId)
            {
                _farmId = farmId;
                _harvestYearId = harvestYearId;
                _economicItemId = economicItemId;
            }

            public override int GetHashCode()
            {
                return Tuple.Create(_farmId, _harvestYearId, _economicItemId).GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is FarmHarvestYearEconomicItemKey
                    && _farmId.Equals(((FarmHarvestYearEconomicItemKey)obj)._farmId)
                    && _harvestYearId.Equals(((FarmHarvestYearEconomicItemKey)obj)._harvestYearId)
                    && _economicItemId.Equals(((FarmHarvestYearEconomicItemKey)obj)._economicItemId);
            }
        }
    }
}
