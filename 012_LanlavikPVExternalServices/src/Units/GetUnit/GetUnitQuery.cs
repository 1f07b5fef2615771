using System;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Units.GetUnit;

/// <summary>
/// Represents a Get Unit query.
/// </summary>
public sealed record GetUnitQuery : IObjectParameter, IHaveContractCode
{
    /// <summary>
    /// Gets Authenticated User Id.
    /// </summary>
    public required Guid AuthenticatedUserId { get; init; }

    /// <summary>
    /// Gets Domain Id (Current Page).
    /// </summary>
    public required int DomainId { get; init; }

    /// <summary>
    /// Gets Current Contract Code.
    /// </summary>
    public required string ContractCode { get; init; }

    /// <summary>
    /// Gets Unit ID.
    /// </summary>
    public required Guid UnitId { get; init; }
}
