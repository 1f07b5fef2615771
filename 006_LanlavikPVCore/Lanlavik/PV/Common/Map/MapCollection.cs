/*
 * A List<Map> with no members of its own; its only additions are an empty constructor and a
 * copying one.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>The maps synchronised together.</summary>
    public class MapCollection : List<Map>
    {
        public MapCollection()
        {
        }

        public MapCollection(IEnumerable<Map> items)
            : base(items)
        {
        }
    }
}
