using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Cities.GetCities;

/// <summary>
/// Represents a query parameter for getting cities.
/// </summary>
public sealed record GetCitiesQuery : IObjectParameter, IHaveContractCode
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
    /// Requested page.
    /// </summary>
    public int Page { get; init; } = 1;
    
    /// <summary>
    /// Maximum number of elements.
    /// </summary>
    public int Limit { get; init; } = 50;
    
    /// <summary>
    /// Sorting parameters ie: "key:descending,key2:ascending".
    /// </summary>
    public string? Sort { get; init; } = string.Empty;
}
