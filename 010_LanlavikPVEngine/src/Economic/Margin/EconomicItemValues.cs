/*
 * Holds economic item values for a set of supports and indexes them twice. One index goes by
 * economic item and then support, for single lookups; the other goes by support Guid, for all the
 * values of one support. Add writes both indexes. GetEconomicItem resolves a kind through the
 * hierarchy and, on a miss, creates and registers a zero value so callers can set its Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Economic.Margin.Loader;

namespace Lanlavik.PV.Engine.Economic.Margin
{
    /// <summary>
    /// This class is aimed to use for caching economic values
    /// (example : EconomicItemValues.GetEconomicItem(MainEconomicItemKind.GrossHarvest, support)
    /// </summary>
    public class EconomicItemValues
    {
        /// <summary>
        /// EconomicItem => (Support => Value)
        /// </summary>
        private readonly Dictionary<EconomicItem, Dictionary<Support, EconomicItemValue>> _economicItemIdIndex;

        /// <summary>
        /// Maps a support Guid to every value for that support, in the order the values were added.
        /// </summary>
        private readonly Dictionary<Guid, List<EconomicItemValue>> _idxSupport;
        
        

        public EconomicItemHierarchy EconomicItemHierarchy { get; private set; }

        public Supports Supports { get; private set; }

        public SupplyCostKind SupplyCostKind { get; private set; }
        public HarvestPriceKind HarvestPriceKind { get; private set; }

        /// <summary>
        /// Lazily flattens the item index; each value appears once, since it is stored under
        /// exactly one item and one support.
        /// </summary>
        public IEnumerable<EconomicItemValue> Content
            => _economicItemIdIndex.Values.SelectMany(item => item.Values);

        public EconomicItemValues(EconomicItemHierarchy economicItemHierarchy, Supports support, SupplyCostKind supplyCostKind, HarvestPriceKind harvestPriceKind)
        {
            SupplyCostKind = supplyCostKind;
            HarvestPriceKind = harvestPriceKind;
            EconomicItemHierarchy = economicItemHierarchy;
            _economicItemIdIndex = new Dictionary<EconomicItem, Dictionary<Support, EconomicItemValue>>();
            Supports = support;
            _idxSupport = new Dictionary<Guid, List<EconomicItemValue>>();
        }

        /// <summary>
        /// A second value for the same item and support makes the inner Dictionary.Add throw
        /// ArgumentException before the support index is touched, so the two indexes stay in step.
        /// </summary>
        public void Add(EconomicItemValue toAdd)
        {
            if(!_economicItemIdIndex.ContainsKey(toAdd.EconomicItem))
                _economicItemIdIndex[toAdd.EconomicItem] = new Dictionary<Support, EconomicItemValue>();
            
            _economicItemIdIndex[toAdd.EconomicItem].Add(toAdd.Support, toAdd);

            if (!_idxSupport.ContainsKey(toAdd.Support.Id))
                _idxSupport[toAdd.Support.Id] = new List<EconomicItemValue>();
            
            _idxSupport[toAdd.Support.Id].Add(toAdd);

        }

        /// <summary>
        /// Returns null, not an empty list, when no value was added for that support.
        /// </summary>
        public List<EconomicItemValue> Get(Guid supportId)
        {
            List<EconomicItemValue> economicItemValues = null;

            _idxSupport.TryGetValue(supportId, out economicItemValues);

            return economicItemValues;
        }

        private EconomicItemValue Get(Support support, EconomicItem economicItem)
        {
            EconomicItemValue value = null;
            
            Dictionary<Support, EconomicItemValue> economicsValue = Get(economicItem);

            // The null-conditional skips the lookup when the item has no values at all, leaving
            // value null.
            economicsValue?.TryGetValue(support, out value);

            return value;
        }

        private Dictionary<Support, EconomicItemValue> Get(EconomicItem economicItem)
        {
            _economicItemIdIndex.TryGetValue(economicItem, out var economicsValuesBySupport);

            return economicsValuesBySupport;
        }

        public EconomicItemValue GetEconomicItem(Enum economicItemKind, Support support, bool addIfMissing = true)
        {
            // Throws KeyNotFoundException if the kind is not in the hierarchy.
            var economicItem = EconomicItemHierarchy.Get(economicItemKind);
            var economicItemValue = Get(support, economicItem);

            // A new value keeps Value at its default of 0 and is stored in both indexes, so the
            // next call for the same kind and support returns this same instance.
            if (economicItemValue == null & addIfMissing)
            {
                economicItemValue = new EconomicItemValue
                {
                    EconomicItem = EconomicItemHierarchy.Get(economicItemKind),
                    Support = support
                };
                
                Add(economicItemValue);
            }

            return economicItemValue;
        }

        public EconomicItemValue GetEconomicItem(Enum economicItemKind, Guid supportId, bool addIfMissing = true)
        {
            return GetEconomicItem(economicItemKind, Supports.Get(supportId), addIfMissing);
        }
    }
}
