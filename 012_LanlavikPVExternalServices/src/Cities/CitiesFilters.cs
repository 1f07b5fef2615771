using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Cities;

/// <summary>
/// Represents the filters to apply when searching for cities.
/// </summary>
public record CitiesFilters : IPaginationRequest, ISortRequest
{
    /// <summary>
    /// Gets or inits the page number to get.
    /// </summary>
    public int Page { get; init; } = 1;

    /// <summary>
    /// Gets or inits the number of items per page that the request should get.
    /// </summary>
    public int Limit { get; init; } = 50;

    /// <summary>
    /// Gets or inits the field to sort in.
    /// </summary>
    public string Sort { get; init; } = string.Empty;
}
