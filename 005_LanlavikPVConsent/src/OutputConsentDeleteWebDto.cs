/*
 * Response that identifies a deleted consent by contract, concept and concept instance.
 * ConvertBusinessObjectToDeleteDTO fills it.
 */
using System;

namespace Lanlavik.PV.Consent
{
    public class OutputConsentDeleteWebDto
    {
        public required Guid ContractId { get; set; }

        public required string ConceptId { get; set; }

        public required string ConceptInstanceId { get; set; }
    }
}
