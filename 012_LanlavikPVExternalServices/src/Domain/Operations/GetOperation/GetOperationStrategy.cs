/*
 * Reads one operation through the internal adapter once the consent check allows the query's
 * domain. Initialize stores the query and parses its contract code, and Execute depends on that
 * state.
 */
using Lanlavik.PV.ExternalServices.Domain.Operations.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.GetOperation;

internal class GetOperationStrategy : IGetOperationStrategy
{
    private readonly IInternalOperationAdapter _apiOperationAdapter;
    private GetOperationQuery? _query;

    public GetOperationStrategy(IInternalOperationAdapter apiOperationAdapter)
    {
        _apiOperationAdapter = apiOperationAdapter;
    }

    public Guid ContractId { get; private set; }

    public static Concept Concept
        => Concept.Operation;

    public ActionStrategy ActionToRealize
        => ActionStrategy.Read;

    /// <summary>
    /// This is null until Initialize runs, and afterwards it is the stored query.
    /// </summary>
    public IObjectParameter? ObjectParameter => _query;

    public async Task<Result<GetOperationResponse>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        // Calling Execute before Initialize is a programming error, so it throws instead of
        // returning a Result.
        if (_query == null)
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");

        // A forbidden domain returns a Forbidden error before any adapter call is made.
        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
            return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");

        var result = await _apiOperationAdapter.GetOperationAsync(
            _query.OperationId,
            cancellationToken);

        // The adapter's Result is passed through as-is, including any errors it holds.
        return result;
    }

    public void Initialize(GetOperationQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // Guid.Parse throws FormatException when ContractCode is not a GUID string.
        ContractId = Guid.Parse(query.ContractCode);
    }
}
