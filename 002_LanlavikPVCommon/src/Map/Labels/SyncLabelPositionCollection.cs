/*
 * A list of SyncLabelPosition items that can start empty or as a copy of another sequence; the
 * copying constructor throws on null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>Label positions synchronised together.</summary>
    public class SyncLabelPositionCollection : List<SyncLabelPosition>
    {
        public SyncLabelPositionCollection()
        {
        }

        public SyncLabelPositionCollection(IEnumerable<SyncLabelPosition> items)
            : base(items)
        {
        }
    }
}
