using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.FarmLabors;

public record FarmLaborsFilters : IPaginationRequest, ISortRequest
{
    #region Properties

    /// <summary>
    /// Required, so every initializer must set it; the other properties fall back to the defaults
    /// below.
    /// </summary>
    public required int DomainId { get; init; }

    /// <summary>
    /// Gets the value of <see cref="IPaginationRequest.Page"/>.
    /// </summary>
    public int Page { get; init; } = 1;

    /// <summary>
    /// Gets the value of <see cref="IPaginationRequest.Limit"/>.
    /// </summary>
    public int Limit { get; init; } = 50;

    /// <summary>
    /// Gets the value of <see cref="ISortRequest.Sort"/>.
    /// </summary>
    public string Sort { get; init; } = string.Empty;

    /// <summary>
    /// Gets the value of <see cref="IVisibilityRequest.Visibility"/>.
    /// </summary>
    public VisibilityFilter Visibility { get; set; } = VisibilityFilter.HideNone;

    /// <summary>
    /// The Ids of Farm Labors requested
    /// </summary>
    public IEnumerable<Guid> Ids { get; init; } = new List<Guid>();

    /// <summary>
    /// Defaults to an empty list, not null.
    /// </summary>
    public IEnumerable<Guid> FarmGroupIds { get; init; } = new List<Guid>();

    #endregion Properties

}
