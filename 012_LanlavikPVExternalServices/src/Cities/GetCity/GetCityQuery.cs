using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Cities.GetCity;

/// <summary>
/// Represents the query to get the informations of a City entity.
/// </summary>
public record GetCityQuery : IObjectParameter, IHaveContractCode
{
    /// <summary>
    /// Gets or inits the unique identifier of the authenticated user.
    /// </summary>
    public required Guid AuthenticatedUserId { get; init; }

    /// <summary>
    /// Gets or inits the identifier of the context domain of the call.
    /// </summary>
    public required int DomainId { get; init; }

    /// <summary>
    /// Gets or inits the code of the contract in the context on which the query is applied. 
    /// </summary>
    public required string ContractCode { get; init; }

    /// <summary>
    /// Gets or inits the unique identifier of the City.
    /// </summary>
    public required Guid CityId { get; init; }
}
