/*
 * Gives active-substance lookup entries a named list type that keeps every List behaviour.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    public class LookupActiveSubstanceCollection : List<LookupActiveSubstance>
    {
        public LookupActiveSubstanceCollection()
        {
        }

        /// <summary>
        /// The items are copied in once, and passing null throws instead of giving an empty list.
        /// </summary>
        public LookupActiveSubstanceCollection(IEnumerable<LookupActiveSubstance> items)
            : base(items)
        {
        }
    }
}
