/*
 * Carries the outcome of a partner contract validity check as JSON: a validity flag plus the list
 * of reasons it failed.
 */
using System.Text.Json.Serialization;

namespace Lanlavik.PV.Consent.PartnerContract.Entities;

public sealed record ContractValidityResultDTO
{
    /// <summary>
    /// Never ignored, so IsValid is written to JSON even when it is false.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public bool IsValid { get; init; }

    public List<InvalidityReasonDTO> InvalidityReasons { get; init; } = default!;
}
