using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A plot of the history of a plot: its year, name, crop, kind, surface and realized yield.</summary>
    public class PlotHistoryItem
    {
        public Guid PlotId { get; set; }

        public string PlotName { get; set; }

        public string CropName { get; set; }

        public int YearCode { get; set; }

        public Guid? CropId { get; set; }

        public PVPlotKinds PVPlotKind { get; set; }

        public Guid PlotSurfaceUnitId { get; set; }

        public decimal? Surface { get; set; }

        public decimal? RealizedYield { get; set; }

        public Guid? RealizedYieldUnitId { get; set; }

        /// <summary>The last plot of its year in the history.</summary>
        public bool? IsLastForYear { get; set; }
    }
}
