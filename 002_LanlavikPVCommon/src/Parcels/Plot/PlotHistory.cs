using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The history of a plot: the plot it continues from the previous harvest year (PV.PlotHistory).</summary>
    public class PlotHistory
    {
        /// <summary>Year code of the history (the harvest year before the plot's).</summary>
        public int? YearCode { get; set; }

        /// <summary>The same plot in the previous harvest year; null when none.</summary>
        public Guid? PreviousPlotId { get; set; }
    }
}
