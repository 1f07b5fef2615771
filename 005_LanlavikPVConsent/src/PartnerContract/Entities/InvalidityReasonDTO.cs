/*
 * Holds one reason a contract is invalid, as a code and a message that must both be set at
 * creation.
 */
namespace Lanlavik.PV.Consent.PartnerContract.Entities;

public sealed record InvalidityReasonDTO
{
    public required string Code { get; init; }
    public required string Message { get; init; }
}
