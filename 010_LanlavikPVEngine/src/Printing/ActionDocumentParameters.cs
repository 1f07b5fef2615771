using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the action document.
    /// </summary>
    public class ActionDocumentParameters : ActionSelectionDocumentParameters
    {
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
