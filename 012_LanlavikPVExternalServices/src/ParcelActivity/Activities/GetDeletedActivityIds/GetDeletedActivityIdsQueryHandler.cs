/*
 * Handles a deleted-activity-ids query and returns a set of GUIDs. The query is validated first,
 * and any failures come back as errors before a strategy exists. Otherwise the factory returns a
 * strategy initialized with the query. Its contract, concept and action fill the consent
 * parameters, and the consent tool receives both the parameters and the strategy; its result is
 * returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds;

internal sealed class GetDeletedActivityIdsQueryHandler(
    IValidator<GetDeletedActivityIdsQuery> validator,
    IGetDeletedActivityIdsQueryStrategyFactory strategyFactory,
    IConsentTool<IReadOnlySet<Guid>> consentTool
) : IQueryHandler<GetDeletedActivityIdsQuery, IReadOnlySet<Guid>>
{
    public async Task<Result<IReadOnlySet<Guid>>> HandleAsync(
        GetDeletedActivityIdsQuery query,
        CancellationToken cancellationToken = default
    )
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // Initialize parses ContractCode with Guid.Parse, which throws on text that is not a GUID,
        // so the strategy is created only after the contract-code rules have run.
        var strategy = await strategyFactory.CreateAsync(query);

        return await consentTool.ExecuteAsync(
            new ConsentToolsQueryParameters
            {
                DomainId = query.DomainId,
                AuthenticatedUserId = query.AuthenticatedUserId,
                ContractId = strategy.ContractId,
                Concept = strategy.Concept,
                ActionToRealize = strategy.ActionToRealize,
            },
            strategy,
            cancellationToken
        );
    }
}
