/*
 * A List of ProtectionKindAspect. The second constructor copies the given items and, like List,
 * throws ArgumentNullException on a null sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class ProtectionKindAspectCollection : List<ProtectionKindAspect>
    {
        public ProtectionKindAspectCollection()
        {
        }

        public ProtectionKindAspectCollection(IEnumerable<ProtectionKindAspect> items)
            : base(items)
        {
        }
    }
}
