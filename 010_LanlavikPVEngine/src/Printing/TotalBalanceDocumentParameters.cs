using System;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the total balance document.
    /// </summary>
    public class TotalBalanceDocumentParameters : PlotSelectionDocumentParameters
    {
        /// <summary>
        /// Kinds of plots printed.
        /// </summary>
        public PVPlotKinds PVPlotKinds { get; set; }
    }
}
