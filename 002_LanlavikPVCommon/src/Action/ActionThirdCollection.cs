using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// Named list type for ActionThird items; it starts empty or as a copy of the given items and
    /// adds no behavior of its own.
    /// </summary>
    public class ActionThirdCollection : List<ActionThird>
    {
        public ActionThirdCollection()
        {
        }

        /// <summary>A collection holding the given items.</summary>
        public ActionThirdCollection(IEnumerable<ActionThird> items)
            : base(items)
        {
        }
    }
}
