/*
 * Read strategy that lists cities through the internal cities adapter. Initialize must run first:
 * it stores the query and parses its ContractCode. Execute then returns an empty page when the
 * consent rules forbid the query's domain, and otherwise asks the adapter for the requested page.
 */
using Lanlavik.PV.ExternalServices.Cities.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Cities.GetCities;

internal class GetCitiesStrategy(IInternalCitiesAdapter apiCitiesAdapter)
    : IGetCitiesStrategy
{
    private GetCitiesQuery _query;
    private readonly IInternalCitiesAdapter _apiCities = apiCitiesAdapter;

    private const Concept _concept = Concept.MerchantWebsitesApiAssistant;

    public void Initialize(GetCitiesQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // Guid.Parse throws on a malformed code, so the query is expected to have passed the
        // contract-code GUID check first.
        ContractId = Guid.Parse(query.ContractCode);
    }

    public Guid ContractId { get; private set; }

    public Concept Concept { get => _concept; }

    public ActionStrategy ActionToRealize { get => ActionStrategy.Read; }

    public IObjectParameter ObjectParameter
    {
        get => _query;
    }
    public PaginationParameter PaginationParameter
    {
        // Builds a new PaginationParameter on each read, taken from the stored query's page, limit
        // and sort.
        get => new PaginationParameter(_query.Page, _query.Limit, _query.Sort);
    }
    public async Task<Result<IPaginationOffset<GetCityResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        if (_query == null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // The empty page is built up front so that a forbidden domain yields a successful empty
        // page rather than an error.
        PaginationOffset<GetCityResponse> emptyResults = PaginationOffset<GetCityResponse>.CreateEmptyResults(_query.Limit, _query.Page);
        
        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
            return emptyResults;

        // Only paging and sort values reach the adapter. DomainId is used solely for the consent
        // check above.
        CitiesFilters filters = new CitiesFilters()
        {
            Limit = _query.Limit,
            Page = _query.Page,
            Sort = _query.Sort
        };
        return await _apiCities.GetCitiesAsync(filters, cancellationToken);
    }
}
