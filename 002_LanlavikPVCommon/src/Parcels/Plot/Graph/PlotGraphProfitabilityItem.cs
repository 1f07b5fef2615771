using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Graph
{
    /// <summary>The profitability of a plot: gross credit, work and proportional costs.</summary>
    public class PlotGraphProfitabilityItem
    {
        public decimal? GrossCredit { get; set; }

        public decimal? ProportionnalCost { get; set; }

        public decimal? WorkCost { get; set; }
    }
}
