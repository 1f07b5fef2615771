using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the CanadaGAP document.
    /// </summary>
    public class CanadaGAPDocumentParameters : PlotSelectionWithActionDocumentParameters
    {
        /// <summary>
        /// Whether the supplies were used as their label says.
        /// </summary>
        public bool RespectSupplyLabel { get; set; }
    }
}
