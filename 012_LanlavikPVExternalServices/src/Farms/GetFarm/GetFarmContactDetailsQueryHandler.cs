/*
 * Answers a farm contact-details query. It validates the query, primes the contact-details
 * strategy with it, and builds consent-tool parameters from the query and the strategy. It then
 * hands both to the consent tool and returns that result unchanged. The strategy holds state, so
 * Initialize must run before its ContractId is read.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Farms.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Farms.GetFarm;

internal class GetFarmContactDetailsQueryHandler : IGetFarmContactDetailsQueryHandler
{
    private readonly IConsentTool<GetFarmContactDetailsResponse> _consentTools;
    private readonly IGetFarmContactDetailsStrategy _getFarmContactsStrategy;
    private readonly IValidator<GetFarmContactDetailsQuery> _validator;

    public GetFarmContactDetailsQueryHandler(
        IConsentTool<GetFarmContactDetailsResponse> consentTools,
        IGetFarmContactDetailsStrategy strategy,
        IValidator<GetFarmContactDetailsQuery> validator)
    {
        _consentTools = consentTools;
        _getFarmContactsStrategy = strategy;
        _validator = validator;
    }

    public async Task<Result<GetFarmContactDetailsResponse>> Handle(
        GetFarmContactDetailsQuery query,
        CancellationToken cancellationToken)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        // An invalid query returns its collected validation errors as a failed result before the
        // strategy is touched. That way Initialize only sees a query whose contract code passed
        // validation.
        if (!validationResult.IsValid) return validationResult.ToErrors();

        // This must come before the parameter block, because ContractId stays Guid.Empty until
        // Initialize parses the contract code.
        _getFarmContactsStrategy.Initialize(query);

        var queryParams = new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = _getFarmContactsStrategy.ContractId,
            Concept = _getFarmContactsStrategy.Concept,
            ActionToRealize = _getFarmContactsStrategy.ActionToRealize
        };

        return await _consentTools.ExecuteAsync(queryParams, _getFarmContactsStrategy, cancellationToken);
    }
}
