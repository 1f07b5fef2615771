using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The harvest cockpit of the plot synthesis.</summary>
    public class HarvestCockpit
    {
        public List<HarvestCockpitItem> HarvestCockpitItems { get; set; }
    }
}
