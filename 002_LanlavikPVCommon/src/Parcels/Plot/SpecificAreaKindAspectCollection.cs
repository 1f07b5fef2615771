/*
 * A List of SpecificAreaKindAspect. The second constructor copies the given items and, like List,
 * throws ArgumentNullException on a null sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class SpecificAreaKindAspectCollection : List<SpecificAreaKindAspect>
    {
        public SpecificAreaKindAspectCollection()
        {
        }

        public SpecificAreaKindAspectCollection(IEnumerable<SpecificAreaKindAspect> items)
            : base(items)
        {
        }
    }
}
