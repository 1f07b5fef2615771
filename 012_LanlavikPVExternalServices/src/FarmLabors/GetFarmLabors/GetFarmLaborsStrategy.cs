using Lanlavik.PV.ExternalServices.FarmLabors.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.FarmLabors.GetFarmLabors;

/// <summary>
/// Strategy for getting farm labors.
/// </summary>
internal class GetFarmLaborsStrategy : IGetFarmLaborsStrategy
{
    private readonly IInternalFarmLaborsAdapter _adapter;
    /// <summary>
    /// Null until Initialize; ObjectParameter and PaginationParameter dereference it, so this
    /// instance holds one query's state and must not be shared between concurrent queries.
    /// </summary>
    private GetFarmLaborsQuery? _query;
    private const Concept _concepId = Concept.FarmLabor;

    /// <inheritdoc />
    public Guid ContractId { get; private set; }

    /// <inheritdoc />
    public Concept Concept => _concepId;

    /// <inheritdoc />
    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    /// <inheritdoc />
    public IObjectParameter ObjectParameter => _query!;

    /// <inheritdoc />
    public PaginationParameter PaginationParameter => new PaginationParameter(_query!.Page, _query!.Limit, _query!.Sort);

    /// <summary>
    /// Initializes a new instance of the <see cref="GetFarmLaborsStrategy"/> class.
    /// </summary>
    /// <param name="apiFarmsAdapter">Adapter for retrieving farm labors.</param>
    public GetFarmLaborsStrategy(IInternalFarmLaborsAdapter apiFarmsAdapter)
    {
        _adapter = apiFarmsAdapter;
    }

    /// <inheritdoc />
    public void Initialize(GetFarmLaborsQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // Guid.Parse throws FormatException on non-GUID text, so the query is expected to be
        // validated first.
        ContractId = Guid.Parse(query.ContractCode);
    }

    /// <summary>
    /// Executes the strategy to get farm labors.
    /// </summary>
    /// <param name="filter">Filter containing consent information.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A result containing farm labors.</returns>
    public async Task<Result<IPaginationOffset<GetFarmLaborResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        if (FarmGroupConsentRules.IsForbiddenFarmGroupConsent(filter))
        {
            // A forbidden farm-group consent yields an empty page echoing the requested limit and
            // page, not an error.
            return PaginationOffset<GetFarmLaborResponse>.CreateEmptyResults(_query!.Limit, _query.Page);
        }

        // NoLoading sends an empty farm-group list; otherwise the consent's ids are copied, and
        // stay null when the filter has none.
        FarmLaborsFilters farmLaborsFilter = new FarmLaborsFilters
        {
            DomainId = _query.DomainId,
            FarmGroupIds = filter.FilterLoadingLevel == LoadingLevel.NoLoading ? new List<Guid>() : filter.FarmGroupIds?.ToList(),
            Page = _query.Page,
            Limit = _query.Limit,
            Sort = _query.Sort,
        };

        var result = await _adapter.GetFarmLaborsAsync(farmLaborsFilter, cancellationToken);
        return result;
    }
}
