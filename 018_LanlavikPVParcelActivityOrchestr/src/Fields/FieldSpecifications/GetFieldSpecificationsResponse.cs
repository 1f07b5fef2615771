/*
 * Immutable response; object initializers must set Id and Name.
 */
namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields.FieldSpecifications;

public sealed record GetFieldSpecificationsResponse
{
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    /// <summary>
    /// Not required, so it stays null when omitted.
    /// </summary>
    public string? ContractNumber { get; init; }
}
