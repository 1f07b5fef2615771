using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Fertilizing;
/// <summary>
/// Filters for get agricultural plots decision tool data.
/// </summary>
public sealed record FertiPlotsDecisionToolDataFilters : IPaginationRequest, ISortRequest
{
    /// <summary>
    /// Page number.
    /// </summary>
    public int Page { get; init; } = 1;

    /// <summary>
    /// Number of records per page.
    /// </summary>
    public int Limit { get; init; } = 50;

    /// <summary>
    /// Sort.
    /// </summary>
    public string Sort { get; init; } = string.Empty;

    /// <summary>
    /// Foreign keys of fields available for the user.
    /// </summary>
    public List<Guid> FieldIds { get; init; } = [];
}
