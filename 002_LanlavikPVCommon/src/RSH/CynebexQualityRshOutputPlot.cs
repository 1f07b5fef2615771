using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.RSH
{
    /// <summary>The RSH of a plot, or, when it could not be computed, the details saying why.</summary>
    public class CynebexQualityRshOutputPlot
    {
        public Guid PlotId { get; set; }

        public decimal? Rsh { get; set; }

        public List<CynebexQualityRshOutputPlotDetails> Details { get; set; }
    }
}
