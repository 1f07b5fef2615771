/*
 * Binds a paged consent lookup from the query string: a contract id, a concept id, and Page and
 * Limit values that start at ConsentController's default constants.
 */
using System;
using Microsoft.AspNetCore.Mvc;

namespace Lanlavik.PV.Consent
{
    public class InputGetConsentWebDTO
    {
        [FromQuery] public required Guid ContractId { get; set; }

        [FromQuery] public required string ConsentConceptId { get; set; }

        //Query only parameters
        [FromQuery] public int Page { get; set; } = ConsentController.ConsentPageDefaultValue;

        [FromQuery] public int Limit { get; set; } = ConsentController.ConsentLimitDefaultValue;
    }
}
