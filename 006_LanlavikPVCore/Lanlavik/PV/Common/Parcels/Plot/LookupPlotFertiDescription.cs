using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Fertilizing data of a plot as listed in lookups.</summary>
    public class LookupPlotFertiDescription
    {
        /// <summary>Harvesting date planned by the fertilizing plan.</summary>
        public DateTime? HarvestingDate { get; set; }

        /// <summary>Results of the plot's fertilizing plan, by element; null when not loaded.</summary>
        public Dictionary<FertiElements, FertiPlotResult> FertiPlotResults { get; set; }

        /// <summary>Methods chosen on the plot itself (before any fertilizing plan), by element; null when not loaded.</summary>
        public Dictionary<FertiElements, FertiPlotResult> PlotResults { get; set; }
    }
}
