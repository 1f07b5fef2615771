using System;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the PlotCalculatedProperties iteration, set by the reporting request before the print.
    /// </summary>
    public class PlotCalculatedPropertiesIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Conversion applied to the drench volumes printed.
        /// </summary>
        public decimal DrenchVolumeUnitConversion { get; set; }

        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid HarvestYearId { get; set; }
    }
}
