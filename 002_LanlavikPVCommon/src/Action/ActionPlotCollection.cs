/*
 * Named list type for ActionPlot items; it starts empty or as a copy of the given items, with no
 * added behavior.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    public class ActionPlotCollection : List<ActionPlot>
    {
        public ActionPlotCollection()
        {
        }

        /// <summary>A collection holding the given items.</summary>
        public ActionPlotCollection(IEnumerable<ActionPlot> items)
            : base(items)
        {
        }
    }
}
