/*
 * A list of Aspect items that can start empty or as a copy of another sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Representation
{
    public class AspectCollection : List<Aspect>
    {
        public AspectCollection()
        {
        }

        public AspectCollection(IEnumerable<Aspect> aspects)
            : base(aspects)
        {
        }
    }
}
