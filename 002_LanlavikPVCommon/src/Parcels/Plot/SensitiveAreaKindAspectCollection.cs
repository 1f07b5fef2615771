/*
 * A List of SensitiveAreaKindAspect. The second constructor copies the given items and, like List,
 * throws ArgumentNullException on a null sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class SensitiveAreaKindAspectCollection : List<SensitiveAreaKindAspect>
    {
        public SensitiveAreaKindAspectCollection()
        {
        }

        public SensitiveAreaKindAspectCollection(IEnumerable<SensitiveAreaKindAspect> items)
            : base(items)
        {
        }
    }
}
