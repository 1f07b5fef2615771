/*
 * Fetches a page of other supplies for one domain, narrowed by the farm groups that the consent
 * filter allows. Initialize stores the query and parses its contract code into ContractId. The
 * properties then expose the fixed concept, the read action, the query and its paging. Execute
 * throws unless Initialize ran first, then builds the adapter filters from the stored query.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.OtherSupplies.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Enums;
using Mapster;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupplies;

internal class GetOtherSuppliesStrategy : IGetOtherSuppliesStrategy
{
    private readonly IInternalOtherSuppliesAdapter apiOtherSuppliesAdapter;

    public GetOtherSuppliesStrategy(IInternalOtherSuppliesAdapter apiOtherSuppliesAdapter)
    {
        this.apiOtherSuppliesAdapter = apiOtherSuppliesAdapter;
    }

    private GetOtherSuppliesQuery _query = null!;
    private const Concept _concept = Concept.Autres_fourrages;

    public void Initialize(GetOtherSuppliesQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // Guid.Parse throws a FormatException for any contract code that is not a GUID string.
        ContractId = Guid.Parse(query.ContractCode);
    }

    public Guid ContractId { get; private set; }

    public Concept Concept => _concept;

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    public IObjectParameter ObjectParameter => _query;

    /// <summary>
    /// A new PaginationParameter is built on each read from the stored query's Page, Limit and
    /// Sort.
    /// </summary>
    public PaginationParameter? PaginationParameter => new(
        _query.Page,
        _query.Limit,
        _query.Sort);

    public async Task<Result<IPaginationOffset<GetOtherSupplyResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        if (_query == null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // When consent for this domain is forbidden, an empty page with the requested limit and
        // page is returned and the adapter is never called.
        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
        {
            return PaginationOffset<GetOtherSupplyResponse>.CreateEmptyResults(_query.Limit, _query.Page);
        }

        var filters = new OtherSuppliesFilters
        {
            DomainId = _query.DomainId,
            Limit = _query.Limit,
            Page = _query.Page,
            Sort = _query.Sort,
            DomainAttachmentLevel = LoadingLevel.All,
            FarmGroupAttachmentLevel = LoadingLevel.All,
            Visibility = VisibilityFilter.Ignored,
            FromDateTime = _query.FromDateTime,
        };

        // Only the Limited level narrows the search. With no farm group ids, it sends an empty set
        // with Self attachment. With a list, for example two ids, it sends them as a deduplicated
        // set with Limited attachment. Any other level keeps All.
        if (filter.FilterLoadingLevel == LoadingLevel.Limited)
        {
            if (filter.FarmGroupIds == null || !filter.FarmGroupIds.Any())
            {
                filters.FarmGroupIds = new HashSet<Guid>();
                filters.FarmGroupAttachmentLevel = LoadingLevel.Self;
            }
            else
            {
                filters.FarmGroupIds = filter.FarmGroupIds.ToHashSet();
                filters.FarmGroupAttachmentLevel = LoadingLevel.Limited;
            }
        }

        return await this.apiOtherSuppliesAdapter.GetOtherSuppliesAsync(filters, cancellationToken);
    }
}
