using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Cities.GetCities;

/// <summary>
/// Handler to get all cities.
/// </summary>
public interface IGetCitiesQueryHandler
{
    /// <summary>
    /// Handles a query.
    /// </summary>
    /// <param name="query">The GetCitiesQuery.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, containing the list of city that match the specified filter criteria.</returns>
    Task<Result<IPaginationOffset<GetCityResponse>>> Handle(GetCitiesQuery query, CancellationToken cancellationToken);
}
