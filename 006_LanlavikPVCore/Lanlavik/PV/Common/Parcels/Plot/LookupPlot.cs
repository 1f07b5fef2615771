using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A plot as listed in lookups, with its crop and harvesting dates.</summary>
    public class LookupPlot
    {
        public Guid Id { get; set; }

        public Guid CropId { get; set; }

        public DateTime? HarvestingDate { get; set; }

        public DateTime? EstimatedHarvestDate { get; set; }

        public LookupPlotFertiDescription FertiDescription { get; set; } = new LookupPlotFertiDescription();

        /// <summary>Unit of the plot's surfaces.</summary>
        public Guid SurfaceUnitId { get; set; }

        /// <summary>Nitrogen remains measured on the plot, correcting the planned ones; null when none was measured.</summary>
        public int? CorrectedRemains { get; set; }

        /// <summary>Id of the plot, as the ferti ceiling loads name it.</summary>
        public Guid PlotId { get; set; }

        public decimal Surface { get; set; }
    }
}
