/*
 * A list of ReferenceLine items that can start empty or be filled by copying another sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Guidance
{
    public class ReferenceLineCollection : List<ReferenceLine>
    {
        public ReferenceLineCollection()
        {
        }

        public ReferenceLineCollection(IEnumerable<ReferenceLine> items)
            : base(items)
        {
        }
    }
}
