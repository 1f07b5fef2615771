/*
 * Handles a paged activities query in three steps. It validates the query, gets a strategy for the
 * query from a factory, then calls the consent tool with that strategy and consent parameters
 * taken from both the query and the strategy. The consent tool's result is returned unchanged.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities;

internal sealed class GetActivitiesQueryHandler(
    IConsentTool<IPaginationOffset<GetActivityResponse>> consentTool,
    IGetActivitiesQueryStrategyFactory getActivityStrategyFactory,
    IValidator<GetActivitiesQuery> validator)
    : IQueryHandler<GetActivitiesQuery, IPaginationOffset<GetActivityResponse>>
{
    private readonly IConsentTool<IPaginationOffset<GetActivityResponse>> _consentTool = consentTool;
    private readonly IGetActivitiesQueryStrategyFactory _strategyFactory = getActivityStrategyFactory;
    private readonly IValidator<GetActivitiesQuery> _validator = validator;

    public async Task<Result<IPaginationOffset<GetActivityResponse>>> HandleAsync(
        GetActivitiesQuery query,
        CancellationToken cancellationToken = default)
    {
        var validation = await _validator.ValidateAsync(query, cancellationToken);

        if (!validation.IsValid)
        {
            // An invalid query returns its validation errors at once, so neither the factory nor
            // the consent tool is called.
            return validation.ToErrors();
        }

        // The strategy must be created before the parameters are built, because it supplies
        // ContractId, Concept and ActionToRealize.
        var strategy = await _strategyFactory.CreateAsync(query);

        // The consent tool gets both the parameters and the strategy itself.
        return await _consentTool.ExecuteAsync(
            new ConsentToolsQueryParameters
            {
                DomainId = query.DomainId,
                AuthenticatedUserId = query.AuthenticatedUserId,
                ContractId = strategy.ContractId,
                Concept = strategy.Concept,
                ActionToRealize = strategy.ActionToRealize
            },
            strategy,
            cancellationToken);
    }
}
