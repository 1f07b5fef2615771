/*
 * Query for consents across several contracts and concept instances under a single concept id.
 * Every property must be set when the object is created.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Consent
{
    public class GetConsentedRequest
    {
        public required List<Guid> ContractIds { get; set; }

        public required List<string> ConceptInstanceIds { get; set; }

        public required string ConceptId { get; set; }
    }
}
