using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Cities.GetCity;

/// <summary>
/// The Handler for a city id.
/// </summary>
public interface IGetCityQueryHandler
{
    /// <summary>
    /// Handles a query.
    /// </summary>
    /// <param name="query">The GetCityQuery.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>
    /// The result of the query.
    /// </returns>
    Task<Result<GetCityResponse>> Handle(GetCityQuery query, CancellationToken cancellationToken);
}
