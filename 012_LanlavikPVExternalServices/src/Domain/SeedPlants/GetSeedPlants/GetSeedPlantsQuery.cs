using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Domain.SeedPlants.GetSeedPlants;

/// <summary>
/// Query of the seeds and plants of a domain, optionally changed since a date, paged and sorted.
/// </summary>
public sealed record GetSeedPlantsQuery : IObjectParameter, IHaveContractCode
{
    public required int DomainId { get; init; }

    public required Guid AuthenticatedUserId { get; init; }

    public required string ContractCode { get; init; }

    public string? FromDateTime { get; init; }

    public int Page { get; init; } = 1;

    public int Limit { get; init; } = 50;

    public string Sort { get; init; } = string.Empty;
}
