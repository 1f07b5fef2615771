using System;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace PV.Engine.Entities.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the ItemStockPriceSupply iteration, set by the reporting request before the print.
    /// </summary>
    public class ItemStockPriceSupplyIterationParameters : IterationParametersBase
    {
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
