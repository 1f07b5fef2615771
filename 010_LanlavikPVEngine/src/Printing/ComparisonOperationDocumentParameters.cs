using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the comparison of operations document.
    /// </summary>
    public class ComparisonOperationDocumentParameters : PlotSelectionWithActionDocumentParameters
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
    }
}
