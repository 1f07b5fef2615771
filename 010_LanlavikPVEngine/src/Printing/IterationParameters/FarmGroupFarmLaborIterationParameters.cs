using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the FarmGroupFarmLabor iteration, set by the reporting request before the print.
    /// </summary>
    public class FarmGroupFarmLaborIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// End of the printed period.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// Prints the planned actions.
        /// </summary>
        public short IsPlannedAction { get; set; }

        /// <summary>
        /// Prints the realised actions.
        /// </summary>
        public short IsRealizedAction { get; set; }

        /// <summary>
        /// Ids selected for the print.
        /// </summary>
        public List<Guid> SelectedFarmLaborIds { get; set; }

        /// <summary>
        /// Start of the printed period.
        /// </summary>
        public DateTime? StartingDate { get; set; }
    }
}
