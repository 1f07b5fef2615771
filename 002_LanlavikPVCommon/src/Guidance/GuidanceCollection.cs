/*
 * A list of Guidance items that can start empty or as a copy of another sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Guidance
{
    public class GuidanceCollection : List<Guidance>
    {
        public GuidanceCollection()
        {
        }

        public GuidanceCollection(IEnumerable<Guidance> items)
            : base(items)
        {
        }
    }
}
