using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the consumption report.
    /// </summary>
    public class ConsumptionReportDocumentParameters : PlotSelectionWithActionDocumentParameters
    {
        /// <summary>
        /// Kind of period the document covers (the period kinds of the printing settings).
        /// </summary>
        public int PeriodKindId { get; set; }

        /// <summary>
        /// First day of the period; null when the period kind needs none.
        /// </summary>
        public DateTime? StartingDate { get; set; }

        /// <summary>
        /// Last day of the period; null when the period kind needs none.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// 1 when the planned actions are printed.
        /// </summary>
        public short IsPlannedAction { get; set; }

        /// <summary>
        /// 1 when the realized actions are printed.
        /// </summary>
        public short IsRealizedAction { get; set; }

        /// <summary>
        /// 1 when the costs are printed.
        /// </summary>
        public short DisplayCost { get; set; }

        /// <summary>
        /// Kind of supply cost used to value the supplies (from the user economic printing settings).
        /// </summary>
        public int SupplyCostKindId { get; set; }
    }
}
