using System;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the Fodder iteration, set by the reporting request before the print.
    /// </summary>
    public class FodderIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid HarvestYearId { get; set; }
    }
}
