/*
 * A List<LookupPlot> with an empty constructor and one that copies plots in order; it adds no
 * behaviour.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class LookupPlotCollection : List<LookupPlot>
    {
        public LookupPlotCollection()
        {
        }

        /// <summary>A collection holding the given plots.</summary>
        public LookupPlotCollection(IEnumerable<LookupPlot> plots)
            : base(plots)
        {
        }
    }
}
