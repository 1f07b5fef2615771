/*
 * Response body that lists consents as PartnerContractWebDto items. The Warnings list is left out
 * of the JSON when it is null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Consent
{
    public class ConsentsWebDto
    {
        public List<PartnerContractWebDto> Results { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<Warning> Warnings { get; set; }
    }
}
