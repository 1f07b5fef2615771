/*
 * Read strategy that fetches one city by its identifier through the internal cities adapter.
 * Initialize stores the query and parses ContractCode, and must run before Execute.
 */
using Lanlavik.PV.ExternalServices.Cities.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Cities.GetCity;

internal class GetCityStrategy(IInternalCitiesAdapter apiCitiesAdapter) : IGetCityStrategy
{
    private GetCityQuery _query;
    private readonly IInternalCitiesAdapter _apiCities = apiCitiesAdapter;

    private const Concept _concept = Concept.MerchantWebsitesApiAssistant;

    public void Initialize(GetCityQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        ContractId = Guid.Parse(query.ContractCode);
    }

    public Guid ContractId { get; private set; }
    public Concept Concept { get => _concept; }

    public ActionStrategy ActionToRealize { get => ActionStrategy.Read; }

    public IObjectParameter ObjectParameter
    {
        get => _query;
    }
    public async Task<Result<GetCityResponse>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        if (_query == null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // Unlike the list strategy, which returns an empty page, a forbidden domain here produces
        // a Forbidden error.
        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
            return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");
        
        // Only CityId is sent to the adapter.
        return await _apiCities.GetCityAsync(_query.CityId, cancellationToken);
    }
}
