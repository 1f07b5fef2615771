using System;
using System.Collections.Generic;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace PV.Engine.Entities.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the StockPriceSupply iteration, set by the reporting request before the print.
    /// </summary>
    public class StockPriceSupplyIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// End of the printed period.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// FarmIds
        /// </summary>
        public List<Guid> FarmIds { get; set; }

        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// The print is the nitrogen flux declaration.
        /// </summary>
        public bool IsNFluxDeclarationReport { get; set; }

        /// <summary>
        /// Kind of period chosen for the print (harvest year or dates).
        /// </summary>
        public int PeriodKindId { get; set; }

        /// <summary>
        /// Ids selected for the print.
        /// </summary>
        public List<Guid> SelectedSupplyIds { get; set; }

        /// <summary>
        /// Start of the printed period.
        /// </summary>
        public DateTime? StartingDate { get; set; }
    }
}
