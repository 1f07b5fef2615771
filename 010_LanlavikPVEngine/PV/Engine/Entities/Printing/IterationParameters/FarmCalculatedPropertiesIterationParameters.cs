using System;
using System.Collections.Generic;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace PV.Engine.Entities.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the FarmCalculatedProperties iteration, set by the reporting request before the print.
    /// </summary>
    public class FarmCalculatedPropertiesIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// Ids selected for the print.
        /// </summary>
        public List<Guid> SelectedPlotIds { get; set; }
    }
}
