/*
 * A List<SurfaceKind> whose only additions are an empty constructor and one that copies a given
 * sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class SurfaceKindCollection : List<SurfaceKind>
    {
        public SurfaceKindCollection()
        {
        }

        public SurfaceKindCollection(IEnumerable<SurfaceKind> items)
            : base(items)
        {
        }
    }
}
