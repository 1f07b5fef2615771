namespace Lanlavik.PV.ExternalServices.Cities;

/// <summary>
/// Represents the response for the GetCity query.
/// </summary>
public sealed record GetCityResponse
{
    /// <summary>
    /// Gets or inits the unique identifier of the city.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// Gets or inits the code of the city.
    /// </summary>
    public required string Code { get; init; }

    /// <summary>
    /// Gets or inits the name of the city.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets or inits the code of the country the city is in.
    /// </summary>
    public required string CountryCode { get; init; }

    /// <summary>
    /// Gets or inits the postal code of the city.
    /// </summary>
    public string PostalCode { get; init; }

    /// <summary>
    /// Gets or inits the code of the first administrative region level to which the city is rattached.
    /// </summary>
    public string RegionLevel1 { get; init; }

    /// <summary>
    /// Gets or inits the code of the second administrative region level to which the city is rattached.
    /// </summary>
    public string RegionLevel2 { get; init; }
}
