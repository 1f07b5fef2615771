/*
 * Builds the filter for the internal lookup of external thirds from a strategy filter and either a
 * paged list query or a single-item query. Both Create overloads check their arguments and ask
 * DetermineAttachmentLevels for one farm-group level and one company level. Each id list is copied
 * only when its level is ElementsOnly; otherwise that list is left empty. The list overload keeps
 * the query's page, limit and sort. The single-item overload limits Ids to the requested id and
 * asks for page 1 with limit 1.
 */
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;

public sealed record ContactDetails
{
    public string? PhoneNumber { get; init; }

    public string? MobilePhoneNumber { get; init; }

    public string? MailAddress { get; init; }
}

public sealed record GetInternalExternalThirdsFilter : IPaginationRequest, ISortRequest, IVisibilityRequest,
                                                      ICompanyAttachmentLevel,
                                                      IFarmGroupAttachmentLevel
{
    /// <summary>
    /// The private constructor and private init setters mean instances come only from the Create
    /// methods.
    /// </summary>
    private GetInternalExternalThirdsFilter() {}

    /// <summary>
    /// The list overload leaves this set empty; the single-item overload puts the one requested id
    /// here.
    /// </summary>
    public IReadOnlySet<Guid> Ids { get; private init; } = new HashSet<Guid>();

    /// <summary>
    /// Both Create overloads set this same value, so every built filter asks for EnableAndActive.
    /// </summary>
    public VisibilityFilter Visibility { get; private init; } = VisibilityFilter.EnableAndActive;

    public LoadingLevel CompanyAttachmentLevel { get; private init; }

    public IReadOnlyList<Guid> CompanyIds { get; private init; } = Array.Empty<Guid>();

    public LoadingLevel FarmGroupAttachmentLevel { get; private init; }

    public IReadOnlyList<Guid> FarmGroupIds { get; private init; } = Array.Empty<Guid>();

    public int Page { get; private init; }

    public int Limit { get; private init; }

    /// <summary>
    /// Defaults to an empty string rather than null, and the single-item overload keeps it empty.
    /// </summary>
    public string Sort { get; private init; } = string.Empty;

    /// <summary>
    /// Create an instance of <see cref="GetInternalExternalThirdsFilter" />.<para />
    /// Will not set <see cref="GetInternalExternalThirdsFilter.Ids" /> and
    /// <see cref="GetInternalExternalThirdsFilter.Visibility" />.
    /// </summary>
    public static GetInternalExternalThirdsFilter Create(
        StrategyFilter strategyFilter,
        GetExternalThirdsQuery query)
    {
        // Both arguments are checked before use, so a null one throws ArgumentNullException rather
        // than failing later when its members are read.
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(strategyFilter);

        var (farmGroupAttachmentLevel, companyAttachmentLevel) = DetermineAttachmentLevels(strategyFilter);

        // ToArray gives the filter its own array instead of a reference to the strategy filter's
        // collections.
        return new GetInternalExternalThirdsFilter
               {
                   Ids = new HashSet<Guid>(),
                   Visibility = VisibilityFilter.EnableAndActive,
                   FarmGroupAttachmentLevel = farmGroupAttachmentLevel,
                   FarmGroupIds = farmGroupAttachmentLevel is LoadingLevel.ElementsOnly
                                      ? strategyFilter.FarmGroupIds.ToArray() : Array.Empty<Guid>(),
                   CompanyAttachmentLevel = companyAttachmentLevel,
                   CompanyIds = companyAttachmentLevel is LoadingLevel.ElementsOnly
                                    ? strategyFilter.CompanyIds.ToArray() : Array.Empty<Guid>(),
                   Page = query.Page,
                   Limit = query.Limit,
                   Sort = query.Sort
               };
    }

    /// <summary>
    /// Create an instance of <see cref="GetInternalExternalThirdsFilter" />.<para />
    /// Will not set <see cref="GetInternalExternalThirdsFilter.Visibility" />,
    /// <see cref="GetInternalExternalThirdsFilter.Page" />,
    /// <see cref="GetInternalExternalThirdsFilter.Limit" /> and
    /// <see cref="GetInternalExternalThirdsFilter.Sort" />.
    /// </summary>
    public static GetInternalExternalThirdsFilter Create(
        StrategyFilter strategyFilter,
        GetExternalThird.GetExternalThirdQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(strategyFilter);

        var (farmGroupAttachmentLevel, companyAttachmentLevel) = DetermineAttachmentLevels(strategyFilter);

        // Page 1 with limit 1 asks for at most one row, matching the single id placed in Ids.
        return new GetInternalExternalThirdsFilter
               {
                   Ids = new HashSet<Guid>
                         {
                             query.ExternalThirdId
                         },
                   Visibility = VisibilityFilter.EnableAndActive,
                   FarmGroupAttachmentLevel = farmGroupAttachmentLevel,
                   FarmGroupIds = farmGroupAttachmentLevel is LoadingLevel.ElementsOnly
                                      ? strategyFilter.FarmGroupIds.ToArray() : Array.Empty<Guid>(),
                   CompanyAttachmentLevel = companyAttachmentLevel,
                   CompanyIds = companyAttachmentLevel is LoadingLevel.ElementsOnly
                                    ? strategyFilter.CompanyIds.ToArray() : Array.Empty<Guid>(),
                   Page = 1,
                   Limit = 1,
                   Sort = string.Empty
               };
    }

    /// <summary>
    /// Both levels share FilterLoadingLevel but differ in whether that side's id list has any
    /// entries. A null list fails the Count pattern and counts as empty.
    /// </summary>
    private static (LoadingLevel FarmGroupAttachmentLevel, LoadingLevel CompanyAttachmentLevel)
        DetermineAttachmentLevels(
            StrategyFilter strategyFilter)
    {
        ArgumentNullException.ThrowIfNull(strategyFilter);

        var farmGroupAttachmentLevel = GetLoadingLevelOf(strategyFilter.FilterLoadingLevel,
                                                         strategyFilter.FarmGroupIds is { Count: > 0 });
        var companyAttachmentLevel = GetLoadingLevelOf(strategyFilter.FilterLoadingLevel,
                                                       strategyFilter.CompanyIds is { Count: > 0 });
        return (farmGroupAttachmentLevel, companyAttachmentLevel);
    }

    /// <summary>
    /// ElementsOnly stays ElementsOnly only with a non-empty list, and All passes through
    /// unchanged; ElementsOnly with no ids, AllExceptElements and any other value become
    /// AllExceptElements. Example: with ElementsOnly, two CompanyIds and no FarmGroupIds, the
    /// company level is ElementsOnly with both ids copied, while the farm-group level is
    /// AllExceptElements with FarmGroupIds left empty.
    /// </summary>
    private static LoadingLevel GetLoadingLevelOf(LoadingLevel filterLoadingLevel, bool containsElements) =>
        filterLoadingLevel switch
        {
            LoadingLevel.ElementsOnly when containsElements => LoadingLevel.ElementsOnly,
            LoadingLevel.ElementsOnly or LoadingLevel.AllExceptElements => LoadingLevel.AllExceptElements,
            LoadingLevel.All => LoadingLevel.All,
            _ => LoadingLevel.AllExceptElements
        };
}
