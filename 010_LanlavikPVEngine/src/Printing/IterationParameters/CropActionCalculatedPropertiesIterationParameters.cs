using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the CropActionCalculatedProperties iteration, set by the reporting request before the print.
    /// </summary>
    public class CropActionCalculatedPropertiesIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Conversion applied to the drench volumes printed.
        /// </summary>
        public decimal DrenchVolumeUnitConversion { get; set; }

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
