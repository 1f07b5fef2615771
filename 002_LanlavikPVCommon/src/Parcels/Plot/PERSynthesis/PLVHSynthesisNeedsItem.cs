using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>A line of the PLVH needs: its label and value.</summary>
    public class PLVHSynthesisNeedsItem
    {
        public string Label { get; set; }

        public decimal? Value { get; set; }
    }
}
