/*
 * Carries out a consent-checked read of one farm. Initialize keeps the query and derives
 * ContractId from its contract code. The handler passes this strategy, with its consent
 * parameters, to the consent tool. Execute refuses with a Forbidden error when the filter rejects
 * the query's domain or farm, and otherwise returns the adapter's result for the farm unchanged.
 */
using Lanlavik.PV.ExternalServices.Farms.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarm;

/// <summary>
/// Strategy class for getting a farm.
/// </summary>
internal class GetFarmStrategy : IGetFarmStrategy
{
    private readonly IInternalFarmsAdapter _apiFarmsAdapter;
    private GetFarmQuery _query;
    private const Concept _concept = Concept.FARMS;

    public GetFarmStrategy(
        IInternalFarmsAdapter apiFarmsAdapter)
    {
        _apiFarmsAdapter = apiFarmsAdapter;
    }

    public void Initialize(GetFarmQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));

        ContractId = Guid.Parse(query.ContractCode);
    }

    public Guid ContractId { get; private set; }
    public Concept Concept => _concept;
    public ActionStrategy ActionToRealize => ActionStrategy.Read;
    /// <summary>
    /// Exposes the stored query itself, which is null until Initialize runs.
    /// </summary>
    public IObjectParameter ObjectParameter => _query;

    public async Task<Result<GetFarmResponse>> Execute(
        StrategyFilter filter,
        CancellationToken cancellationToken = default)
    {
        if (_query is null)
        {
            // Stops Execute from running before Initialize, which would otherwise dereference a
            // null query.
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
        {
            return Error.Forbidden(
                "Consent.DomainId.Forbidden", 
                "The DomainId is not allowed.");
        }
        
        if (FarmConsentRules.IsForbiddenFarmConsent(filter, _query.FarmId))
        {
            return Error.Forbidden(
                "Consent.FarmId.Forbidden", 
                "The FarmId is not allowed.");
        }

        // Reached only when neither consent check forbids the request.
        var farmResponse = await _apiFarmsAdapter.GetFarmAsync(_query.FarmId, cancellationToken);

        return farmResponse;
    }
}
