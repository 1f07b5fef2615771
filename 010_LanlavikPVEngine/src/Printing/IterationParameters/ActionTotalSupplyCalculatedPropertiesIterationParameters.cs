using System;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the ActionTotalSupplyCalculatedProperties iteration, set by the reporting request before the print.
    /// </summary>
    public class ActionTotalSupplyCalculatedPropertiesIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid? HarvestYearId { get; set; }

        /// <summary>
        /// 1 when the actions of undersown crops are printed too.
        /// </summary>
        public short IsUndersownActionIncluded { get; set; }
    }
}
