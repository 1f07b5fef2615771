using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Result of an element on a plot (PV.PlotResult): the main formula its dose was computed with and the intakes of
    /// the plot's realized and planned actions, mineral and organic.
    /// </summary>
    public class PlotResult
    {
        public string MainFormulaCode { get; set; }

        public decimal? RealizedMineralIntakeDose { get; set; }

        public decimal? RealizedOrganicIntakeDose { get; set; }

        public decimal? PlannedMineralIntakeDose { get; set; }

        public decimal? PlannedOrganicIntakeDose { get; set; }

        public FertiElements FertiElement { get; set; }

        public Guid FertiMethodId { get; set; }

        public bool HasMethodChanged { get; set; }

        public string MethodCode { get; set; }

        public Guid PlotId { get; set; }
    }
}
