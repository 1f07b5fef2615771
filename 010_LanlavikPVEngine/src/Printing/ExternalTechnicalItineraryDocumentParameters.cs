using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the external technical itinerary document.
    /// </summary>
    public class ExternalTechnicalItineraryDocumentParameters : PlotSelectionWithActionDocumentParameters
    {
        /// <summary>
        /// Kind of period the document covers (the period kinds of the printing settings).
        /// </summary>
        public int PeriodKindId { get; set; }

        /// <summary>
        /// First day of the period; null when the period kind needs none.
        /// </summary>
        public DateTime? StartingDate { get; set; }

        /// <summary>
        /// Last day of the period; null when the period kind needs none.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// Statuses of the actions printed.
        /// </summary>
        public List<int> ActionStatusIds { get; set; }

        /// <summary>
        /// Whether the costs are printed.
        /// </summary>
        public bool IsCostDisplayed { get; set; }

        /// <summary>
        /// Kind of supply cost used to value the supplies (from the user economic printing settings).
        /// </summary>
        public int SupplyCostKindId { get; set; }
    }
}
