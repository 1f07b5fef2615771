using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A kind of plot (main, secondary, trace...) with its image.</summary>
    public class LookupPVPlotKind
    {
        public int Id { get; set; }

        public string ImageResourceId { get; set; }

        public string Name { get; set; }
    }
}
