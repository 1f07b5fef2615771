/*
 * Handles a query for a list of operations. It validates the query, initializes the shared
 * strategy from it, and runs the strategy through the consent tool with parameters built from
 * both. Initialize must come before the parameters are built, because ContractId is only set
 * there.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Domain.Operations.Abstractions;
using Lanlavik.PV.ExternalServices.Domain.Operations.GetOperation;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Domain.Operations.GetOperations;

internal class GetOperationsQueryHandler : IGetOperationsQueryHandler
{
    private readonly IConsentTool<List<GetOperationResponse>> _consentTools;
    private readonly IGetOperationsStrategy _strategy;
    private readonly IValidator<GetOperationsQuery> _validator;

    public GetOperationsQueryHandler(IConsentTool<List<GetOperationResponse>> consentTools, IGetOperationsStrategy strategy, IValidator<GetOperationsQuery> validator)
    {
        _consentTools = consentTools;
        _strategy = strategy;
        _validator = validator;
    }

    public async Task<Result<List<GetOperationResponse>>> Handle(GetOperationsQuery query, CancellationToken cancellationToken)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            // Invalid queries return their validation errors, and the strategy is never touched.
            return validationResult.ToErrors();
        }

        // This runs only after validation passes. Initialize parses ContractCode with Guid.Parse,
        // which throws on a malformed value.
        _strategy.Initialize(query);

        var consentToolParameters = new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = _strategy.ContractId,
            Concept = GetOperationsStrategy.Concept,
            ActionToRealize = _strategy.ActionToRealize,
        };

        // The consent tool gets the parameters and the strategy, and it decides whether the
        // strategy runs.
        return await _consentTools.ExecuteAsync(consentToolParameters, _strategy, cancellationToken);
    }
}
