using System;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Units.GetUnits;

/// <summary>
/// Represents a Get Units query.
/// </summary>
public sealed record GetUnitsQuery : IObjectParameter, IHaveContractCode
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
    /// Gets the current pagination page.
    /// </summary>
    public int Page { get; init; } = 1;

    /// <summary>
    /// Gets the number of element per page.
    /// </summary>
    /// <remarks>
    /// -1 is used to not paginate the result.
    /// </remarks>
    public int Limit { get; init; } = 50;

    /// <summary>
    /// Gets the sort column of the result, e.g: "-lastname,+mail,username" sorts by lastname DESC, mail ASC and
    /// username ASC.
    /// </summary>
    public string Sort { get; init; } = string.Empty;
}
