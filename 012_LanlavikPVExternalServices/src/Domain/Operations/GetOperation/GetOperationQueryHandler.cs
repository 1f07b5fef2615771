/*
 * Handles a single-operation query. It validates the query, initializes the injected strategy from
 * it, and hands the strategy to the consent tool. The consent tool runs the strategy and returns
 * its result. The strategy's state is set here, so the handler and the consent tool share one
 * initialized strategy instance.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Domain.Operations.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.GetOperation;

internal class GetOperationQueryHandler : IGetOperationQueryHandler
{
    private readonly IConsentTool<GetOperationResponse> _consentTools;
    private readonly IGetOperationStrategy _strategy;
    private readonly IValidator<GetOperationQuery> _validator;

    public GetOperationQueryHandler(IConsentTool<GetOperationResponse> consentTools, IGetOperationStrategy strategy, IValidator<GetOperationQuery> validator)
    {
        _consentTools = consentTools;
        _strategy = strategy;
        _validator = validator;
    }

    public async Task<Result<GetOperationResponse>> Handle(GetOperationQuery query, CancellationToken cancellationToken)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            // A failed validation returns its errors straight away, so the strategy is never
            // initialized or run.
            return validationResult.ToErrors();
        }

        // This must run after validation and before building the parameters. Initialize calls
        // Guid.Parse on ContractCode and sets the ContractId read just below.
        _strategy.Initialize(query);

        var consentToolParameters = new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = _strategy.ContractId,
            Concept = GetOperationStrategy.Concept,
            ActionToRealize = _strategy.ActionToRealize,
        };

        // The consent tool receives both the parameters and the strategy, and its Result is
        // returned unchanged.
        return await _consentTools.ExecuteAsync(consentToolParameters, _strategy, cancellationToken);
    }
}
