using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Motivation.GetMotivation;

/// <summary>
/// Represents a query parameter for getting a motivation.
/// </summary>
public sealed record GetMotivationQuery : IObjectParameter, IHaveContractCode
{
    /// <summary>
    /// Gets the ID of the authenticated user.
    /// </summary>
    public required Guid AuthenticatedUserId { get; init; }

    /// <summary>
    /// Gets the ID of the domain.
    /// </summary>
    public required int DomainId { get; init; }

    /// <summary>
    /// Gets the contract code.
    /// </summary>
    public required string ContractCode { get; init; }

    /// <summary>
    /// Gets the ID of the motivation.
    /// </summary>
    public required Guid MotivationId { get; init; }
}
