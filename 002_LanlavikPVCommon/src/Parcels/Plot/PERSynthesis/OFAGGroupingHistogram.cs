using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The OFAG grouping histogram of the crops.</summary>
    public class OFAGGroupingHistogram
    {
        public List<OFAGGroupingHistogramItem> OFAGGroupingHistogramItems { get; set; }

        public decimal? TotalSurface { get; set; }
    }
}
