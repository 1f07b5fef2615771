/*
 * Fetches one farm through the farms adapter after two consent checks on the filter passed to
 * Execute. Initialize must run first to store the query and parse ContractCode into ContractId,
 * and Execute throws otherwise. The domain check runs before the farm check, so a filter that
 * denies both yields the domain error.
 */
using Lanlavik.PV.ExternalServices.Farms.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarm;

internal class GetFarmStrategy : IGetFarmStrategy
{
    private readonly IInternalFarmsAdapter _apiFarmsAdapter;

    private GetFarmQuery? _query;

    private const Concept _concepId = Concept.Exploitation;

    public GetFarmStrategy(IInternalFarmsAdapter apiFarmsAdapter)
    {
        _apiFarmsAdapter = apiFarmsAdapter;
    }

    public void Initialize(GetFarmQuery query)
    {
        // A null query throws here. If ContractCode is not parseable, Guid.Parse throws after
        // _query is already set, and ContractId keeps its previous value.
        _query = query ?? throw new ArgumentNullException(nameof(query));

        ContractId = Guid.Parse(query.ContractCode);
    }

    public Guid ContractId { get; private set; }

    public Concept Concept => _concepId;

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    public IObjectParameter ObjectParameter => _query!;

    public async Task<Shared.ErrorHandler.Result<GetFarmResponse>> Execute(
        StrategyFilter filter,
        CancellationToken cancellationToken = default)
    {
        if (_query == null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // Each denial returns a Forbidden error with a fixed code and message and skips the
        // adapter call.
        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
        {
            return Shared.ErrorHandler.Error.Forbidden(
                "Consent.DomainId.Forbidden",
                "The DomainId is not allowed.");
        }

        if (FarmConsentRules.IsForbiddenFarmConsent(filter, _query.FarmId))
        {
            return Shared.ErrorHandler.Error.Forbidden(
                "Consent.FarmId.Forbidden",
                "The FarmId is not allowed.");
        }

        return await _apiFarmsAdapter.GetFarmAsync(_query.FarmId, cancellationToken);
    }
}
