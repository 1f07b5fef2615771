/*
 * Read strategy for deleted activity ids. Initialize stores the query and derives ContractId from
 * it. Execute then checks the consent filter and, if the domain is allowed, asks the adapter for
 * the ids deleted since FromDateTime.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds;

internal sealed class GetDeletedActivityIdsQueryStrategy(
    IGetInternalDeletedActivityIdsAdapter adapter
) : IGetDeletedActivityIdsQueryStrategy
{
    /// <summary>
    /// Set only by Initialize; it stays null until then, and Execute treats that as a call made out
    /// of order.
    /// </summary>
    private GetDeletedActivityIdsQuery _query;

    public Concept Concept => Concept.DeletedActivity;

    public Guid ContractId { get; private set; }

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    public IObjectParameter ObjectParameter => _query;

    public void Initialize(GetDeletedActivityIdsQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);
        _query = query;
        // Guid.Parse throws FormatException when ContractCode is not a GUID.
        ContractId = Guid.Parse(query.ContractCode);
    }

    public async Task<Result<IReadOnlySet<Guid>>> Execute(
        StrategyFilter filter,
        CancellationToken cancellationToken = default
    )
    {
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // A denied consent is returned as a Forbidden error result rather than thrown as an
        // exception.
        if (filter.IsForbiddenConsent(_query.DomainId))
        {
            return GetDeletedActivityIdsErrors.ForbiddenDomainId();
        }

        return await adapter.GetDeletedActivityIdsAsync(_query.FromDateTime, cancellationToken);
    }
}
