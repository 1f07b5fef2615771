/*
 * Loads a page of specifications through the adapter. Initialize stores the query and parses
 * ContractCode into ContractId; Execute throws if Initialize was not called. A forbidden domain
 * returns an empty page, not an error.
 */
using Lanlavik.PV.ExternalServices.Specification.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Specification.GetSpecifications;

internal sealed class GetSpecificationsStrategy(IInternalSpecificationAdapter apiSpecificationAdapter) : IGetSpecificationsStrategy
{
    private const Concept _concept = Concept.Specification;
    private readonly IInternalSpecificationAdapter _apiSpecificationAdapter = apiSpecificationAdapter;
    private GetSpecificationsQuery? _query;

    public Guid ContractId { get; private set; }

    public Concept Concept => Concept.Specification;

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    public IObjectParameter ObjectParameter => _query!;

    /// <summary>
    /// Page, limit and sort come straight from the query; this throws if read before Initialize.
    /// </summary>
    public PaginationParameter PaginationParameter => new PaginationParameter(
                _query!.Page,
                _query.Limit,
                _query.Sort);

    public void Initialize(GetSpecificationsQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        ContractId = Guid.Parse(query.ContractCode);
    }

    public async Task<Result<IPaginationOffset<GetSpecificationResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
        {
            // The empty page keeps the query's limit and page, so callers get a well-formed result
            // with no items.
            return PaginationOffset<GetSpecificationResponse>.CreateEmptyResults(_query.Limit, _query.Page);
        }

        InternalSpecificationsFilters apiFilters = InternalSpecificationsFilters.Create(filter, _query);

        // The adapter's result, errors included, is returned unchanged.
        return await _apiSpecificationAdapter.GetSpecificationsAsync(apiFilters, cancellationToken);
    }
}
