/*
 * Result shape for one specification: its id, name and optional owning company id.
 */
namespace Lanlavik.PV.ExternalServices.Specification;

public sealed record GetSpecificationResponse
{
    public Guid Id { get; init; }

    public string Name { get; init; } = null!;

    public Guid? CompanyId { get; init; }
}
