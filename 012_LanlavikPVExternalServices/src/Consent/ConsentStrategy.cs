using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Consent
{
    /// <summary>
    /// Represents a consent strategy, defining the relationship between various concepts and actions.
    /// </summary>
    public class ConsentStrategy
    {
        /// <summary>
        /// Gets or sets the action related to the data (id)
        /// </summary>
        public ActionStrategy APIActionId { get; set; }

        /// <summary>
        /// Gets or sets the consent concept related to the data.
        /// </summary>
        public ConsentConcept ConsentConceptId { get; set; }

        /// <summary>
        /// Gets or sets the filtering concept (id) related to the data.
        /// </summary>
        public FilteringConcept FilteringConceptId { get; set; }

        /// <summary>
        /// Gets or sets the API concept algin with the consent and the filtering concept
        /// </summary>
        public Concept APIsedConceptId { get; set; }
    }
}
