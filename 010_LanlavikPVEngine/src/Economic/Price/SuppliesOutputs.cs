/*
 * Maps each supply to its HarvestYearOutputs. Unlike SuppliesInputs, Get returns null for an
 * unknown supply and adds nothing.
 */
using System.Collections.Generic;
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Economic.Price
{
    public class SuppliesOutputs
    {
        private Dictionary<Supply, HarvestYearOutputs> _supplyOutputs;

        public SuppliesOutputs()
        {
            _supplyOutputs = new Dictionary<Supply, HarvestYearOutputs>();
        }

        public void Add(Supply supply, HarvestYearOutputs outputs)
        {
            // Dictionary.Add throws ArgumentException if this supply was already added.
            _supplyOutputs.Add(supply, outputs);
        }

        public HarvestYearOutputs Get(Supply supply)
        {
            HarvestYearOutputs res;
            _supplyOutputs.TryGetValue(supply, out res);
            return res;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public Dictionary<Supply, HarvestYearOutputs> Content
        {
            get
            {
                return _supplyOutputs;
            }
        }
    }
}
