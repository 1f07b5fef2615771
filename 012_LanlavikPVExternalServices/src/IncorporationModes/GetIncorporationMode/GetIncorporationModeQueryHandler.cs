/*
 * Handles a single incorporation-mode query by validating it, priming the strategy with it, and
 * then passing the consent tool a parameter set together with the strategy itself. The parameters
 * combine the query's user and domain with the strategy's action, concept and contract id.
 */
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.IncorporationModes.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using FluentValidation;

namespace Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationMode;

internal sealed class GetIncorporationModeQueryHandler(
    IConsentTool<GetIncorporationModeResponse> consentTools,
    IGetIncorporationModeStrategy strategy,
    IValidator<GetIncorporationModeQuery> validator)
    : IQueryHandler<
        GetIncorporationModeQuery,
        GetIncorporationModeResponse>
{
    public async Task<Result<GetIncorporationModeResponse>> HandleAsync(
        GetIncorporationModeQuery query,
        CancellationToken cancellationToken)
    {
        var validation = await validator.ValidateAsync(query, cancellationToken);

        if (!validation.IsValid)
        {
            // An invalid query returns its errors here, so the strategy is never initialized and
            // the consent tool is never called.
            return validation.ToErrors();
        }

        // This must come before the parameters are built, because ActionToRealize, Concept and
        // ContractId are read from the strategy right after it.
        strategy.Initialize(query);

        var parameter = new ConsentToolsQueryParameters
        {
            AuthenticatedUserId = query.UserId,
            DomainId = query.DomainId,
            ActionToRealize = strategy.ActionToRealize,
            Concept = strategy.Concept,
            ContractId = strategy.ContractId
        };

        return await consentTools.ExecuteAsync(parameter, strategy, cancellationToken);
    }
}
