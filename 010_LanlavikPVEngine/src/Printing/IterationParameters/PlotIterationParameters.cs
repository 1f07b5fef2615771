using System;
using Lanlavik.PV.Common.Parcels.Plot;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the Plot iteration, set by the reporting request before the print.
    /// </summary>
    public class PlotIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// FarmIds
        /// </summary>
        public HashSet<Guid> FarmIds { get; set; }

        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid HarvestYearId { get; set; }

        public PVPlotKinds PVPlotKinds { get; set; }
    }
}
