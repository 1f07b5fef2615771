/*
 * Fetches all operations through the internal adapter after the consent check allows the query's
 * domain. The query is used only for that domain check and for ContractId, because the adapter
 * call takes no filter.
 */
using Lanlavik.PV.ExternalServices.Domain.Operations.Abstractions;
using Lanlavik.PV.ExternalServices.Domain.Operations.GetOperation;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.GetOperations;

internal class GetOperationsStrategy : IGetOperationsStrategy
{
    private readonly IInternalOperationAdapter _apiOperationsAdapter;
    private GetOperationsQuery? _query;

    public GetOperationsStrategy(IInternalOperationAdapter apiOperationsAdapter)
    {
        _apiOperationsAdapter = apiOperationsAdapter;
    }

    public Guid ContractId { get; private set; }

    public static Concept Concept
        => Concept.Operation;

    public ActionStrategy ActionToRealize
        => ActionStrategy.Read;

    /// <summary>
    /// This is null before Initialize and returns the stored query afterwards.
    /// </summary>
    public IObjectParameter? ObjectParameter => _query;

    public PaginationParameter PaginationParameter { get; }

    public async Task<Result<List<GetOperationResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        // Calling Execute without Initialize throws InvalidOperationException instead of returning
        // a Result.
        if (_query == null)
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");

        // A forbidden domain short-circuits with a Forbidden error, and the adapter is not called.
        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
            return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");

        return await _apiOperationsAdapter.GetOperationsAsync(cancellationToken);
    }

    public void Initialize(GetOperationsQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // This throws FormatException if ContractCode is not a GUID.
        ContractId = Guid.Parse(query.ContractCode);
    }
}
