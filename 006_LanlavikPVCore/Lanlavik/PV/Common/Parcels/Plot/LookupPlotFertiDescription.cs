using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Fertilizing data of a plot as listed in lookups.</summary>
    public class LookupPlotFertiDescription
    {
        /// <summary>Harvesting date planned by the fertilizing plan.</summary>
        public DateTime? HarvestingDate { get; set; }
    }
}
