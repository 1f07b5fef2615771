using System;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the fertilizing scheme.
    /// </summary>
    public class FertilizingSchemeDocumentParameters : PlotSelectionWithActionDocumentParameters
    {
        /// <summary>
        /// Kinds of plots printed.
        /// </summary>
        public PVPlotKinds PVPlotKinds { get; set; }
    }
}
