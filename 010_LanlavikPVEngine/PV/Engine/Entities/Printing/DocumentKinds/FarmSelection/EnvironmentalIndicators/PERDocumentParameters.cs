using System;
using Lanlavik.PV.Engine.Printing;

namespace PV.Engine.Entities.Printing.DocumentKinds.FarmSelection.EnvironmentalIndicators
{
    /// <summary>
    /// Parameters of the Swiss PER (proof of ecological performance) document.
    /// </summary>
    public class PERDocumentParameters : FarmSelectionDocumentParameters
    {
        /// <summary>
        /// True for a provisional document, printed from the planned actions; false for the final one, printed
        /// from the performed actions.
        /// </summary>
        public bool IsProvisional { get; set; }
    }
}
