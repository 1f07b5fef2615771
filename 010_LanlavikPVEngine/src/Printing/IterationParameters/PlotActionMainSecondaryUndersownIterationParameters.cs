using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the PlotActionMainSecondaryUndersown iteration, set by the reporting request before the print.
    /// </summary>
    public class PlotActionMainSecondaryUndersownIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Action statuses printed.
        /// </summary>
        public List<int> ActionStatusIds { get; set; }

        /// <summary>
        /// End of the printed period.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// Kind of period chosen for the print (harvest year or dates).
        /// </summary>
        public int PeriodKindId { get; set; }

        /// <summary>
        /// Start of the printed period.
        /// </summary>
        public DateTime? StartingDate { get; set; }
    }
}
