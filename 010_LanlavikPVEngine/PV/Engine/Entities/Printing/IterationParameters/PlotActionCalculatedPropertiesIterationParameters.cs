using System;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace PV.Engine.Entities.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the PlotActionCalculatedProperties iteration, set by the reporting request before the print.
    /// </summary>
    public class PlotActionCalculatedPropertiesIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Conversion applied to the drench volumes printed.
        /// </summary>
        public decimal DrenchVolumeUnitConversion { get; set; }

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
