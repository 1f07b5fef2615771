/*
 * Query-string input that identifies one consent by concept id, concept instance id and contract
 * id. Its properties are init-only.
 */
using System;
using Microsoft.AspNetCore.Mvc;

namespace Lanlavik.PV.Consent
{
    public class InputQueryConsentWebDTO
    {
        [FromQuery] public string ConceptId { get; init; }

        [FromQuery] public string ConceptInstanceId { get; init; }

        [FromQuery] public Guid ContractId { get; init; }
    }
}
