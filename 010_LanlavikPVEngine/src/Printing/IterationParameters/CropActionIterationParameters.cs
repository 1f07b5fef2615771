using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the CropAction iteration, set by the reporting request before the print.
    /// </summary>
    public class CropActionIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid? HarvestYearId { get; set; }

        /// <summary>
        /// Ids selected for the print.
        /// </summary>
        public List<Guid> SelectedPlotIds { get; set; }
    }
}
