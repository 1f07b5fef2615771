using System;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the FarmLaborSyntheticReport iteration, set by the reporting request before the print.
    /// </summary>
    public class FarmLaborSyntheticReportIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// End of the printed period.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// Where the report breaks pages.
        /// </summary>
        public int PageBreak { get; set; }

        /// <summary>
        /// Kind of period chosen for the print (harvest year or dates).
        /// </summary>
        public int PeriodKindId { get; set; }

        /// <summary>
        /// Equipment the report is restricted to, if any.
        /// </summary>
        public Guid? SelectedEquipmentId { get; set; }

        /// <summary>
        /// Start of the printed period.
        /// </summary>
        public DateTime? StartingDate { get; set; }
    }
}
