using System;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the fertilization comparison document.
    /// </summary>
    public class FertilizationComparisonDocumentParameters : PlotSelectionWithActionDocumentParameters
    {
        /// <summary>
        /// Kinds of plots printed.
        /// </summary>
        public PVPlotKinds PVPlotKinds { get; set; }
    }
}
