/*
 * Runs the consent-checked read of one farm's contact details. Initialize stores the query and
 * parses its contract code. The handler then reads ContractId, Concept and ActionToRealize to
 * build consent parameters. Execute checks the supplied filter against the query's domain and farm
 * and, if both pass, fetches the details through the internal farms adapter.
 */
using Lanlavik.PV.ExternalServices.Farms.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarm;

/// <summary>
/// Strategy class for getting a farm's contact details.
/// </summary>
internal class GetFarmContactDetailsStrategy : IGetFarmContactDetailsStrategy
{
    private readonly IInternalFarmsAdapter _apiFarmsAdapter;
    /// <summary>
    /// Initialize sets this and overwrites it on each call, so one instance serves one query at a
    /// time. A null value means Initialize has not run yet.
    /// </summary>
    private GetFarmContactDetailsQuery _query;
    private const Concept _concept = Concept.FARMS;

    public GetFarmContactDetailsStrategy(
        IInternalFarmsAdapter apiFarmsAdapter)
    {
        _apiFarmsAdapter = apiFarmsAdapter;
    }

    public void Initialize(GetFarmContactDetailsQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));

        // Guid.Parse throws FormatException on text that is not a GUID, so this depends on the
        // contract-code validation having passed first.
        ContractId = Guid.Parse(query.ContractCode);
    }

    public Guid ContractId { get; private set; }
    public Concept Concept => _concept;
    public ActionStrategy ActionToRealize => ActionStrategy.Read;
    public IObjectParameter ObjectParameter => _query;

    public async Task<Result<GetFarmContactDetailsResponse>> Execute(
        StrategyFilter filter,
        CancellationToken cancellationToken = default)
    {
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // The domain is checked before the farm, so a query that fails both reports only the
        // domain error.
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

        var farmResponse = await _apiFarmsAdapter.GetFarmContactDetailsAsync(_query.FarmId, cancellationToken);

        return farmResponse;
    }
}
