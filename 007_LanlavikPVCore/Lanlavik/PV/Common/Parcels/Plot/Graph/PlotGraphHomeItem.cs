using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Graph
{
    /// <summary>The summary of a plot on its home graph: yield and its unit, last operation and treatment (label and date as
    /// displayed), the progress of the last action, and the harvesting dates.</summary>
    public class PlotGraphHomeItem
    {
        public decimal? Yield { get; set; }

        public string YieldUnitSymbol { get; set; }

        public bool? IsRealizedYield { get; set; }

        public bool? IsHarvestingDateLocked { get; set; }

        public string LastOperationName { get; set; }

        public string LastOperationDate { get; set; }

        public decimal? RatioProgressLastAction { get; set; }

        public string LastTreatmentSupply { get; set; }

        public string LastTreatmentDate { get; set; }

        public DateTime? HarvestingDateDar { get; set; }

        public DateTime? HarvestingDateLockedOrInit { get; set; }
    }
}
