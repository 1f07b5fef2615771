using System;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the PACAnnualCriteriaMonoculture iteration, set by the reporting request before the print.
    /// </summary>
    public class PACAnnualCriteriaMonocultureIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid HarvestYearId { get; set; }
    }
}
