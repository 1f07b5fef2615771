/*
 * A named List of GrassingKindAspect; the second constructor copies the given items and throws on
 * null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class GrassingKindAspectCollection : List<GrassingKindAspect>
    {
        public GrassingKindAspectCollection()
        {
        }

        public GrassingKindAspectCollection(IEnumerable<GrassingKindAspect> items)
            : base(items)
        {
        }
    }
}
