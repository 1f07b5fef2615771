/*
 * Maps each supply to its HarvestYearInputs. Get creates and stores an empty entry for an unknown
 * supply, so it never returns null but can grow the map as a side effect. HasInput is true as soon
 * as any stored entry reports input.
 */
using System.Collections.Generic;
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Economic.Price
{
    public class SuppliesInputs
    {
        private Dictionary<Supply, HarvestYearInputs> _supplyInputs;

        public SuppliesInputs()
        {
            _supplyInputs = new System.Collections.Generic.Dictionary<Supply, HarvestYearInputs>();
        }

        public Dictionary<Supply, HarvestYearInputs> Content
        {
            get
            {
                return _supplyInputs;
            }
        }

        /// <summary>
        /// Even a plain lookup leaves a new empty entry behind, so Content also lists supplies that
        /// were only queried.
        /// </summary>
        public HarvestYearInputs Get(Supply supply)
        {
            if (_supplyInputs.ContainsKey(supply))
            {
                return _supplyInputs[supply];
            }
            else
            {
                var res = new HarvestYearInputs();
                _supplyInputs[supply] = res;
                return res;
            }
        }

        public bool HasInput
        {
            get
            {
                // An empty map has no input; non-empty maps depend on each entry's own HasInput.
                if (_supplyInputs.Count == 0)
                {
                    return false;
                }

                foreach (var item in Content.Values)
                {
                    if (item.HasInput)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
