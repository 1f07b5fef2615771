using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the PlotAction iteration, set by the reporting request before the print.
    /// </summary>
    public class PlotActionIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Action statuses printed.
        /// </summary>
        public List<int> ActionStatusIds { get; set; }

        /// <summary>
        /// Kind of amount printed.
        /// </summary>
        public int? AmountKindId { get; set; }

        /// <summary>
        /// Prints the costs.
        /// </summary>
        public short DisplayCost { get; set; }

        /// <summary>
        /// End of the printed period.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// 1 when the actions of undersown crops are printed too.
        /// </summary>
        public short IsUndersownActionIncluded { get; set; }

        /// <summary>
        /// Kind of period chosen for the print (harvest year or dates).
        /// </summary>
        public int PeriodKindId { get; set; }

        /// <summary>
        /// Start of the printed period.
        /// </summary>
        public DateTime? StartingDate { get; set; }

        /// <summary>
        /// Kind of supply cost printed.
        /// </summary>
        public int? SupplyCostKindId { get; set; }
    }
}
