using System;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the fertilizer summary.
    /// </summary>
    public class FertilizerSummaryDocumentParameters : PlotSelectionWithActionDocumentParameters
    {
        /// <summary>
        /// Kinds of plots printed.
        /// </summary>
        public PVPlotKinds PVPlotKinds { get; set; }
    }
}
