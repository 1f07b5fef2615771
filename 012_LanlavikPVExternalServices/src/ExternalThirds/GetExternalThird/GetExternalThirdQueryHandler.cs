/*
 * Handles a query for one external third. The query is validated first. A strategy built from the
 * query then supplies the action, concept and contract for the consent request, and the consent
 * tool runs that strategy to produce the response.
 */
namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird;

using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird.Abstractions;
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

internal sealed class GetExternalThirdQueryHandler : IQueryHandler<GetExternalThirdQuery, GetExternalThirdResponse>
{
    private readonly IValidator<GetExternalThirdQuery> _validator;
    private readonly IGetExternalThirdQueryStrategyFactory _strategyFactory;
    private readonly IConsentTool<GetExternalThirdResponse> _consentTool;

    public GetExternalThirdQueryHandler(
        IValidator<GetExternalThirdQuery> validator,
        IGetExternalThirdQueryStrategyFactory strategyFactory,
        IConsentTool<GetExternalThirdResponse> consentTool)
    {
        this._validator = validator;
        this._strategyFactory = strategyFactory;
        this._consentTool = consentTool;
    }

    public async Task<Result<GetExternalThirdResponse>> HandleAsync(GetExternalThirdQuery query, CancellationToken cancellationToken = default)
    {
        var validationResult = await this._validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            // Validation failures return the collected errors before any strategy is created, so
            // the factory and the consent tool never see an invalid query.
            return validationResult.ToErrors();
        }

        // The strategy both fills the consent request fields and is the work the consent tool
        // executes, so it must exist before the request is built.
        IGetExternalThirdQueryStrategy strategy = await this._strategyFactory.CreateAsync(query);
        return await this._consentTool.ExecuteAsync(
            new()
            {
                AuthenticatedUserId = query.AuthenticatedUserId,
                DomainId = query.DomainId,
                ActionToRealize = strategy.ActionToRealize,
                Concept = strategy.Concept,
                ContractId = strategy.ContractId,
            },
            strategy,
            cancellationToken);
    }
}
