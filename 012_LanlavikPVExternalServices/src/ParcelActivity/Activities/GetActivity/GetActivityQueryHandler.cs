/*
 * Handles a get-activity query in three steps: validate the query, get an initialized strategy
 * from the factory, then pass the strategy and the consent parameters built from it to the consent
 * tool, whose result is returned. If validation fails, the errors are returned at once and no
 * strategy is created.
 */
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity;

internal sealed class GetActivityQueryHandler(
    IConsentTool<GetActivityResponse> consentTool,
    IGetActivityQueryStrategyFactory getActivityStrategyFactory,
    IValidator<GetActivityQuery> validator
) : IQueryHandler<GetActivityQuery, GetActivityResponse>
{
    public async Task<Result<GetActivityResponse>> HandleAsync(
        GetActivityQuery query,
        CancellationToken cancellationToken = default
    )
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // The strategy supplies ContractId, Concept and ActionToRealize for the consent
        // parameters, so it must be created and initialized before those parameters are built.
        var strategy = await getActivityStrategyFactory.CreateAsync(query);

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
