using Lanlavik.PV.Common.Action;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the SupplyPlotAction iteration, set by the reporting request before the print.
    /// </summary>
    public class SupplyPlotActionIterationParameters : IterationParametersBase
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
        /// Printed label of the harvest year.
        /// </summary>
        public int HarvestYearValue { get; set; }

        /// <summary>
        /// The print is grouped by farm.
        /// </summary>
        public bool IsGroupedByFarm { get; set; }

        /// <summary>
        /// Harvest year following the printed one.
        /// </summary>
        public Guid NextHarvestYearId { get; set; }

        /// <summary>
        /// Kind of period chosen for the print (harvest year or dates).
        /// </summary>
        public int PeriodKindId { get; set; }

        /// <summary>
        /// Number of farms in the selection.
        /// </summary>
        public int SelectedFarmNumber { get; set; }

        /// <summary>
        /// Ids selected for the print.
        /// </summary>
        public List<Guid> SelectedPlotIds { get; set; }

        /// <summary>
        /// Start of the printed period.
        /// </summary>
        public DateTime? StartingDate { get; set; }
    }
}
