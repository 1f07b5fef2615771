using Lanlavik.PV.Common.Action;
using System;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the PlotActionSupportSupply iteration, set by the reporting request before the print.
    /// </summary>
    public class PlotActionSupportSupplyIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Action statuses printed.
        /// </summary>
        public ActionStatuses ActionStatus { get; set; }

        /// <summary>
        /// End of the printed period.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid? HarvestYearId { get; set; }

        /// <summary>
        /// Printed label of the harvest year.
        /// </summary>
        public int HarvestYearValue { get; set; }

        /// <summary>
        /// The print is the nitrogen flux declaration.
        /// </summary>
        public bool IsNFluxDeclarationReport { get; set; }

        /// <summary>
        /// 1 when the actions of undersown crops are printed too.
        /// </summary>
        public short IsUndersownActionIncluded { get; set; }

        /// <summary>
        /// Harvest year following the printed one.
        /// </summary>
        public Guid? NextHarvestYearId { get; set; }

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
