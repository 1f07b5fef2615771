using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Units;

/// <summary>
/// Filters for <see cref="GetUnits.GetUnitsQuery"/>.
/// </summary>
public record UnitsFilters : IPaginationRequest, ISortRequest
{
    /// <summary>
    /// Gets the current pagination page.
    /// </summary>
    public int Page { get; init; } = 1;

    /// <summary>
    /// Gets the amount of elements per page.
    /// </summary>
    /// <remarks>
    /// -1 is used to not paginate the result.
    /// </remarks>
    public int Limit { get; init; } = 50;

    /// <summary>
    /// Gets the sort column.
    /// </summary>
    public string Sort { get; init; } = string.Empty;
}
