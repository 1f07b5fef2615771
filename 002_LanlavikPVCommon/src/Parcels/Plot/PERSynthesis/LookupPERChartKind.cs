using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>A kind of chart of the PER synthesis.</summary>
    public class LookupPERChartKind
    {
        public PERChartKind Id { get; set; }

        public string Name { get; set; }
    }
}
