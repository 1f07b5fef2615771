using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The history of a plot: the plot it continues from the previous harvest year (PV.PlotHistory), the crops of
    /// the eight harvest years before it and the plots of those years.</summary>
    public class PlotHistory
    {
        /// <summary>Year code of the history (the harvest year before the plot's).</summary>
        public int YearCode { get; set; }

        /// <summary>The same plot in the previous harvest year; null when none.</summary>
        public Guid? PreviousPlotId { get; set; }

        /// <summary>The crop of the year of the history (YearCode), then of each year before it.</summary>
        public Guid? PreviousCropId { get; set; }

        public Guid? PenultimateCropId { get; set; }

        public Guid? PrePenultimateCropId { get; set; }

        public Guid? N4CropId { get; set; }

        public Guid? N5CropId { get; set; }

        public Guid? N6CropId { get; set; }

        public Guid? N7CropId { get; set; }

        public Guid? N8CropId { get; set; }

        /// <summary>The plots of the history, year after year.</summary>
        public PlotHistoryItemCollection PlotHistoryItems { get; set; }
    }
}
