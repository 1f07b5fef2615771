using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>A bar of the OFAG grouping histogram: the grouping, its surface, ratio and threshold.</summary>
    public class OFAGGroupingHistogramItem
    {
        public OFAGGroupings OFAGGrouping { get; set; }

        public decimal? Ratio { get; set; }

        public decimal? Surface { get; set; }

        public int? Threshold { get; set; }

        public int? UseCategory { get; set; }
    }
}
