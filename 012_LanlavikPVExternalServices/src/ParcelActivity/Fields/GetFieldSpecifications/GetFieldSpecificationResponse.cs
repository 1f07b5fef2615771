/*
 * Carries one result item: a required id and name, plus a contract number that may be null.
 */
namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications;

public sealed record GetFieldSpecificationResponse
{
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    public string? ContractNumber { get; init; }
}
