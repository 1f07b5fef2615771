using System;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.ExternalServices.Units.Abstractions;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Units.GetUnits;

/// <summary>
/// Represents a strategy for retrieving a paginated list of units from the Internal API.
/// </summary>
internal class GetUnitsStrategy : IGetUnitsStrategy
{
    /// <summary>
    /// Set once in the constructor and only read afterwards; every call to Execute goes through
    /// this adapter.
    /// </summary>
    private readonly IInternalUnitsAdapter _apiUnitsAdapter;
    /// <summary>
    /// Stays null until Initialize runs, so ObjectParameter, PaginationParameter and Execute all
    /// rely on Initialize having been called first.
    /// </summary>
    private GetUnitsQuery? _query;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetUnitsStrategy" /> class.
    /// </summary>
    /// <param name="apiUnitsAdapter">The API adapter for units.</param>
    public GetUnitsStrategy(IInternalUnitsAdapter apiUnitsAdapter)
    {
        _apiUnitsAdapter = apiUnitsAdapter;
    }

    /// <summary>
    /// Gets the contract ID associated with the strategy.
    /// </summary>
    public Guid ContractId { get; private set; }

    /// <summary>
    /// Gets the concept of the strategy, which is set to <see cref="Shared.Enums.Concept.Unit" />.
    /// </summary>
    public static Shared.Enums.Concept Concept => Shared.Enums.Concept.Unit;

    /// <summary>
    /// Gets the action to be realized, which is set to <see cref="ActionStrategy.Read" />.
    /// </summary>
    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    /// <summary>
    /// Gets the object parameter, which is the query.
    /// </summary>
    public IObjectParameter ObjectParameter => _query!;

    /// <summary>
    /// Gets the pagination parameters.
    /// </summary>
    public PaginationParameter PaginationParameter =>
        new PaginationParameter(_query!.Page, _query.Limit, _query.Sort);

    /// <summary>
    /// Executes the strategy to retrieve a paginated list of units.
    /// </summary>
    /// <param name="filter">The filter to apply to the query.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The retrieved units paginated response as the result.</returns>
    public async Task<Result<IPaginationOffset<GetUnitResponse>>> Execute(
        StrategyFilter filter,
        CancellationToken cancellationToken = default)
    {
        // A strategy resolved from the container is unusable until Initialize has stored a query.
        if (_query == null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // When consent forbids the query's domain, no call reaches the adapter and the caller
        // still gets a well-formed empty page.
        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
        {
            // Echoes the requested limit and page so the empty result pages the same way a real
            // one would.
            return PaginationOffset<GetUnitResponse>.CreateEmptyResults(_query.Limit, _query.Page);
        }

        // Only paging and sort fields are forwarded; the strategy filter's company, farm and field
        // lists are not passed to the adapter.
        var apiUnitsFilters = new UnitsFilters
        {
            Limit = _query.Limit, Page = _query.Page, Sort = _query.Sort
        };

        return await _apiUnitsAdapter.GetUnitsAsync(apiUnitsFilters, cancellationToken);
    }

    /// <summary>
    /// Initializes the strategy with the given query.
    /// </summary>
    /// <param name="query">The query to initialize the strategy with.</param>
    /// <exception cref="ArgumentNullException">Thrown when the query is null or invalid.</exception>
    public void Initialize(GetUnitsQuery query)
    {
        // Storing the query comes before parsing the contract code, so a bad code still leaves the
        // query set.
        _query = query ?? throw new ArgumentNullException(nameof(query));

        // Throws FormatException when ContractCode is not a GUID, and ArgumentNullException when
        // it is null.
        ContractId = Guid.Parse(query.ContractCode);
    }
}
