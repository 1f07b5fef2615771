using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the ActionPlot iteration, set by the reporting request before the print.
    /// </summary>
    public class ActionPlotIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Ids selected for the print.
        /// </summary>
        public List<Guid> SelectedPlotIds { get; set; }
    }
}
