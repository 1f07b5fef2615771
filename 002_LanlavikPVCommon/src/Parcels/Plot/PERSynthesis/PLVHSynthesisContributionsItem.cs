using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>A line of the PLVH contributions: meadows, fodders, sub-products and concentrate.</summary>
    public class PLVHSynthesisContributionsItem
    {
        public int? ConcentrateValue { get; set; }

        public int? FoddersValue { get; set; }

        public string Label { get; set; }

        public int? MeadowsValue { get; set; }

        public int? SubProductsValue { get; set; }
    }
}
