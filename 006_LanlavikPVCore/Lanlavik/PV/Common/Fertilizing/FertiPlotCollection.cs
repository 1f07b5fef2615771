/*
 * A List of FertiPlot, built empty, from a sequence or with a capacity. A negative capacity
 * throws, as it does for List.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    public class FertiPlotCollection : List<FertiPlot>
    {
        public FertiPlotCollection()
        {
        }

        public FertiPlotCollection(IEnumerable<FertiPlot> fertiPlots)
            : base(fertiPlots)
        {
        }

        public FertiPlotCollection(int capacity)
            : base(capacity)
        {
        }
    }
}
