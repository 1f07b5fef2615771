using Lanlavik.PV.ExternalServices.Cities.GetCities;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Cities.Abstractions;

/// <summary>
/// Strategy to get cities (filterd by company authorization).
/// </summary>
public interface IGetCitiesStrategy : IGetStrategy<IPaginationOffset<GetCityResponse>>
{
    /// <summary>
    /// Gets the code of the PV contract (The contract need to be imported in the start app at the initialisation).
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Gets the concept for filter with consent (The concept filter need to be specified).
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Gets the action of the strategy.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialize the strategy.
    /// </summary>
    /// <param name="query">The query of the strategy.</param>
    void Initialize(GetCitiesQuery query);
}
