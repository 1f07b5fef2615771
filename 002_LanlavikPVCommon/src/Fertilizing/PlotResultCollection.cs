/*
 * A list of PlotResult items that can start empty or as a copy of another sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    public class PlotResultCollection : List<PlotResult>
    {
        public PlotResultCollection()
        {
        }

        public PlotResultCollection(IEnumerable<PlotResult> items)
            : base(items)
        {
        }
    }
}
