using System;
using Lanlavik.PV.Common.Action.Support;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the SupportEconomicData iteration, set by the reporting request before the print.
    /// </summary>
    public class SupportEconomicDataIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Kind of amount printed.
        /// </summary>
        public int? AmountKindId { get; set; }

        /// <summary>
        /// Number format of the printed amounts.
        /// </summary>
        public Lanlavik.PV.Common.Economic.DecimalFormatEconomicPrinting DecimalFormatId { get; set; }

        /// <summary>
        /// End of the printed period.
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Kind of harvest price printed.
        /// </summary>
        public short? HarvestPriceKindId { get; set; }

        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// Ids selected for the print.
        /// </summary>
        public List<Guid> SelectedSupportIds { get; set; }

        /// <summary>
        /// Kind of supply cost printed.
        /// </summary>
        public int? SupplyCostKindId { get; set; }

        public SupportKinds SupportKinds { get; set; }
    }
}
