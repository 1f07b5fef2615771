using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A main plot as the lookup lists show it (its label built from its islet, name and surface).</summary>
    public class LookupMainPlot
    {
        public string Name { get; set; }

        public Guid PlotId { get; set; }

        public Guid FarmId { get; set; }
    }
}
