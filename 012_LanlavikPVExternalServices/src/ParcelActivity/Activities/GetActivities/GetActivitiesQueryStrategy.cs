/*
 * Runs one read of activities for a contract after a consent check. The factory calls Initialize,
 * which keeps the query and parses its contract code. Execute then checks consent on the supplied
 * filter and returns an empty page when consent is refused. Otherwise it maps the query, together
 * with the consented field ids, to the internal form and forwards it to the adapter.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using MapsterMapper;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities;

internal sealed class GetActivitiesQueryStrategy(IGetInternalActivitiesAdapter getInternalActivitiesAdapter, IMapper mapper)
    : IGetActivitiesQueryStrategy
{
    private readonly IGetInternalActivitiesAdapter _getActivitiesAdapter = getInternalActivitiesAdapter;

    private readonly IMapper _mapper = mapper;

    /// <summary>
    /// Null until Initialize runs; Execute checks it to enforce that call order.
    /// </summary>
    private GetActivitiesQuery _query = default!;

    public Concept Concept => Concept.Activity;

    public Guid ContractId { get; private set; }

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    public IObjectParameter ObjectParameter => _query;

    /// <summary>
    /// Builds a new parameter object from the stored query on every read.
    /// </summary>
    public PaginationParameter PaginationParameter => new(_query.Page, _query.Limit, _query.Sort);

    public void Initialize(GetActivitiesQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);

        _query = query;
        // A contract code that is not a GUID makes this throw, so the failure happens at
        // initialization rather than in Execute.
        ContractId = Guid.Parse(query.ContractCode);
    }

    public async Task<Result<IPaginationOffset<GetActivityResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        if (!ActivitiesConsentRules.IsAllowedConsent(filter))
        {
            PaginationParameter paginationParameter = PaginationParameter;

            // Refused consent does not produce an error; the caller gets an empty page that echoes
            // the requested page and limit.
            return PaginationOffset<GetActivityResponse>.CreateEmptyResults(paginationParameter.Limit, paginationParameter.Page);
        }

        // Only a partial loading level restricts the query to the filter's field ids. Copying them
        // into a set drops duplicates, so [a, b, a] becomes {a, b}. Any other level sends an empty
        // set.
        HashSet<Guid> fieldIds = filter.FilterLoadingLevel == LoadingLevel.Partial
            ? [.. filter.FieldIds]
            : [];

        return await GetActivitiesWithConsentedFieldIdsAsync(fieldIds, cancellationToken);
    }

    private async Task<Result<IPaginationOffset<GetActivityResponse>>> GetActivitiesWithConsentedFieldIdsAsync(IReadOnlySet<Guid> fieldIds, CancellationToken cancellationToken)
    {
        GetInternalActivitiesQuery internalQuery = _mapper.From(_query).AddParameters(GetActivitiesQueryMapping.FieldIdsParameterKey, fieldIds).AdaptToType<GetInternalActivitiesQuery>();

        return await _getActivitiesAdapter.GetActivitiesAsync(internalQuery, cancellationToken);
    }
}
