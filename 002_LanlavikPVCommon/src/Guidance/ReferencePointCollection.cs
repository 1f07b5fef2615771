/*
 * A list of ReferencePoint items that can start empty or be filled by copying another sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Guidance
{
    public class ReferencePointCollection : List<ReferencePoint>
    {
        public ReferencePointCollection()
        {
        }

        public ReferencePointCollection(IEnumerable<ReferencePoint> items)
            : base(items)
        {
        }
    }
}
