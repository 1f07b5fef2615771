/*
 * Holds one deleted-field-ids query and runs it. Initialize stores the query and parses its
 * contract code into ContractId, and it must be called before Execute. Concept and ActionToRealize
 * are fixed, as a read on PRO_SITE_SUP. Execute takes a StrategyFilter and returns a forbidden
 * error when the consent rules reject the query's domain. Otherwise it asks the adapter for the
 * field ids deleted since FromDateTime.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds;

internal sealed class GetDeletedFieldIdsQueryStrategy(IGetInternalDeletedFieldIdsAdapter adapter) : IGetDeletedFieldIdsQueryStrategy
{
    private readonly IGetInternalDeletedFieldIdsAdapter _adapter = adapter;
    /// <summary>
    /// Null until Initialize runs, and ObjectParameter reads it with a null-forgiving operator, so
    /// it yields null before initialization.
    /// </summary>
    private GetDeletedFieldIdsQuery? _query;

    /// <inheritdoc cref="IStrategy.Concept"/>
    public Concept Concept => Concept.PRO_SITE_SUP;

    /// <inheritdoc cref="IStrategy.ContractId"/>
    public Guid ContractId { get; private set; }

    /// <inheritdoc cref="IStrategy.ActionToRealize"/>
    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    /// <inheritdoc cref="IStrategy.ObjectParameter"/>
    public IObjectParameter ObjectParameter => _query!;

    public void Initialize(GetDeletedFieldIdsQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);
        _query = query;
        // Guid.Parse throws a FormatException when ContractCode is not a Guid string.
        ContractId = Guid.Parse(query.ContractCode);
    }

    public async Task<Result<IReadOnlySet<Guid>>> Execute(StrategyFilter? filter, CancellationToken cancellationToken = default!)
    {
        // Guards against a strategy used before Initialize, which would otherwise dereference a
        // null query below.
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // The domain check runs before the adapter call, so a forbidden domain never triggers a
        // data fetch.
        if (GetDeletedFieldIdsConsentRules.IsForbiddenConsent(filter!, _query.DomainId))
        {
            return GetDeletedFieldIdsErrors.ForbiddenDomainId();
        }

        return await _adapter.GetDeletedFieldIdsAsync(_query.FromDateTime, cancellationToken);
    }
}
