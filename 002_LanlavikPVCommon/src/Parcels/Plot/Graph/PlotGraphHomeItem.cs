using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Graph
{
    /// <summary>The home graph of a plot: yield, last operation and treatment, harvesting dates and the progress of the last action.</summary>
    public class PlotGraphHomeItem
    {
        public DateTime? HarvestingDateDar { get; set; }

        public DateTime? HarvestingDateLockedOrInit { get; set; }

        public bool? IsHarvestingDateLocked { get; set; }

        public bool? IsRealizedYield { get; set; }

        public string LastOperationDate { get; set; }

        public string LastOperationName { get; set; }

        public string LastTreatmentDate { get; set; }

        public string LastTreatmentSupply { get; set; }

        public decimal? RatioProgressLastAction { get; set; }

        public decimal? Yield { get; set; }

        public string YieldUnitSymbol { get; set; }
    }
}
