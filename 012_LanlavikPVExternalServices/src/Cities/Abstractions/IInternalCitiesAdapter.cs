using Lanlavik.PV.ExternalServices.Cities.GetCities;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Cities.Abstractions;

/// <summary>
/// Operations on the Cities.
/// </summary>
public interface IInternalCitiesAdapter
{
    /// <summary>
    /// Retrieves a list of City entities based on the specified filter criteria.
    /// </summary>
    /// <param name="filter">The filter criteria for searching and paginating the City list.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, containing the list of City entities that match the specified filter criteria.</returns>
    Task<Result<IPaginationOffset<GetCityResponse>>> GetCitiesAsync(CitiesFilters filter, CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously gets a city.
    /// </summary>
    /// <param name="cityId">The city id.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, containing the city.</returns>
    Task<Result<GetCityResponse>> GetCityAsync(Guid cityId, CancellationToken cancellationToken);
}
