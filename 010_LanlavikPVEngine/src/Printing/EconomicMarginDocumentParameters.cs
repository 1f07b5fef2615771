using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the economic margin documents.
    /// </summary>
    public class EconomicMarginDocumentParameters : PlotSelectionDocumentParameters
    {
        /// <summary>
        /// Date the margin is computed up to.
        /// </summary>
        public DateTime? EndDate { get; set; }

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
        /// Kind of price the harvests are valued at (HarvestPriceKinds).
        /// </summary>
        public short? HarvestPriceKindId { get; set; }
    }
}
