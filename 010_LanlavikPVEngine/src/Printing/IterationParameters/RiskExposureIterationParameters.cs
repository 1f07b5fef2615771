using System;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the RiskExposure iteration, set by the reporting request before the print.
    /// </summary>
    public class RiskExposureIterationParameters : IterationParametersBase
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
        /// Start of the printed period.
        /// </summary>
        public DateTime? StartingDate { get; set; }
    }
}
