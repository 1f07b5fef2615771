/*
 * Answers a single-farm query. It validates the query and initializes the farm strategy with it.
 * It then builds consent-tool parameters from the query's domain and user plus the strategy's
 * contract, concept and action. It returns whatever the consent tool yields when given those
 * parameters and the strategy.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Farms.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarm;

internal class GetFarmQueryHandler : IGetFarmQueryHandler
{
    private readonly IConsentTool<GetFarmResponse> _consentTools;
    private readonly IGetFarmStrategy _getFarmStrategy;
    private readonly IValidator<GetFarmQuery> _validator;

    public GetFarmQueryHandler(
        IConsentTool<GetFarmResponse> consentTools,
        IGetFarmStrategy strategy,
        IValidator<GetFarmQuery> validator)
    {
        _consentTools = consentTools;
        _getFarmStrategy = strategy;
        _validator = validator;
    }

    public async Task<Result<GetFarmResponse>> Handle(
        GetFarmQuery query,
        CancellationToken cancellationToken)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        // Failed validation short-circuits with its errors, so the strategy is never initialized
        // with an unvalidated contract code.
        if (!validationResult.IsValid) return validationResult.ToErrors();

        // This must run before the parameters are built, because ContractId is only set here.
        _getFarmStrategy.Initialize(query);

        var queryParams = new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = _getFarmStrategy.ContractId,
            Concept = _getFarmStrategy.Concept,
            ActionToRealize = _getFarmStrategy.ActionToRealize
        };

        return await _consentTools.ExecuteAsync(queryParams, _getFarmStrategy, cancellationToken);

    }
}
