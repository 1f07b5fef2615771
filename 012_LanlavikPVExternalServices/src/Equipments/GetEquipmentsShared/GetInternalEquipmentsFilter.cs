using Lanlavik.PV.ExternalServices.Equipments.GetEquipment;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipments;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;

/// <summary>
/// Instances come only from the Create overloads, since the constructor is private and every setter
/// is private init.
/// </summary>
public sealed record GetInternalEquipmentsFilter : IPaginationRequest, ISortRequest, IVisibilityRequest, ICompanyAttachmentLevel, IFarmGroupAttachmentLevel
{
    private GetInternalEquipmentsFilter()
    {
    }

    public IReadOnlySet<Guid> Ids { get; private init; } = new HashSet<Guid>();

    public VisibilityFilter Visibility { get; private init; }

    public LoadingLevel CompanyAttachmentLevel { get; private init; }

    public IReadOnlyList<Guid> CompanyIds { get; private init; } = [];

    public LoadingLevel FarmGroupAttachmentLevel { get; private init; }

    public IReadOnlyList<Guid> FarmGroupIds { get; private init; } = [];

    public int Page { get; private init; }

    public int Limit { get; private init; }

    public string Sort { get; private init; }

    /// <summary>
    /// Creates a filter from the given <see cref="StrategyFilter"/> and <see cref="GetEquipmentsQuery"/>, to be used to
    /// filter the result of an internal equipments Get request.
    /// </summary>
    /// <param name="strategyFilter">The <see cref="StrategyFilter"/> from which to make the filter.</param>
    /// <param name="query">The <see cref="GetEquipmentsQuery"/> from which to make the filter.</param>
    /// <returns>The created filter.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="strategyFilter"/> or <paramref name="query"/> are <c>null</c>.</exception>
    public static GetInternalEquipmentsFilter Create(StrategyFilter strategyFilter, GetEquipmentsQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(strategyFilter);

        var (farmGroupAttachmentLevel, companyAttachmentLevel) = DetermineAttachmentLevels(strategyFilter);

        return new GetInternalEquipmentsFilter
        {
            Ids = new HashSet<Guid>(),
            Visibility = VisibilityFilter.HideNone,
            FarmGroupAttachmentLevel = farmGroupAttachmentLevel,
            FarmGroupIds = farmGroupAttachmentLevel == LoadingLevel.LimitedToAuthorizations ? [.. strategyFilter.FarmGroupIds] : [],
            CompanyAttachmentLevel = companyAttachmentLevel,
            CompanyIds = companyAttachmentLevel == LoadingLevel.LimitedToAuthorizations ? [.. strategyFilter.CompanyIds] : [],
            Page = query.Page,
            Limit = query.Limit,
            Sort = query.Sort,
        };
    }

    /// <summary>
    /// Creates a filter from the given <see cref="StrategyFilter"/> and <see cref="GetEquipmentQuery"/>, to be used to
    /// filter the result of an internal equipments Get request.
    /// </summary>
    /// <param name="strategyFilter">The <see cref="StrategyFilter"/> from which to make the filter.</param>
    /// <param name="query">The <see cref="GetEquipmentQuery"/> from which to make the filter.</param>
    /// <returns>The created filter.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="strategyFilter"/> or <paramref name="query"/> are <c>null</c>.</exception>
    public static GetInternalEquipmentsFilter Create(StrategyFilter strategyFilter, GetEquipmentQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(strategyFilter);

        var (farmGroupAttachmentLevel, companyAttachmentLevel) = DetermineAttachmentLevels(strategyFilter);

        return new GetInternalEquipmentsFilter
        {
            Ids = new HashSet<Guid> { query.EquipmentId },
            Visibility = VisibilityFilter.HideNone,
            FarmGroupAttachmentLevel = farmGroupAttachmentLevel,
            FarmGroupIds = farmGroupAttachmentLevel == LoadingLevel.LimitedToAuthorizations ? [.. strategyFilter.FarmGroupIds] : [],
            CompanyAttachmentLevel = companyAttachmentLevel,
            CompanyIds = companyAttachmentLevel == LoadingLevel.LimitedToAuthorizations ? [.. strategyFilter.CompanyIds] : [],
            Page = 1,
            Limit = 1,
            Sort = string.Empty,
        };
    }

    private static (LoadingLevel FarmGroupAttachmentLevel, LoadingLevel CompanyAttachmentLevel) DetermineAttachmentLevels(StrategyFilter strategyFilter)
    {
        ArgumentNullException.ThrowIfNull(strategyFilter);

        // Each level is decided on its own, so farm groups can be limited to authorizations while
        // companies fall to None.
        var farmGroupAttachmentLevel = GetLoadingLevelOf(strategyFilter.FilterLoadingLevel, strategyFilter.FarmGroupIds is not null and { Count: > 0 });
        var companyAttachmentLevel = GetLoadingLevelOf(strategyFilter.FilterLoadingLevel, strategyFilter.CompanyIds is not null and { Count: > 0 });

        return (farmGroupAttachmentLevel, companyAttachmentLevel);
    }

    /// <summary>
    /// LimitedToAuthorizations keeps its scope only when ids are present; with a null or empty list
    /// it becomes None. DefaultValue passes through whatever the ids, and any other value maps to
    /// None.
    /// </summary>
    private static LoadingLevel GetLoadingLevelOf(LoadingLevel filterLoadingLevel, bool containsElements) => filterLoadingLevel switch
    {
        LoadingLevel.LimitedToAuthorizations when containsElements => LoadingLevel.LimitedToAuthorizations,
        LoadingLevel.DefaultValue => LoadingLevel.DefaultValue,

        LoadingLevel.None => LoadingLevel.None,

        _ => LoadingLevel.None,
    };
}
