/*
 * Runs the consent-checked, paged read of farms. Initialize stores the query and parses
 * ContractId. Execute rejects a forbidden domain and copies page, limit and sort into a
 * FarmsFilters. It narrows that filter to the filter's farm ids only at the BY_FARM_ID_AND_DATE
 * loading level, then returns the adapter's paged response.
 */
using Lanlavik.PV.ExternalServices.Farms.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarms;

/// <summary>
/// Strategy class for getting a farms.
/// </summary>
internal class GetFarmsStrategy : IGetFarmsStrategy
{
    private readonly IInternalFarmsAdapter _apiFarmsAdapter;
    private GetFarmsQuery _query;
    private const Concept _concept = Concept.FARMS;

    public GetFarmsStrategy(
        IInternalFarmsAdapter apiFarmsAdapter)
    {
        _apiFarmsAdapter = apiFarmsAdapter;
    }

    public void Initialize(GetFarmsQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));

        ContractId = Guid.Parse(query.ContractCode);
    }

    public Guid ContractId { get; private set; }
    public Concept Concept => _concept;
    public ActionStrategy ActionToRealize => ActionStrategy.Read;
    public IObjectParameter ObjectParameter => _query;
    /// <summary>
    /// This is built anew from the stored query on each read, so it reflects the latest Initialize.
    /// Reading it before Initialize throws NullReferenceException.
    /// </summary>
    public PaginationParameter PaginationParameter => new(_query.Page, _query.Limit, _query.Sort);


    public async Task<Result<IPaginationOffset<GetFarmResponse>>> Execute(
        StrategyFilter filter,
        CancellationToken cancellationToken = default)
    {
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // Only the domain is checked here; there is no per-farm check, and farm restriction goes
        // through FarmIds below.
        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
        {
            return Error.Forbidden(
                "Consent.DomainId.Forbidden", 
                "The DomainId is not allowed.");
        }

        var farmsFilters = new FarmsFilters()
        {
            Limit = _query.Limit,
            Page = _query.Page,
            Sort = _query.Sort
        };
        
        if (filter.FilterLoadingLevel == LoadingLevel.BY_FARM_ID_AND_DATE)
        {
            // The with expression makes a copy and sets FarmIds to a materialized list of the
            // filter's ids. At other loading levels FarmIds keeps its default.
            farmsFilters = farmsFilters with { FarmIds = filter.FarmIds.ToList() };    
        }

        var farmResponse = await _apiFarmsAdapter.GetFarmsAsync(farmsFilters, cancellationToken);

        return farmResponse;
    }
}
