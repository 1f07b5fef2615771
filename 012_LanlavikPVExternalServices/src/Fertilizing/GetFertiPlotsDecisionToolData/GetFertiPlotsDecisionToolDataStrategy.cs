/*
 * Holds one query's state and fetches decision-tool data through the adapter once a consent filter
 * is supplied. Initialize stores the query and parses its contract code. Execute then checks the
 * domain against the filter and forwards paging, sorting and the filter's field ids to the
 * adapter.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices.Fertilizing.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Fertilizing.GetFertiPlotsDecisionToolData;

public sealed class GetFertiPlotsDecisionToolDataStrategy(
    IInternalFertiPlotsDecisionToolDataAdapter apiFertilizingPlotsDecisionToolDataAdapter) : IGetFertiPlotsDecisionToolDataStrategy
{
    /// <summary>
    /// Stays null until Initialize runs, and Execute throws InvalidOperationException if it is
    /// called before that.
    /// </summary>
    private GetFertiPlotsDecisionToolDataQuery _query = null!;

    private const Concept _concept = Concept.Parcels;

    public Guid ContractId { get; private set; }

    public Concept Concept => _concept;

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    /// <summary>
    /// Built anew on each read from the stored query's page, limit and sort.
    /// </summary>
    public PaginationParameter PaginationParameter => new(_query.Page, _query.Limit, _query.Sort);

    public IObjectParameter ObjectParameter => _query;

    public async Task<Result<IPaginationOffset<GetFertiPlotsDecisionToolDataResponse>>> Execute(StrategyFilter? filter,
        CancellationToken cancellationToken = default)
    {
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // A forbidden domain returns an error value instead of throwing, and the adapter is not
        // called.
        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
        {
            return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");
        }

        var parameters = new FertiPlotsDecisionToolDataFilters
        {
            Limit = _query.Limit,
            Page = _query.Page,
            Sort = _query.Sort,
            FieldIds = filter!.FieldIds.ToList()
        };

        return await apiFertilizingPlotsDecisionToolDataAdapter.GetFertiPlotsDecisionToolDataAsync(parameters, cancellationToken);
    }

    public void Initialize(GetFertiPlotsDecisionToolDataQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // Guid.Parse throws if the contract code is not valid Guid text.
        ContractId = Guid.Parse(query.ContractCode!);
    }
}
