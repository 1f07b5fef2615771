/*
 * Read-only fertilizer strategy that turns a validated query and a consent filter into adapter
 * filters, then fetches a page of results. Initialize stores the query and derives ContractId from
 * it. Execute then rejects a forbidden domain and maps the consent level to farm-group filtering.
 */
using Lanlavik.Data;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Domain.Fertilizers.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using System.Text.Json;

namespace Lanlavik.PV.ExternalServices.Domain.Fertilizers.GetFertilizers;

internal class GetFertilizersStrategy(
    IInternalFertilizersAdapter apiFertilizersAdapter) : IGetFertilizersStrategy
{
    private readonly IInternalFertilizersAdapter _apiFertilizersAdapter = apiFertilizersAdapter;
    private GetFertilizersQuery _query;
    private const Concept _concept = Concept.Fertilizers;



    public void Initialize(GetFertilizersQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // Guid.Parse throws for a null or non-GUID code instead of returning an error.
        ContractId = Guid.Parse(query.ContractCode);
    }

    public Guid ContractId { get; private set; }
    public Concept Concept => _concept;
    public ActionStrategy ActionToRealize => ActionStrategy.Read;
    public IObjectParameter ObjectParameter => _query;
    public PaginationParameter PaginationParameter => new(_query.Page, _query.Limit, _query.Sort);

    public async Task<Result<IPaginationOffset<GetFertilizerResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        // Guards against calling Execute before Initialize, when the query is still unset.
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        if(DomainConsentRules.IsForbiddenConsent(filter, _query!.DomainId))
        {
            return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");
        }

        // Defaults for any filter level other than Filtered: no farm-group restriction and a null
        // id list.
        LoadingLevel farmGroupLevelConsent = LoadingLevel.Unlocked;
        List<Guid> farmGroupIdsConsent = null;


        if (filter.FilterLoadingLevel == LoadingLevel.Filtered)
        {
            // Filtered with no permitted groups locks everything. For example, empty FarmGroupIds
            // gives Locked with an empty list, while groups [A, B] give Filtered with [A, B].
            if (filter.FarmGroupIds.IsNullOrEmpty())
            {
                farmGroupIdsConsent = new();
                farmGroupLevelConsent = LoadingLevel.Locked;
            }
            else
            {
                farmGroupIdsConsent = filter.FarmGroupIds.ToList();
                farmGroupLevelConsent = LoadingLevel.Filtered;

            }
        }

        // Domain attachment is always sent as Unlocked; domain access is decided only by the
        // consent check above.
        FertilizersFilters filters = new()
        {
            Limit = _query.Limit,
            Page = _query.Page,
            Sort = _query.Sort,
            FromDateTime = _query.FromDateTime,
            FarmGroupIds = farmGroupIdsConsent,
            FarmGroupAttachmentLevel = farmGroupLevelConsent,
            DomainAttachmentLevel = LoadingLevel.Unlocked

        };

        return await _apiFertilizersAdapter.GetFertilizersAsync(filters, cancellationToken);
    }
}
