/*
 * A named List of LookupResidues; the second constructor copies the given items and throws on
 * null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class LookupResiduesCollection : List<LookupResidues>
    {
        public LookupResiduesCollection()
        {
        }

        public LookupResiduesCollection(IEnumerable<LookupResidues> items)
            : base(items)
        {
        }
    }
}
