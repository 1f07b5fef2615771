using Lanlavik.PV.Common.Action;
using System;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the InOutMovementsSupply iteration, set by the reporting request before the print.
    /// </summary>
    public class InOutMovementsSupplyIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Action statuses printed.
        /// </summary>
        public ActionStatuses ActionStatus { get; set; }

        /// <summary>
        /// End of the printed period.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid HarvestYearId { get; set; }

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
