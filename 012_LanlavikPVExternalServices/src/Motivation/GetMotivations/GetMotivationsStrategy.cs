/*
 * Fetches the full motivation list through the adapter once the stored query's DomainId passes the
 * consent filter. Initialize must run first to store the query and parse its contract code into
 * ContractId; Execute throws otherwise.
 */
using Lanlavik.PV.ExternalServices.Motivation.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Motivation.GetMotivations;

/// <summary>
/// Strategy for retrieving motivations: returns filtered data if allowed with the domain.
/// </summary>
/// <param name="apiMotivationsAdapter">Motivation adapter.</param>
internal class GetMotivationsStrategy(IInternalMotivationAdapter apiMotivationsAdapter) : IGetMotivationsStrategy
{
    /// <summary>
    /// Null until Initialize is called; the same object is exposed as ObjectParameter.
    /// </summary>
    private GetMotivationsQuery? _query;
    /// <inheritdoc />
    public Guid ContractId { get; private set; }
    /// <inheritdoc />
    public static Concept Concept { get; } = Concept.Motivation;

    /// <inheritdoc />
    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    /// <inheritdoc />
    public IObjectParameter? ObjectParameter => _query;

    /// <inheritdoc/>
    public PaginationParameter PaginationParameter { get; }

    /// <inheritdoc />
    public async Task<Result<List<GetMotivationResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        if (_query == null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }
        // When the filter forbids the query's DomainId, a Forbidden error result is returned
        // instead of data.
        if (DomainConsentRules.IsForbiddenConsent(filter , _query.DomainId))
        {
            return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");
        }
        // Only the cancellation token reaches the adapter; no field of the query narrows the list.
        return await apiMotivationsAdapter.GetMotivationsAsync(cancellationToken);
    }

    /// <inheritdoc />
    public void Initialize(GetMotivationsQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // Guid.Parse throws FormatException for text that is not a GUID.
        ContractId = Guid.Parse(query.ContractCode);
    }
}
