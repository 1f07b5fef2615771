/*
 * Maps each ThirdId to its ThirdPrice. Add replaces any entry with the same id, and Get returns
 * null for an unknown id, which the loader uses to spot a third's first row.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    public class ThirdPrices
    {
        private readonly Dictionary<Guid, ThirdPrice> _indexThird;
        public ThirdPrices()
        {
            _indexThird = new Dictionary<Guid, ThirdPrice>();
        }

        internal void Add(ThirdPrice toAdd)
        {
            _indexThird[toAdd.ThirdId] = toAdd;
        }

        public ThirdPrice Get(Guid thirdId)
        {
            ThirdPrice result;
            _indexThird.TryGetValue(thirdId, out result);
            return result;
        }
    }
}
