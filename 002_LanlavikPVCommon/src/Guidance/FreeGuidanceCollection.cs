/*
 * A list of FreeGuidance items that can start empty or be filled by copying another sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Guidance
{
    public class FreeGuidanceCollection : List<FreeGuidance>
    {
        public FreeGuidanceCollection()
        {
        }

        public FreeGuidanceCollection(IEnumerable<FreeGuidance> items)
            : base(items)
        {
        }
    }
}
