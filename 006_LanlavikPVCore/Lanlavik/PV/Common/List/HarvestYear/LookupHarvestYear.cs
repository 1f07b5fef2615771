using System;

namespace Lanlavik.PV.Common.List.HarvestYear
{
    /// <summary>A harvest year as listed in lookups.</summary>
    public class LookupHarvestYear : Lanlavik.PV.Common.Lookup.LookupEntity
    {
        /// <summary>The year, e.g. 2025.</summary>
        public int YearId { get; set; }

        public short IsVisible { get; set; }

        public short HasPlot { get; set; }

        public short HasAction { get; set; }
    }
}
