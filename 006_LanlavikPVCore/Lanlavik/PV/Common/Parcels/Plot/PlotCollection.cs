/*
 * A List<Plot> with two constructors, empty or copying a sequence, and no further behaviour.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A list of plots.</summary>
    public class PlotCollection : List<Plot>
    {
        public PlotCollection()
        {
        }

        public PlotCollection(IEnumerable<Plot> plots)
            : base(plots)
        {
        }
    }
}
