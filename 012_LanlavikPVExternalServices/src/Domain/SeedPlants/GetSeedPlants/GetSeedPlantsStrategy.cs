/*
 * Builds and runs the seed-plant read for one query under a consent filter. Initialize must be
 * called first: it stores the query and parses its contract code. The handler then reads
 * ContractId, Concept and ActionToRealize before running Execute through the consent tool. Execute
 * turns the query plus the consent filter into adapter filters and returns the adapter's result.
 */
using Lanlavik.PV.ExternalServices.Domain.SeedPlants.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.ExternalServices.SeedPlants;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Domain.SeedPlants.GetSeedPlants;

internal class GetSeedPlantsStrategy : IGetSeedPlantsStrategy
{
    private readonly IInternalSeedPlantsAdapter _apiSeedPlantsAdapter;
    private GetSeedPlantsQuery _query = null!;
    private const Concept _concept = Concept.SeedPlants;

    public GetSeedPlantsStrategy(IInternalSeedPlantsAdapter apiSeedPlantsAdapter)
    {
        _apiSeedPlantsAdapter = apiSeedPlantsAdapter;
    }

    public void Initialize(GetSeedPlantsQuery query)
    {
        // Guid.Parse throws FormatException on a malformed code, which is why the handler
        // validates before calling this.
        _query = query ?? throw new ArgumentNullException(nameof(query));
        ContractId = Guid.Parse(query.ContractCode);
    }

    public Guid ContractId { get; private set; }
    public Concept Concept => _concept ;
    public ActionStrategy ActionToRealize => ActionStrategy.Read;
    public IObjectParameter ObjectParameter => _query;
    
    public PaginationParameter PaginationParameter =>
        new(_query.Page, _query.Limit, _query.Sort);

    public async Task<Result<IPaginationOffset<GetSeedPlantResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        if (_query == null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }
        
        // Consent refusal for the query's domain short-circuits with a Forbidden error before any
        // adapter call.
        if(filter.IsForbiddenConsent(_query.DomainId))
        {
            return Error.Forbidden("Consent.DomainId.Forbidden",  "The DomainId is not allowed.");
        }       

        SeedPlantsFilters filters = new()
        {
            Limit = _query.Limit,
            Page = _query.Page,
            Sort = _query.Sort,
            FromDateTime = _query.FromDateTime,
            FarmGroupIds = filter.FarmGroupIds?.ToList(),
            DomainAttachmentLevel = LoadingLevel.None,
            FarmGroupAttachmentLevel = LoadingLevel.None,
        };
           
        // Role level narrows the read to the consented farm groups, deduplicated, so [3,3,5]
        // becomes {3,5} with Role attachment. With no groups it widens to All attachment with an
        // empty id set.
        if (filter.FilterLoadingLevel == LoadingLevel.Role)
        {
            // The with expressions copy the record, leaving paging, sort and date unchanged.
            filters = filter.FarmGroupIds is not null && filter.FarmGroupIds.Any() ?
                filters with
                {
                    FarmGroupIds = filter.FarmGroupIds.ToHashSet(),
                    FarmGroupAttachmentLevel = LoadingLevel.Role,
                }
                :
                filters with
                {
                    FarmGroupIds = [],
                    FarmGroupAttachmentLevel = LoadingLevel.All,
                };       
        }

        return await _apiSeedPlantsAdapter.GetSeedPlantsAsync(filters, cancellationToken);
    }
}
