using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Specification.GetSpecifications;

/// <summary>
/// Query to get the specifications
/// </summary>
public sealed record GetSpecificationsQuery: IObjectParameter, IHaveContractCode
{
    /// <summary>
    /// Authenticated user id.
    /// </summary>
    public required Guid AuthenticatedUserId { get; init; }

    /// <summary>
    /// The domain id
    /// </summary>
    public required int DomainId { get; init; }

    /// <summary>
    /// Contract Code
    /// </summary>
    public required string ContractCode { get; init; }

    /// <summary>
    /// The results page number. Default is 1
    /// </summary>
    public int Page { get; init; } = 1;

    /// <summary>
    /// Number of item returned per page. Default 50
    /// </summary>
    public int Limit { get; init; } = 50;

    /// <summary>
    /// Sorting options
    /// </summary>
    public string Sort { get; init; } = string.Empty;
}
