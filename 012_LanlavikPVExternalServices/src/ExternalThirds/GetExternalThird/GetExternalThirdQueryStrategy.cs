/*
 * Reads one external third by fetching a list of thirds through the internal adapter and selecting
 * the entry whose Id equals the query's ExternalThirdId. Initialize must run first; it stores the
 * query and parses ContractId. Execute throws if Initialize was not called. Execute then checks
 * consent, builds the internal filter, passes adapter errors through, and maps a missing match to
 * a not-found error.
 */
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird.Abstractions;
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird;

internal sealed class GetExternalThirdQueryStrategy : IGetExternalThirdQueryStrategy
{
    private readonly IInternalExternalThirdsAdapter _adapter;
    private GetExternalThirdQuery _query;

    public GetExternalThirdQueryStrategy(IInternalExternalThirdsAdapter adapter)
    {
        _adapter = adapter;
    }

    public Concept Concept => Concept.ExternalThird;
    public Guid ContractId { get; private set; }
    public ActionStrategy ActionToRealize => ActionStrategy.Read;
    public IObjectParameter ObjectParameter => _query;

    public void Initialize(GetExternalThirdQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);
        _query = query;
        // Guid.Parse throws for a null or non-Guid ContractCode, so the query must have passed
        // validation.
        ContractId = Guid.Parse(query.ContractCode);
    }

    public async Task<Result<GetExternalThirdResponse>> Execute(StrategyFilter filter,
        CancellationToken cancellationToken = default)
    {
        if (_query is null)
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");

        // A refused consent returns early, before the adapter is called.
        if (!GetExternalThirdsConsentRules.IsAllowedConsent(filter))
            return GetExternalThirdErrors.ForbiddenConsent();

        var internalFilter =
            GetInternalExternalThirdsFilter.Create(filter, _query);

        var thirds = await _adapter
            .GetExternalThirdsAsync(
                internalFilter,
                cancellationToken);

        if (thirds.IsError)
            return thirds.Errors;

        // Only the Results returned for this filter are searched. An empty list or an absent id
        // yields ExternalThirdNotFound.
        var externalThird = thirds
            .Value
            .Results
            .FirstOrDefault(a => a.Id == _query.ExternalThirdId);

        // Both the error and the found third convert implicitly to the Result type.
        return externalThird is null
            ? GetExternalThirdErrors.ExternalThirdNotFound()
            : externalThird;
    }
}
