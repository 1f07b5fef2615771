using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the economic technical itinerary (actions by plot) document.
    /// </summary>
    public class EconomicTechnicalItineraryDocumentParameters : PlotSelectionWithActionDocumentParameters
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
        /// Statuses of the actions printed.
        /// </summary>
        public List<int> ActionStatusIds { get; set; }

        /// <summary>
        /// Kind of amounts printed (the amount kinds of the economic printing settings).
        /// </summary>
        public int AmountKindId { get; set; }

        /// <summary>
        /// Kind of supply cost used to value the supplies (from the user economic printing settings).
        /// </summary>
        public int SupplyCostKindId { get; set; }

        /// <summary>
        /// Number of decimals the amounts are printed with.
        /// </summary>
        public DecimalFormatEconomicPrinting DecimalFormatId { get; set; }

        /// <summary>
        /// 1 when the costs are printed.
        /// </summary>
        public short DisplayCost { get; set; }
    }
}
