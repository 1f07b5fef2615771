using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the risk exposure document.
    /// </summary>
    public class RiskExposureDocumentParameters : FarmLaborSelectionDocumentParameters
    {
        /// <summary>
        /// First day of the period; null when the period kind needs none.
        /// </summary>
        public DateTime? StartingDate { get; set; }

        /// <summary>
        /// Last day of the period; null when the period kind needs none.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// 1 when the planned actions are printed.
        /// </summary>
        public short IsPlannedAction { get; set; }

        /// <summary>
        /// 1 when the realized actions are printed.
        /// </summary>
        public short IsRealizedAction { get; set; }
    }
}
