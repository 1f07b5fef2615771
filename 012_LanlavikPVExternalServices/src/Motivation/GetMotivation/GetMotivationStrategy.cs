/*
 * Fetches one motivation through the adapter after a domain consent check. The handler calls
 * Initialize to store the query and parse its contract code. Execute then checks the filter
 * against the stored DomainId and returns either a Forbidden error or the adapter's result for the
 * MotivationId.
 */
using Lanlavik.PV.ExternalServices.Motivation.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Motivation.GetMotivation;

/// <summary>
/// Strategy for retrieving a motivation by its ID: returns filtered data if allowed with the domain.
/// </summary>
/// <param name="apiMotivationAdapter">Motivation adapter.</param>
internal class GetMotivationStrategy(IInternalMotivationAdapter apiMotivationAdapter) : IGetMotivationStrategy
{
    /// <summary>
    /// Null until Initialize is called; the same object is exposed as ObjectParameter.
    /// </summary>
    private GetMotivationQuery? _query;
    /// <inheritdoc />
    public Guid ContractId { get; private set; }
    /// <inheritdoc />
    public static Concept Concept { get; } = Concept.Motivation;

    /// <inheritdoc />
    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    /// <inheritdoc />
    public IObjectParameter? ObjectParameter => _query;

    /// <inheritdoc />
    public async Task<Result<GetMotivationResponse>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        if (_query == null) throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");

        // A forbidden domain short-circuits, so the adapter is never called.
        if (DomainConsentRules.IsForbiddenConsent(filter ,_query.DomainId))
            return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");

        return await apiMotivationAdapter.GetMotivationAsync(_query.MotivationId, cancellationToken);
    }

    /// <inheritdoc />
    public void Initialize(GetMotivationQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // Guid.Parse throws if ContractCode is null or is not GUID text; _query has already been
        // assigned by then.
        ContractId = Guid.Parse(query.ContractCode);
    }
}
