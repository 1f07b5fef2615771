/*
 * A list of action supply targets that can be built empty or filled from a given sequence.
 * Building from a sequence copies its items in order and throws ArgumentNullException when the
 * sequence is null.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class LookupActionSupplyTargetCollection : List<LookupActionSupplyTarget>
    {
        public LookupActionSupplyTargetCollection()
        {
        }

        /// <summary>A collection holding the targets given.</summary>
        public LookupActionSupplyTargetCollection(IEnumerable<LookupActionSupplyTarget> targets) : base(targets)
        {
        }
    }
}
