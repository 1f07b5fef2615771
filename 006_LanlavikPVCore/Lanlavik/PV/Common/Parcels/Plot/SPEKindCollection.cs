/*
 * A List<SPEKind> whose only additions are an empty and a copying constructor.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class SPEKindCollection : List<SPEKind>
    {
        public SPEKindCollection()
        {
        }

        public SPEKindCollection(IEnumerable<SPEKind> items)
            : base(items)
        {
        }
    }
}
