/*
 * A list of GuidancePoint items that can start empty or be filled by copying another sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Guidance
{
    public class GuidancePointCollection : List<GuidancePoint>
    {
        public GuidancePointCollection()
        {
        }

        public GuidancePointCollection(IEnumerable<GuidancePoint> items)
            : base(items)
        {
        }
    }
}
