/*
 * Main consent DTO, used in ConsentsWebDto results and converted to and from Consent by
 * ConsentConverter. Both ids are capped at 40 characters, and the optional dates must pass UTC
 * validation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.Consent
{
    public class PartnerContractWebDto
    {
        public required Guid ContractId { get; set; }

        [MaxLength(40)]
        public required string ConceptId { get; set; }

        [MaxLength(40)]
        public required string ConceptInstanceId { get; set; }

        [UtcValidatorAttribute]
        public DateTime? StartingDate { get; set; }

        [UtcValidatorAttribute]
        public DateTime? ExpiryDate { get; set; }
    }
}
