using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the harvest document.
    /// </summary>
    public class HarvestDocumentParameters : PlotSelectionDocumentParameters
    {
        /// <summary>
        /// Statuses of the actions printed.
        /// </summary>
        public List<int> ActionStatusIds { get; set; } = new List<int>();
    }
}
