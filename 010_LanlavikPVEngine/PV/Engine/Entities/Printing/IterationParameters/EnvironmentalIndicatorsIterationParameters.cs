using System;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace PV.Engine.Entities.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the EnvironmentalIndicators iteration, set by the reporting request before the print.
    /// </summary>
    public class EnvironmentalIndicatorsIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid HarvestYearId { get; set; }
    }
}
