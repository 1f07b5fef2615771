using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the SpreadingUnitCalculatedProperties iteration, set by the reporting request before the print.
    /// </summary>
    public class SpreadingUnitCalculatedPropertiesIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Ids selected for the print.
        /// </summary>
        public List<Guid> SelectedSpreadingUnitIds { get; set; }
    }
}
