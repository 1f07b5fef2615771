/*
 * Request to delete consents for one contract and one concept, naming several concept instances by
 * Guid at once.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Consent
{
    public class DeleteConsentRequest
    {
        public required Guid ContractId { get; set; }

        public required List<Guid> ConceptInstanceIds { get; set; }

        public required string ConceptId { get; set; }
    }
}
