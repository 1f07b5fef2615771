/*
 * Reads a page of external thirds for one contract. Initialize must run first: it stores the query
 * and parses ContractCode into ContractId, which the consent parameters read, and Execute throws
 * if it has not run. Execute returns the forbidden error when the shared consent rules reject the
 * filter. Otherwise it builds the adapter filter from the filter and the query and returns the
 * adapter's result.
 */
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds.Abstractions;
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds;

internal sealed class GetExternalThirdsQueryStrategy : IGetExternalThirdsQueryStrategy
{
    private readonly IInternalExternalThirdsAdapter _adapter;
    private GetExternalThirdsQuery? _query;

    public GetExternalThirdsQueryStrategy(IInternalExternalThirdsAdapter adapter)
    {
        _adapter = adapter;
    }

    public Concept Concept => Concept.Tiers;

    public Guid ContractId { get; private set; }

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    public IObjectParameter ObjectParameter => _query!;

    /// <summary>
    /// A new value is built on each read from the query's Page, Limit and Sort; reading it before
    /// Initialize throws NullReferenceException.
    /// </summary>
    public PaginationParameter PaginationParameter => new(_query!.Page, _query.Limit, _query.Sort);

    public void Initialize(GetExternalThirdsQuery query)
    {
        ArgumentNullException.ThrowIfNull(query, nameof(query));

        _query = query;

        ContractId = Guid.Parse(query.ContractCode);
    }

    public async Task<Result<IPaginationOffset<GetExternalThirdResponse>>> Execute(
        StrategyFilter filter,
        CancellationToken cancellationToken = default)
    {
        if (_query == null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        if (!GetExternalThirdsConsentRules.IsAllowedConsent(filter))
        {
            return GetExternalThirdsErrors.ForbiddenConsent();
        }

        var requestFilter = GetInternalExternalThirdsFilter.Create(filter, _query);

        return await _adapter.GetExternalThirdsAsync(requestFilter, cancellationToken);
    }
}
