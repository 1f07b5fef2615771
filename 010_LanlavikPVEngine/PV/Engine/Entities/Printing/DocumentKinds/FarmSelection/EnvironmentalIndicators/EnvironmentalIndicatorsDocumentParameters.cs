using System;
using Lanlavik.PV.Engine.Printing;

namespace PV.Engine.Entities.Printing.DocumentKinds.FarmSelection.EnvironmentalIndicators
{
    /// <summary>
    /// Parameters of the environmental indicators document.
    /// </summary>
    public class EnvironmentalIndicatorsDocumentParameters : FarmSelectionDocumentParameters
    {
        /// <summary>
        /// 1 when only the nitrogen indicators are printed.
        /// </summary>
        public short IsNOnlyDisplay { get; set; }

        /// <summary>
        /// 1 when the additional information is printed.
        /// </summary>
        public short IsAdditionalInfosDisplay { get; set; }
    }
}
