using Lanlavik.PV.ExternalServices.Business.Varieties.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Business.Varieties.GetVarieties;

/// <summary>
/// Strategy implementation to retrieve a list of varieties.
/// </summary>
internal class GetVarietiesStrategy(IInternalVarietiesAdapter apiAdapter) : IGetVarietiesStrategy
{
    private readonly IInternalVarietiesAdapter _api = apiAdapter;
    /// <summary>
    /// Stays null until Initialize; every member reading it assumes initialization happened first.
    /// </summary>
    private GetVarietiesQuery? _query;

    public Guid ContractId { get; private set; }

    private const Concept _concept = Concept.Variety;

    public Concept Concept => _concept;

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    public IObjectParameter ObjectParameter => _query!;

    /// <summary>
    /// Builds a new value on each read from the query's page, limit and sort; reading it before
    /// Initialize throws a NullReferenceException.
    /// </summary>
    public PaginationParameter PaginationParameter
        => new(_query!.Page, _query.Limit, _query.Sort);

    /// <summary>
    /// Initializes the strategy with the specified query.
    /// </summary>
    /// <param name="query">The query containing filtering and pagination parameters.</param>
    /// <exception cref="ArgumentNullException">Thrown when query is null.</exception>
    /// <exception cref="ArgumentException">Thrown when ContractCode is invalid.</exception>
    public void Initialize(GetVarietiesQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // Throws rather than returning a Result, so a code that slips past validation surfaces as
        // an exception.
        if (!Guid.TryParse(query.ContractCode, out Guid contractGuid))
        {
            throw new ArgumentException("Invalid ContractCode", nameof(query));
        }

        ContractId = contractGuid;
    }

    /// <summary>
    /// Executes the strategy to fetch the paginated list of varieties.
    /// Includes consent tool validation and filtering.
    /// </summary>
    /// <param name="filter">Data filters based on consent.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result containing the paginated list of varieties or an error.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the strategy is not initialized.</exception>
    public async Task<Result<IPaginationOffset<Variety>>> Execute(
        StrategyFilter? filter,
        CancellationToken cancellationToken = default)
    {
        // Protects against execution on a strategy resolved but never initialized.
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // A forbidden farm gets an empty page that echoes the requested limit and page, not an
        // error, so paged callers still receive a well-formed response.
        return DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId)
            ? (Result<IPaginationOffset<Variety>>)PaginationOffset<Variety>.CreateEmptyResults(
                _query.Limit,
                _query.Page)
            : await _api.GetVarietiesAsync(VarietiesFilters.Create(_query), cancellationToken);
    }
}
