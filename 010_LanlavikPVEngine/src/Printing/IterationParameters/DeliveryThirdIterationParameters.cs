using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the DeliveryThird iteration, set by the reporting request before the print.
    /// </summary>
    public class DeliveryThirdIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Ids selected for the print.
        /// </summary>
        public List<Guid> SelectedPlotIds { get; set; }
    }
}
