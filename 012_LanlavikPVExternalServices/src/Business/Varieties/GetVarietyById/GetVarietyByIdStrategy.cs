using Lanlavik.PV.ExternalServices.Business.Varieties.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Business.Varieties.GetVarietyById;

/// <summary>
/// Strategy implementation for GetVarietyById.
/// </summary>
internal class GetVarietyByIdStrategy(IInternalVarietiesAdapter apiAdapter) : IGetVarietyByIdStrategy
{
    private readonly IInternalVarietiesAdapter _api = apiAdapter;
    /// <summary>
    /// Null until Initialize runs; ObjectParameter and Execute depend on it being set.
    /// </summary>
    private GetVarietyByIdQuery? _query;

    public Guid ContractId { get; private set; }

    private const Concept _concept = Concept.Variety;

    public Concept Concept => _concept;

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    /// <summary>
    /// The null-forgiving operator means reading this before Initialize yields null rather than
    /// throwing.
    /// </summary>
    public IObjectParameter ObjectParameter => _query!;

    /// <summary>
    /// Initializes the strategy with the query.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <exception cref="ArgumentNullException">Thrown when query is null.</exception>
    /// <exception cref="ArgumentException">Thrown when ContractCode is invalid.</exception>
    public void Initialize(GetVarietyByIdQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // The validator is expected to have vetted ContractCode already; this parse still throws
        // if an unparseable code gets through.
        if (!Guid.TryParse(query.ContractCode, out Guid contractGuid))
        {
            throw new ArgumentException("Invalid ContractCode", nameof(query));
        }

        ContractId = contractGuid;
    }

    /// <summary>
    /// Executes the strategy to fetch a variety by its identifier.
    /// Includes consent tool validation and filtering.
    /// </summary>
    /// <param name="filter">Data filters based on consent.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result containing the found variety or a forbidden error if not allowed.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the strategy is not initialized.</exception>
    public async Task<Result<Variety>> Execute(StrategyFilter? filter, CancellationToken cancellationToken = default)
    {
        // Guards against the consent tool calling Execute on an instance that was resolved but
        // never initialized.
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // A forbidden consent ends the request with a Forbidden error and the adapter is never
        // called.
        return DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId)
            ? (Result<Variety>)Error.Forbidden(
                "Consent.DomainId.Forbidden",
                "The DomainId is not allowed.")
            : await _api.GetVarietyAsync(_query.VarietyId, cancellationToken);
    }
}
