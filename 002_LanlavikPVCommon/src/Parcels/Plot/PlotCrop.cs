using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The crop part of a plot (PV.PlotCrop).</summary>
    public class PlotCrop
    {
        /// <summary>Id of the main plot this plot's crop belongs to; empty when none.</summary>
        public Guid MainPlotId { get; set; }

        /// <summary>Yields of the crop over the previous harvest years.</summary>
        public PlotYieldHistory YieldHistory { get; set; }
    }
}
