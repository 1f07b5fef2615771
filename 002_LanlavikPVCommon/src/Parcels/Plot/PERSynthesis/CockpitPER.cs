using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The PER cockpit: the OFAG crop synthesis, the Suisse-Bilanz and the PLVH balances.</summary>
    public class CockpitPER
    {
        public OFAGCropSynthesis OFAGCropSynthesis { get; set; }

        public PLVHSynthesis PLVHSynthesis { get; set; }

        public SuissBilanzSynthesis SuissBilanzSynthesis { get; set; }
    }
}
